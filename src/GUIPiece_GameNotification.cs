using UnityEngine;

/// <summary>
/// The notice over the run; on the pause screen it names the location.
/// </summary>
public class GUIPiece_GameNotification : GUIPiece
{
	public UILabel messageLabel;

	public void ShowForPause()
	{
		if (Mission.Instance)
		{
			GUIUtils.SetTerm(messageLabel, Mission.Instance.displayName);
		}
		Show();
	}
}
