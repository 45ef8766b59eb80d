/*
 * Rebuilds the points list every frame while showing. It takes a copy of the client blackboard's
 * players, sorts it by points with the highest first, resizes the list to the player count, and
 * sets up each element again from its player.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Every player's points in a multiplayer run, kept up to date from the client blackboard, highest
/// first.
/// </summary>
public class GUIPiece_GameNetPoints : GUIPiece
{
	public GUIElementList playerList;

	private bool m_showNames;

	public void ShowNames()
	{
		// The flag is stored and the list is rebuilt at once, even while the piece is hidden.
		m_showNames = true;
		UpdatePlayers();
	}

	public void HideNames()
	{
		m_showNames = false;
		UpdatePlayers();
	}

	public GUIElement_GameNetPlayerPoints FindPlayer(int playerUID)
	{
		return playerList.FindElement<GUIElement_GameNetPlayerPoints>(p => p.PlayerUID == playerUID);
	}

	private void UpdatePlayers()
	{
		NetClient client = Singleton<NetClient>.Instance;
		// Without a connected client the list keeps whatever it last showed.
		if (!client || !client.IsConnected)
		{
			return;
		}

		// Sorting a copy leaves the blackboard's own player order untouched.
		List<BlackboardPlayer> players = new List<BlackboardPlayer>(client.ClientBlackboard.Players);
		// Compares b to a to get descending order; for example, points 3, 10 and 7 are shown as
		// 10, 7, 3.
		players.Sort((a, b) => b.points.CompareTo(a.points));

		playerList.Resize(players.Count);
		for (int i = 0; i < players.Count; i++)
		{
			playerList.GetElementAt<GUIElement_GameNetPlayerPoints>(i).Setup(players[i], m_showNames);
		}
		playerList.UpdateElementPositions();
	}

	void Update()
	{
		if (IsShowing)
		{
			UpdatePlayers();
		}
	}
}
