/// <summary>
/// A link into the game from a notification or a news item. Web links (http, https) open in the
/// browser; game links are written scheme://kind/data, e.g. game://support/TICKET-1,
/// game://map/mission_id or game://shop/item_set/item_name.
/// </summary>
public abstract class DeepLink
{
	private string m_url;

	protected DeepLink(string url)
	{
		m_url = url;
	}

	public string Url
	{
		get { return m_url; }
	}

	// Whether the link's data is well formed
	public abstract bool IsValid { get; }

	// Whether what the link points at can be opened now
	public virtual bool CanOpen
	{
		get { return IsValid; }
	}

	public abstract void Open();

	//-------------------------------------------------------------------------
	// Static methods
	//-------------------------------------------------------------------------
	public static DeepLink CreateFromUrl(string url)
	{
		return Create(url);
	}

	public static DeepLink CreateFromNewsLink(OnlineNewsItem newsItem, string url)
	{
		return Create(url);
	}

	/// <summary>
	/// Null for an empty url or an unknown kind of link.
	/// </summary>
	private static DeepLink Create(string url)
	{
		if (string.IsNullOrEmpty(url))
		{
			return null;
		}
		if (url.StartsWith("http://") || url.StartsWith("https://"))
		{
			return new DeepLink_Web(url);
		}

		int schemeEnd = url.IndexOf("://");
		if (schemeEnd < 0)
		{
			return null;
		}
		string path = url.Substring(schemeEnd + 3);
		int kindEnd = path.IndexOf('/');
		string kind = (kindEnd >= 0) ? path.Substring(0, kindEnd) : path;
		string data = (kindEnd >= 0) ? path.Substring(kindEnd + 1) : string.Empty;

		switch (kind)
		{
			case "support":
				return new DeepLink_Support(url, data);
			case "map":
				return new DeepLink_Map(url, data);
			case "shop":
				return new DeepLink_Shop(url, data);
			default:
				return null;
		}
	}
}
