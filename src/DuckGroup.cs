/// <summary>
/// Channels whose volume can be lowered by duck requests.
/// </summary>
public enum DuckGroup
{
	World,
}
