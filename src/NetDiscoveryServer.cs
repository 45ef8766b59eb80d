/// <summary>
/// Plain data record describing one discovered server, filled in by the discovery back ends;
/// LastSeenTime is in Time.realtimeSinceStartup seconds.
/// </summary>
public class NetDiscoveryServer
{
	public NetCommType CommType { get; set; }
	public string Address { get; set; }
	public string AvatarName { get; set; }
	public string ServerName { get; set; }
	public string GameCode { get; set; }
	public float LastSeenTime { get; set; }

	public NetDiscoveryServer()
	{
	}
}
