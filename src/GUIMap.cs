/*
 * Looks up a named location and crossfades the map material to that location's texture.
 * SetLocation puts the old texture in _MainTex and the new one in _OtherTex. Update then eases
 * _Ratio from 0 to 1 in unscaled time.
 */
using UnityEngine;

public class GUIMap : MonoBehaviour
{
    [System.Serializable]
    public class LocationConfig
    {
        public string name = null;
        public string labelNodeName = null;
        public string cameraNodeName = null;
        public string cameraZoomNodeName = null;
        public Texture mapTexture = null;
    }

    public LocationConfig[] locations = null;

    // We cache these on the level because it's possible our location material will be different
    // The game scene's location board variants have their own curls, for example
    public Material mapMaterial = null;

    public GoEaseType mapTextureTransitionEaseType = GoEaseType.SineInOut;
    public float mapTextureTransitionDuration = 0.5f;

    private Texture m_lastMapTexture = null;
    private Texture m_currentMapTexture = null;

    private float m_transitionTimer = 0;
    private float m_transitionDuration = 0;

    public LocationConfig SetLocation(string locationName, bool snap)
    {
        LocationConfig config = ListUtils.Find(locations, (l) => l.name == locationName);
        if (config == null)
        {
            // An unknown name changes nothing and returns null.
            return null;
        }

        // If we have a new map texture, start the transition to it
        if (config.mapTexture != m_currentMapTexture)
        {
            // A location with the same texture as the current one skips this block, so the running
            // transition is not restarted.
            m_lastMapTexture = m_currentMapTexture;

            m_currentMapTexture = config.mapTexture;
            mapMaterial.SetTexture("_MainTex", m_lastMapTexture);
            mapMaterial.SetTexture("_OtherTex", m_currentMapTexture);

            if (snap)
            {
                // A zero duration stops Update from animating, and _Ratio is set directly to the
                // end value 1.
                m_transitionDuration = 0;
                mapMaterial.SetFloat("_Ratio", 1);
            }
            else
            {
                mapMaterial.SetFloat("_Ratio", 0);
                m_transitionTimer = 0;
                m_transitionDuration = mapTextureTransitionDuration;
            }
        }

        return config;
    }

    void Update()
    {
        if (m_transitionTimer < m_transitionDuration)
        {
            // Unscaled time keeps the fade running while the game is paused. The timer is clamped,
            // so with 0.5 s duration and 0.3 s steps it goes 0.3, then 0.5, and the last eased
            // value is 1.
            m_transitionTimer = Mathf.Min(m_transitionDuration, m_transitionTimer + Time.unscaledDeltaTime);
            float t = MathUtils.Ease(0, 1, mapTextureTransitionEaseType, m_transitionTimer, m_transitionDuration);
            mapMaterial.SetFloat("_Ratio", t);
        }
    }

    void Awake()
    {
        // m_currentMapTexture is still null here, so the first SetLocation with a non-null texture
        // always starts a transition.
        mapMaterial.SetTexture("_MainTex", locations[0].mapTexture);
        mapMaterial.SetFloat("_Ratio", 0);
    }
}
