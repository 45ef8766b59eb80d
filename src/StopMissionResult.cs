/// <summary>
/// How a mission stopped: Finish is the run's own end, Abort is forced from outside (a lost
/// connection), End is the player quitting the run.
/// </summary>
public enum StopMissionResult
{
	Finish,
	Abort,
	End
}
