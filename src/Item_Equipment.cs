/// <summary>
/// Equipment the rider uses (skis, snowboard); the model shows it through an animator bool.
/// </summary>
public class Item_Equipment : Item
{
	public string modelBooleanName;
}
