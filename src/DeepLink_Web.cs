using UnityEngine;

/// <summary>
/// Opens a web page.
/// </summary>
public class DeepLink_Web : DeepLink
{
	public DeepLink_Web(string url) : base(url)
	{
	}

	public override bool IsValid
	{
		get { return true; }
	}

	public override void Open()
	{
		Application.OpenURL(Url);
	}
}
