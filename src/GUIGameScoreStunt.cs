/*
 * Shows one stunt popup made of a name label, a "+points" label and an optional flame icon, then
 * hands the points to a callback and reports when it is done. Setup resets the popup and starts a
 * punch on the name. AnimateMoveUp can shift the popup upward while it waits. AnimateAddPoints
 * then runs a coroutine that holds, fades the name, flies the score up, calls the callback and
 * finally raises FinishedAnimating. The callback is cleared after its first use, so it fires at
 * most once per Setup, and OnDisable fires it if the coroutine was cut short.
 */
using System.Collections;
using UnityEngine;

public class GUIGameScoreStunt : MonoBehaviour
{
    public delegate void PointsAddedCallbackDelegate(int points, int combo);

    public UILabel nameText = null;
    public UILabel scoreText = null;
    public UISprite flameSprite = null;

    public string[] flameLevelSpriteNames = null;

    public System.Action<GUIGameScoreStunt> FinishedAnimating;

    public Color nameTextColour = Color.yellow;
    public float nameTextStartScale = 0.75f;

    public Color scoreTextColour = Color.white;

    public int flameSpriteNameOffset = -80;

    private bool m_hasMovedUp = false;
    private string m_stuntName = null;

    public int Points { get; private set; }
    public int Combo { get; private set; }
    public bool ShortAndSweet { get; set; }

    /// <summary>
    /// Set by Setup and cleared by PointsAdded once invoked, so a null value means the points have
    /// already been delivered.
    /// </summary>
    public PointsAddedCallbackDelegate Callback { get; private set; }

    public void Setup(int points, int combo, string stuntName, bool ignited, PointsAddedCallbackDelegate callback)
    {
        if (string.IsNullOrEmpty(stuntName))
        {
        }

        transform.localScale = Vector3.one;

        m_hasMovedUp = false;

        Points = points;
        Combo = combo;
        ShortAndSweet = false;
        Callback = callback;

        nameText.enabled = true;
        nameText.color = nameTextColour;
        GUIUtils.SetTerm(nameText, stuntName);
        m_stuntName = stuntName;

        // Places the flame to the left of the name by the name's printed width, so SetTerm must
        // run first; with offset -80 and a 200-wide name the flame sits at x = -280.
        flameSprite.transform.localPosition = new Vector3(flameSpriteNameOffset - nameText.printedSize.x, 0);

        nameText.transform.localScale = Vector3.one * nameTextStartScale;

        scoreText.enabled = true;
        scoreText.color = scoreTextColour;
        scoreText.text = string.Format("+{0:N0}", points);
        scoreText.transform.localPosition = Vector3.zero;

        if (ignited)
        {
            FlamePowerup.Level igniteLevel = Player.Instance && Player.Instance.FlamePowerup ? Player.Instance.FlamePowerup.IgnitionLevel : FlamePowerup.Level.None;
            // The index is the ignition level minus one, clamped to the array: with three sprite
            // names, level 1 gives index 0, and level 5 gives 4, which clamps to 2.
            flameSprite.spriteName = flameLevelSpriteNames[Mathf.Clamp((int)igniteLevel - 1, 0, flameLevelSpriteNames.Length - 1)];
            flameSprite.enabled = true;
        }
        else
        {
            flameSprite.enabled = false;
        }

        m_hasMovedUp = false;
        // Stops any tween still running on the root, such as a move-up, before its scale is reset.
        Go.killAllTweensWithTarget(transform);
        transform.localScale = Vector3.one * nameTextStartScale;

        Go.to(nameText.transform, 0.5f, new GoTweenConfig().setEaseType(GoEaseType.Punch).scale(1.25f, false));
    }

    public void AnimateMoveUp(int spacing)
    {
        // The offset is relative, so each call adds another spacing step on top of the current
        // position.
        Go.to(transform, 0.4f, new GoTweenConfig().setEaseType(GoEaseType.QuintOut).localPosition(new Vector3(0, spacing), true));

        // Makes AnimateAddPoints scale back to full size instead of popping the name in again.
        m_hasMovedUp = true;
    }

