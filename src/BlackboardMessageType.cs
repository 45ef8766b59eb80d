/// <summary>
/// Names the two kinds of blackboard message: speech and a used powerup.
/// </summary>
public enum BlackboardMessageType
{
	Speech,
	PowerupUsed,
}
