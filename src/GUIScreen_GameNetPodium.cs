/*
 * On opening, lists the client blackboard's players in ascending order of placement, so the lowest
 * placement value comes first and is named the winner. While open, it raises FinishedShowingPodium
 * once showDuration seconds have passed since opening. m_hasFinished is reset on each opening, so
 * the event can fire again the next time the screen opens.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The end of a multiplayer run: the players by placement, the winner named. After showDuration
/// FinishedShowingPodium, once.
/// </summary>
public class GUIScreen_GameNetPodium : GUIScreen
{
	public UILabel winnerLabel;
	public GUIElementList playerList;
	public float showDuration = 5f;

	public event Action FinishedShowingPodium;

	private bool m_hasFinished;

	public override void OnOpening()
	{
		base.OnOpening();

		m_hasFinished = false;

		// Needs a NetClient instance when the screen opens; the list is copied so sorting does not
		// reorder the blackboard.
		List<BlackboardPlayer> players = new List<BlackboardPlayer>(Singleton<NetClient>.Instance.ClientBlackboard.Players);
		players.Sort((a, b) => a.placement.CompareTo(b.placement));

		playerList.ClearElements();
		for (int i = 0; i < players.Count; i++)
		{
			playerList.AddElement<GUIElement_GameNetPlayerPoints>().Setup(players[i], true);
		}
		playerList.UpdateElementPositions();

		// With no players the winner label is left blank.
		winnerLabel.text = (players.Count > 0) ? players[0].displayName : string.Empty;
	}

	public override void OnUpdate()
	{
		base.OnUpdate();

		if (!m_hasFinished && TimeSinceOpen >= showDuration)
		{
			m_hasFinished = true;
			if (FinishedShowingPodium != null)
			{
				FinishedShowingPodium();
			}
		}
	}

	public override bool OnBack()
	{
		// Back always returns true and takes no other action here.
		return true;
	}
}
