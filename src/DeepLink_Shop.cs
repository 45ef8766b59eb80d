/// <summary>
/// Opens the shop on an item, written item_set/item_name.
/// </summary>
public class DeepLink_Shop : DeepLink
{
	private string m_itemSetName = string.Empty;
	private string m_itemName = string.Empty;

	public DeepLink_Shop(string url, string data) : base(url)
	{
		// Splits at the first '/'. For example, "hats/red" gives set "hats" and item "red", and
		// "a/b/c" gives set "a" and item "b/c".
		int separator = data.IndexOf('/');
		// Without a '/', both names stay empty and IsValid is false.
		if (separator >= 0)
		{
			m_itemSetName = data.Substring(0, separator);
			m_itemName = data.Substring(separator + 1);
		}
	}

	public override bool IsValid
	{
		get { return !string.IsNullOrEmpty(m_itemSetName) && !string.IsNullOrEmpty(m_itemName); }
	}

	public override bool CanOpen
	{
		get { return IsValid && FindItem() != null; }
	}

	public override void Open()
	{
		Item item = FindItem();
		if (item)
		{
			GUIScreen_HubShop shop = GUIScreen.Get<GUIScreen_HubShop>();
			GUIScreen.Get<GUIScreen_HubScreenTransition>().TransitionTo(shop, "shop", false, false);
			shop.SelectItem(item);
		}
	}

	private Item FindItem()
	{
		// Gives null when there is no ItemManager instance, so CanOpen is false and Open does
		// nothing.
		return ItemManager.Instance ? ItemManager.Instance.GetItem(m_itemSetName, m_itemName) : null;
	}
}
