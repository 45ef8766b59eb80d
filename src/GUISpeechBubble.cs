/*
 * Shows a localized speech bubble that pops in with a bounce, stays for speechDuration seconds,
 * then shrinks away, and plays a random sound from speechSounds. Whether the bubble shows depends
 * on the scale of speechBubbleRoot, not on deactivating it: zero scale means hidden. Each entry
 * point first calls StopAllTweens, so a new show or hide never competes with an older tween on the
 * same transform.
 */
using UnityEngine;
using Prime31;

public class GUISpeechBubble : MonoBehaviour
{
	public float speechDuration = 2f;
	
	public GameObject speechBubbleRoot;
	public UILabel speechLabel;

	public Sound[] speechSounds;

	/// <summary>
	/// The chain that ShowSpeech starts, kept so it can be removed early when the bubble is
	/// replaced or hidden.
	/// </summary>
	GoTweenChain m_speechChainTween;

	public void ShowSpeech(string speechTerm, string speechParameter)
	{
		speechBubbleRoot.SetActive(true);
		GUIUtils.SetTerm(speechLabel, speechTerm, speechParameter);

		StopAllTweens();

		speechBubbleRoot.transform.localScale = Vector3.zero;
		m_speechChainTween = new GoTweenChain()
			.append(new GoTween(speechBubbleRoot.transform, 0.4f, new GoTweenConfig()
			   	.setEaseType(GoEaseType.BounceOut)
			   	.scale(1f)))
			.appendDelay(speechDuration)
			.append(new GoTween(speechBubbleRoot.transform, 0.2f, new GoTweenConfig()
			   	.setEaseType(GoEaseType.CubicIn)
			   	.scale(0f)));
		m_speechChainTween.autoRemoveOnComplete = true;
		m_speechChainTween.play();

		SoundManager.Instance.PlayRandomSound(speechSounds, SoundGroup.UI);
	}

	public void HideSpeech(bool animate)
	{
		StopAllTweens();
		if (animate) {
			Go.to(speechBubbleRoot.transform, 0.2f, new GoTweenConfig()
			   	.setEaseType(GoEaseType.CubicIn)
			   	.scale(0f));
		} else {
			speechBubbleRoot.transform.localScale = Vector3.zero;
		}
	}
	
	void StopAllTweens()
	{
		if (m_speechChainTween != null)
		{
			Go.removeTween(m_speechChainTween);
			m_speechChainTween = null;
		}
		
		if (speechBubbleRoot)
		{
			// Kills tweens on both the transform and the GameObject, so those started through
			// Go.to by HideSpeech are caught as well.
			Go.killAllTweensWithTarget(speechBubbleRoot.transform);
			Go.killAllTweensWithTarget(speechBubbleRoot);
		}
	}
	
	void OnEnable()
	{
		StopAllTweens();
		speechLabel.text = string.Empty;
		speechBubbleRoot.transform.localScale = Vector3.zero;
	}
	
	void OnDisable()
	{
		StopAllTweens();
		speechBubbleRoot.transform.localScale = Vector3.zero;
	}
	
	void OnApplicationPause(bool paused)
	{
		HideSpeech(false);
	}
}
