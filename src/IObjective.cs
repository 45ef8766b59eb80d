/// <summary>
/// Something the player completes for a star or a reward: a challenge, a location medal or a
/// starting mount. Completed objectives are finalised on the rank screen.
/// </summary>
public interface IObjective
{
	string IconName { get; }
	string Description { get; }
	int RewardStars { get; }
	Reward Reward { get; }
	bool IsComplete { get; }
	bool IsFinalised { get; set; }
	string UniqueId { get; }
}
