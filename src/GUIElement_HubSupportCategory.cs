/// <summary>
/// A category of support ticket; the element's name is the category's.
/// </summary>
public class GUIElement_HubSupportCategory : GUIElement_Base
{
	public GUIButton button;
	public UILabel nameLabel;
}
