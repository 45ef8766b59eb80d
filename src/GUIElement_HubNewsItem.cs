/*
 * Fills a news card from an OnlineNewsItem and ties its fixed set of link buttons to the item's
 * links by position, so button i opens link i. Setup can be called again to show another item on
 * the same card.
 */
using UnityEngine;

/// <summary>
/// A news item: title, date, message, its icon or image, and a button for each of its links.
/// </summary>
public class GUIElement_HubNewsItem : GUIElement_Base
{
	public UILabel titleLabel;
	public UILabel dateLabel;
	public UILabel messageLabel;
	public UISprite iconSprite;
	public UITexture imageTexture;
	public GameObject newObject;
	public GUIButton[] linkButtons;

	private OnlineNewsItem m_newsItem;

	public OnlineNewsItem NewsItem { get { return m_newsItem; } }

	public void Setup(OnlineNewsItem newsItem)
	{
		m_newsItem = newsItem;

		titleLabel.text = newsItem.Title;
		dateLabel.text = newsItem.PostedDate;
		messageLabel.text = newsItem.Message;
		iconSprite.spriteName = newsItem.IconName;
		newObject.SetActive(!newsItem.Viewed);

		// The image is loaded from Resources by name; an empty name or a failed load leaves the
		// texture empty and hidden.
		Texture2D image = string.IsNullOrEmpty(newsItem.ImageResourceName) ? null : Resources.Load<Texture2D>(newsItem.ImageResourceName);
		imageTexture.mainTexture = image;
		imageTexture.gameObject.SetActive(image);

		for (int i = 0; i < linkButtons.Length; i++)
		{
			// Buttons past the item's link count are hidden, and links past the number of buttons
			// get no button.
			linkButtons[i].gameObject.SetActive(i < newsItem.Links.Count);
		}
	}

	private void OnLinkButtonClicked(GUIButton button)
	{
		int index = System.Array.IndexOf(linkButtons, button);
		// Opens nothing if the button is not in the array, no item has been set up, the item has
		// fewer links than the index, or the link cannot open.
		if (m_newsItem != null && index >= 0 && index < m_newsItem.Links.Count && m_newsItem.Links[index].CanOpen)
		{
			m_newsItem.Links[index].Open();
		}
	}

	void Awake()
	{
		foreach (GUIButton button in linkButtons)
		{
			// Subscribed once in Awake, so each button keeps one handler across repeated Setup
			// calls.
			button.Clicked += OnLinkButtonClicked;
		}
	}
}
