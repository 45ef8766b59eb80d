/*
 * Shows or hides a "new" badge. Hiding shrinks the pivot over 0.35 s and then deactivates it,
 * while any other change applies at once.
 */
using UnityEngine;

public class GUINewSticker : MonoBehaviour
{
    public Transform pivot = null;

    private bool            m_isShowing;
    private AbstractGoTween m_tween;

    public bool IsShowing
    {
        get { return m_isShowing; }
        set
        {
            // Only a change from shown to hidden animates. Any other assignment cancels a running
            // shrink, restores the scale and sets the state directly.
            if(m_isShowing && !value)
            {
                Hide();
            }
            else
            {
                if(m_tween != null)
                {
                    Go.removeTween( m_tween );
                    pivot.localScale = Vector3.one;
                }

                pivot.gameObject.SetActive( value );
                m_isShowing = value;
            }
        }
    }

    public void Hide()
    {
        if(m_isShowing)
        {
            // Cleared before the tween starts, so IsShowing already reads false while the badge
            // shrinks.
            m_isShowing = false;
            m_tween = Go.to( pivot, 0.35f, new GoTweenConfig().scale( 0f ).setEaseType( GoEaseType.BackIn ).onComplete( t=>
            {
                pivot.gameObject.SetActive( false );
                m_tween = null;
            }) );
        }
    }
}
