/// <summary>
/// Names the screens of a blackboard session, from None and Lobby through to Podium.
/// </summary>
public enum BlackboardScreenState
{
	None,
	Lobby,
	Countdown,
	Loading,
	Game,
	Pause,
	Challenge,
	Points,
	Podium,
}
