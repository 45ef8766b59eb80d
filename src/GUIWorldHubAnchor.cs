using UnityEngine;

/// <summary>
/// The way from the title into the world hub, present while the title shows it: a button that
/// opens the hub and a hint that appears once the title says so.
/// </summary>
public class GUIWorldHubAnchor : MonoBehaviour
{
	public static GUIWorldHubAnchor Instance { get; private set; }

	public GUIButton button;
	public GameObject hint;

	//--- Methods ---
	private void OnButtonClicked(GUIButton button)
	{
		if (GUIScreen.Get<GUIScreen_Title>().enableWorldHub)
		{
			GUIScreen.Get<GUIScreen_Hub>().TransitionFromTitle(null, string.Empty);
		}
	}

	//--- MonoBehaviour ---
	void OnEnable()
	{
		Instance = this;
		button.Clicked += OnButtonClicked;
	}

	void OnDisable()
	{
		button.Clicked -= OnButtonClicked;
		if (Instance == this)
		{
			Instance = null;
		}
	}

	void Update()
	{
		hint.SetActive(GUIScreen.Get<GUIScreen_Title>().ShouldShowHubHint);
	}
}
