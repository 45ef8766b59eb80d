/// <summary>
/// Surface a footstep animation event lands on.
/// </summary>
public enum FootstepType
{
	Default,
}
