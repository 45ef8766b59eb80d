/// <summary>
/// Asks the server whether it is up for this version. The server answers Maintenance or
/// GameUpdateRequiredForLogin when it is not.
/// </summary>
public class OnlineTask_ServerStatus : OnlineTask
{
	public override int Priority { get { return 0; } }

	protected override void DoStart()
	{
		SendRequest("/status?version=" + System.Uri.EscapeDataString(AppInfo.Version), null);
	}
}