    public void AnimateAddPoints()
    {
        StartCoroutine(AnimateAddPointsInternal());
    }

    public IEnumerator AnimateAddPointsInternal()
    {
        if (m_hasMovedUp)
        {
            // The stunt has moved up, meaning a previous stunt had spawned up there
            // Just resize super quick instead of popping in
            Go.to(transform, 0.5f, new GoTweenConfig().setEaseType(GoEaseType.QuintOut).scale(1, false));
        }
        else
        {
            // Bounce the stunt text in
            transform.localScale = Vector3.one;
            // Resets the scale so the punch starts from rest.
            nameText.transform.localScale = Vector3.one;

            // Kills the punch started in Setup so the two tweens don't fight over the same scale.
            Go.killAllTweensWithTarget(nameText.transform);

            Go.to(nameText.transform, 0.5f, new GoTweenConfig().setEaseType(GoEaseType.Punch).scale(1.25f, false));
        }

        // With ShortAndSweet the loop exits at once. Otherwise the popup holds for one second of
        // scaled time, so a zero time scale holds it indefinitely.
        float duration = ShortAndSweet ? 0 : 1;
        float startTime = Time.time;
        while (Time.time - startTime < duration)
        {
            yield return null;
        }

        Color nameTextEndColour = nameTextColour;
        nameTextEndColour.a = 0;
        Go.to(nameText, 0.5f, new GoTweenConfig().setEaseType(GoEaseType.QuintOut).colorProp("color", nameTextEndColour, false));

        // Combos now show the full points
        if (Combo > 1)
        {
            // Points 500 with Combo 3 displays "+1,500". The callback still receives points and
            // combo separately.
            scoreText.text = string.Format("+{0:N0}", Points * Combo);
        }

        Color scoreTextEndColour = scoreTextColour;
        scoreTextEndColour.a = 0;
        // Relative move, so the score flies 80 units up from where it sits.
        Go.to(scoreText.transform, 0.4f, new GoTweenConfig().setEaseType(GoEaseType.QuintOut).localPosition(new Vector3(0, 80), true));
        Go.to(scoreText, 0.4f, new GoTweenConfig().setEaseType(GoEaseType.QuintOut).colorProp("color", scoreTextEndColour, false));

        // The callback fires 0.1 s into the 0.4 s fly-and-fade.
        yield return new WaitForSeconds(0.1f);

        // "+ X" has hit the total, fade that up and change the number shown to match

        PointsAdded();

        yield return new WaitForSeconds(0.3f);

        // Raised about 0.4 s after the score tweens start, when they have finished.
        FinishedAnimating(this);
    }

    private void PointsAdded()
    {
        if (Callback != null)
        {
            Callback(Points, Combo);
            // Clearing it stops OnDisable from adding the same points a second time after the
            // coroutine ran.
            Callback = null;
        }
    }

    private void OnLanguageChanged()
    {
        // Reapplies the stored term so the name label follows the new language.
        GUIUtils.SetTerm(nameText, m_stuntName);

        // We clear the flame sprite, since it might have had a longer name attached
        // And we can't regenerate that term anyway
        if (flameSprite.enabled)
        {
            flameSprite.enabled = false;
        }
    }

    // Acts as a safety precaution if the stunt is disabled while we're in the middle of the animation
    // Makes sure the points get added and we don't stall the Game Scene
    void OnDisable()
    {
        // Delivers any points still pending before the coroutine is stopped below.
        PointsAdded();

        nameText.enabled = false;
        scoreText.enabled = false;

        Go.killAllTweensWithTarget(transform);
        Go.killAllTweensWithTarget(nameText);
        Go.killAllTweensWithTarget(nameText.transform);
        Go.killAllTweensWithTarget(scoreText);
        Go.killAllTweensWithTarget(scoreText.transform);
        StopAllCoroutines();

        // Paired with the subscription in OnEnable, so the handler is registered only while the
        // popup is enabled.
        LocManager.LanguageChanged -= OnLanguageChanged;
    }

    void OnEnable()
    {
        LocManager.LanguageChanged += OnLanguageChanged;
    }
}
