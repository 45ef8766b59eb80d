/// <summary>
/// Opens the support screen's compose view for a category name or a ticket id (e.g. a reply to a
/// ticket).
/// </summary>
public class DeepLink_Support : DeepLink
{
	private string m_data;

	public DeepLink_Support(string url, string data) : base(url)
	{
		m_data = data;
	}

	public override bool IsValid
	{
		get { return !string.IsNullOrEmpty(m_data); }
	}

	public override void Open()
	{
		GUIScreen.Get<GUIScreen_HubSupport>().ShowForLink(m_data);
	}
}
