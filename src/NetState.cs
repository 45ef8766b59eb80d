/// <summary>
/// Connection stage: NetClient connects only from None, negotiates in Starting, and counts Ready as
/// connected.
/// </summary>
public enum NetState
{
	None,
	Starting,
	Ready,
	Stopping,
}
