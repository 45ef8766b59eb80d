using UnityEngine;

/// <summary>
/// Mirrors the sprite of a separate UISprite
/// </summary>
[ExecuteInEditMode]
[RequireComponent(typeof(UISprite))]
public class GUIIconShadow : MonoBehaviour
{
    public UISprite parentSprite = null;

    private UISprite m_sprite = null;

    void Awake()
    {
        m_sprite = GetComponent<UISprite>();
    }

    // We can't set this sprite during Awake or OnEnable in the editor, so we do it in Update instead
	public void Update()
    {
        // Copies every frame, so parentSprite must be assigned or this throws each Update.
        m_sprite.spriteName = parentSprite.spriteName;
	}
}
