using UnityEngine;

/// <summary>
/// A star, filled or empty; or a star with a count of stars won out of a total.
/// </summary>
public class GUIElement_CommonStar : GUIElement_Base
{
	public UISprite emptySprite;
	public UISprite filledSprite;
	public UILabel countLabel;

	/// <summary>
	/// Snap is kept for the callers' form; the star is set at once.
	/// </summary>
	public void Setup(bool filled, bool snap)
	{
		filledSprite.enabled = filled;
		emptySprite.enabled = !filled;
		countLabel.gameObject.SetActive(false);
	}

	public void Setup(int currentStars, int maxStars)
	{
		filledSprite.enabled = currentStars >= maxStars && maxStars > 0;
		emptySprite.enabled = !filledSprite.enabled;
		countLabel.gameObject.SetActive(true);
		countLabel.text = currentStars.ToString() + "/" + maxStars.ToString();
	}
}
