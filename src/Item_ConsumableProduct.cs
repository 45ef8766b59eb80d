/// <summary>
/// A product that can be bought again and again.
/// </summary>
public class Item_ConsumableProduct : Item_Product
{
}
