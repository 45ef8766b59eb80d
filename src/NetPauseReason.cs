/// <summary>
/// Reasons a networked game can be paused; user input is the only one.
/// </summary>
public enum NetPauseReason
{
	UserInput,
}
