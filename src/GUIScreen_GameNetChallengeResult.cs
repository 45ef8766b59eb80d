using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The points each player won in the multiplayer round just played, most first; the server keeps
/// the game waiting for TotalShowDuration.
/// </summary>
public class GUIScreen_GameNetChallengeResult : GUIScreen_GameNetOverlay
{
	public GUIElementList playerList;
	public float showDuration = 3f;

	public float TotalShowDuration { get { return showDuration; } }

	public override void OnOpening()
	{
		base.OnOpening();

		List<BlackboardPlayer> players = new List<BlackboardPlayer>(Singleton<NetClient>.Instance.ClientBlackboard.Players);
		players.Sort((a, b) => b.challengePoints.CompareTo(a.challengePoints));

		playerList.ClearElements();
		for (int i = 0; i < players.Count; i++)
		{
			GUIElement_GameNetPlayerPoints element = playerList.AddElement<GUIElement_GameNetPlayerPoints>();
			element.Setup(players[i], true);
			element.pointsLabel.text = players[i].challengePoints.ToString("+#,0;-#,0;0");
		}
		playerList.UpdateElementPositions();
	}
}
