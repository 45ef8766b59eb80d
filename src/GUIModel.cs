/*
 * Wraps a model shown in the UI and forwards effect, animation, look-at, parameter and event calls
 * to each ModelRenderer beneath it. When UseCameraDepthOffset is set, LateUpdate moves the model
 * toward the camera each frame while keeping it over its parent's screen point.
 */
using UnityEngine;

public class GUIModel : MonoBehaviour
{
    public GameObject[] effects = null;

    public Bounds localBounds;
    public Vector3 pivotOffset;

    public float cameraDepthOffset = 100;
    public bool UseCameraDepthOffset { get; set; }

    private ModelRenderer[] m_modelRenderers = null;
    public ModelRenderer[] ModelRenderers
    {
        get
        {
            if (m_modelRenderers == null)
            {
                // Includes inactive children and is cached on first use, so renderers added later
                // are not picked up.
                m_modelRenderers = GetComponentsInChildren<ModelRenderer>(true);
            }
            return m_modelRenderers;
        }
    }

    public void SetEffectsEnabled(bool value)
    {
        foreach (GameObject effect in effects)
        {
            effect.SetActive(value);
        }

        // Hover and UVScroller are looked up fresh on each call and only on active children,
        // unlike the cached renderers.
        foreach (Hover hover in GetComponentsInChildren<Hover>())
        {
            hover.enabled = value;
        }

        foreach (UVScroller scroller in GetComponentsInChildren<UVScroller>())
        {
            scroller.enabled = value;
        }

        foreach (ModelRenderer renderer in ModelRenderers)
        {
            renderer.SetDecorationsEnabled(value, ModelDecorationCategoryMask.Effects);
        }
    }

    public void SetBasicAnimationEnabled(bool value)
    {
        foreach (ModelRenderer modelRenderer in ModelRenderers)
        {
            if (!value)
            {
                modelRenderer.StopAnimating();
            }
            else
            {
                modelRenderer.ResumeAnimating();
            }
        }
    }

    public void SetLookAtEnabled(bool value)
    {
        foreach (ModelRenderer modelRenderer in ModelRenderers)
        {
            modelRenderer.SetLookAtEnabled(value);
        }
    }

    public void SetBool(string parameter, bool value)
    {
        foreach (ModelRenderer modelRenderer in ModelRenderers)
        {
            modelRenderer.SetBool(parameter, value);
        }
    }

    public void SetInteger(string parameter, int value)
    {
        foreach (ModelRenderer modelRenderer in ModelRenderers)
        {
            modelRenderer.SetInteger(parameter, value);
        }
    }

    public void SendEvents(params ModelMesh.ModelEvent[] modelEvents)
    {
        foreach (ModelRenderer modelRenderer in ModelRenderers)
        {
            modelRenderer.SendEvents(modelEvents);
        }
    }

    public void SendVOEvent2D(VOEvent voEvent, bool ignoreChance = true)
    {
        foreach (ModelRenderer modelRenderer in ModelRenderers)
        {
            modelRenderer.SendVOEvent2D(voEvent, ignoreChance);
        }
    }

    public Bounds CalculateBounds()
    {
        Bounds bounds = new Bounds(transform.position, Vector3.zero);

        // Queries active renderers fresh rather than using the cache. The box starts as a
        // zero-size point at the model's position, so the result always contains that point.
        foreach (ModelRenderer modelRenderer in GetComponentsInChildren<ModelRenderer>())
        {
            bounds.Encapsulate(modelRenderer.Bounds);
        }

        return bounds;
    }

    public GUIModel Instantiate(UIWidget modelNode, bool isInFront = true, bool pooled = true)
    {
        // The copy is placed under modelNode. Its scale is reset and its depth adjusted
        // immediately, so the first frame already shows it correctly.
        GUIModel instance = GUIUtils.Instantiate(this, modelNode, true, false);
        instance.transform.localScale = Vector3.one;
        instance.AdjustPositionForCamera();

        return instance;
    }

    void LateUpdate()
    {
        AdjustPositionForCamera();
    }

    private void AdjustPositionForCamera()
    {
        if (UseCameraDepthOffset)
        {
            // Viewport z is the distance from the camera, so subtracting cameraDepthOffset pulls
            // the point that much closer while keeping its viewport x and y.
            var v = UICamera.mainCamera.WorldToViewportPoint(transform.parent.position);
            v.z -= cameraDepthOffset;
            var p = UICamera.mainCamera.ViewportToWorldPoint(v);
            p.z = 0;
            transform.localPosition = p - transform.parent.position;
        }
    }
}
