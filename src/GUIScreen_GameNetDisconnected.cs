using UnityEngine;

/// <summary>
/// The popup after a multiplayer run lost its game: why, and an OK button that goes on to the
/// screen it was set up with.
/// </summary>
public class GUIScreen_GameNetDisconnected : GUIScreen
{
	public UILabel titleLabel;
	public UILabel subtitleLabel;
	public UILabel buttonLabel;
	public GUIButton okButton;

	private GUIScreen m_nextScreen;

	/// <summary>
	/// The texts are terms; an empty button text keeps the button's own.
	/// </summary>
	public void Setup(string title, string subtitle, string buttonText, GUIScreen nextScreen)
	{
		GUIUtils.SetTerm(titleLabel, title);
		GUIUtils.SetTerm(subtitleLabel, subtitle);
		if (!string.IsNullOrEmpty(buttonText))
		{
			GUIUtils.SetTerm(buttonLabel, buttonText);
		}
		m_nextScreen = nextScreen;
	}

	private void OnOkButtonClicked(GUIButton button)
	{
		GUIScreenManager.PopAndPushScreen(m_nextScreen);
	}

	//--- GUIScreen ---
	public override bool OnBack()
	{
		OnOkButtonClicked(okButton);
		return true;
	}

	protected override void Awake()
	{
		base.Awake();
		okButton.Clicked += OnOkButtonClicked;
	}
}
