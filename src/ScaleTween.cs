/*
 * Pops the object from fromScale up to toScale with a back-out ease each time it is enabled, and
 * pauses the tween when disabled.
 */
using UnityEngine;

public class ScaleTween : MonoBehaviour
{
    private AbstractGoTween m_tween;

    public float duration = 0.5f;

    public float fromScale = 0;
    public float toScale = 1.0f;

    private void Awake()
    {
        // The tween is built once, so duration and toScale are read only here.
        m_tween = new GoTween(transform, duration,
                new GoTweenConfig()
                .setEaseType(GoEaseType.BackOut)
                .scale(toScale, false)
        );

    }

    private void OnEnable()
    {
        transform.localScale = Vector3.one * fromScale;
        m_tween.restart(true);
    }

    private void OnDisable()
    {
        m_tween.pause();
    }
}
