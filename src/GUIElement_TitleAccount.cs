/*
 * Mirrors an OnlineAccount by polling its linked and processing flags every frame, and lets the
 * link button start linking or unlinking it. SetAccount must be called first; until then Update
 * does nothing. Because the state is polled, the view follows a link or unlink that finishes
 * later, as well as changes made elsewhere.
 */
using UnityEngine;

/// <summary>
/// An online account on the title or the settings: its icon, and when expanded its name and the
/// button that links or unlinks it.
/// </summary>
public class GUIElement_TitleAccount : GUIElement_Base
{
	public UISprite iconSprite;
	public GUIButton expandButton;
	public GUITransition expandTransition;
	public UILabel nameLabel;
	public GUIButton linkButton;
	public UILabel linkLabel;
	public GameObject linkedObject;
	public GameObject processingObject;
	public string linkText = "ACCOUNT_LINK";
	public string unlinkText = "ACCOUNT_UNLINK";

	private OnlineAccount m_account;

	public void SetAccount(OnlineAccount account)
	{
		m_account = account;
		iconSprite.spriteName = account.iconName;
		// In toggle mode the button stays selected after a click, and UpdateState shows or hides
		// the expanded panel from that selection every frame.
		expandButton.toggleMode = GUIButton.ToggleMode.Toggle;
		UpdateState();
	}

	private void UpdateState()
	{
		linkedObject.SetActive(m_account.IsLinked);
		processingObject.SetActive(m_account.IsProcessing);
		// While the account is processing, the button is disabled and OnLinkButtonClicked ignores
		// clicks, so a second request cannot start.
		linkButton.IsDisabled = m_account.IsProcessing;
		// A linked account shows its own account name; an unlinked one shows the translated
		// display-name term.
		nameLabel.text = m_account.IsLinked ? m_account.AccountName : GUIUtils.GetTermTranslation(m_account.displayName);
		GUIUtils.SetTerm(linkLabel, m_account.IsLinked ? unlinkText : linkText);
		expandTransition.SetVisible(expandButton.IsSelected);
	}

	private void OnLinkButtonClicked(GUIButton button)
	{
		if (button.IsDisabled)
		{
			return;
		}

		if (m_account.IsLinked)
		{
			m_account.Unlink();
		}
		else
		{
			m_account.Link(false, true);
		}
	}

	void Update()
	{
		if (m_account)
		{
			UpdateState();
		}
	}

	void Awake()
	{
		linkButton.Clicked += OnLinkButtonClicked;
	}
}
