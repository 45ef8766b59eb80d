using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Spawns, replaces and removes the players; the local one is Player.Instance.
/// </summary>
public static class PlayerManager
{
	public enum PlayerType
	{
		Human_Local
	}

	private static Dictionary<PlayerType, Player> s_players = new Dictionary<PlayerType, Player>();
	private static Dictionary<PlayerType, Player> s_prefabs = new Dictionary<PlayerType, Player>();

	public static Player GetPlayer(PlayerType type)
	{
		Player player;
		s_players.TryGetValue(type, out player);
		return player;
	}

	/// <summary>
	/// A new player from prefab, placed the location's spawn height above the ground under
	/// position; a player of that type already there is removed. The starting mount's attachments
	/// go on its own rider.
	/// </summary>
	public static Player SpawnPlayer(PlayerType type, Player prefab, Vector3 position)
	{
		RemovePlayer(type);

		float groundHeight = position.y;
		if (Location.Instance && Singleton<PhysicsManager>.Instance.GetGroundHeight(position.x, ref groundHeight))
		{
			position.y = groundHeight + Location.Instance.spawnSettings.playerSpawnHeightOffset;
		}

		Player player = Object.Instantiate(prefab, position, Quaternion.identity);
		player.name = prefab.name;
		s_prefabs[type] = prefab;
		SetPlayer(type, player);

		StartingMount startingMount = StartingMount.Instance;
		if (startingMount && prefab == startingMount.playerPrefab)
		{
			foreach (Attachment attachment in startingMount.playerAttachments)
			{
				attachment.Attach(player);
			}
		}
		return player;
	}

	/// <summary>
	/// Brings a caught player back: a new one from the same prefab, the location's revive distance
	/// ahead of where it was, with the game camera carried over the jump.
	/// </summary>
	public static Player RevivePlayer(PlayerType type)
	{
		Player player = GetPlayer(type);
		Player prefab;
		if (!player || !s_prefabs.TryGetValue(type, out prefab))
		{
			return null;
		}

		// Back on the ground plane, wherever the threat had carried it.
		Vector3 oldPosition = player.transform.position;
		Vector3 position = new Vector3(oldPosition.x, oldPosition.y, 0f);
		if (Location.Instance)
		{
			position.x += Location.Instance.spawnSettings.playerReviveDistance;
		}

		Player revivedPlayer = SpawnPlayer(type, prefab, position);
		if (type == PlayerType.Human_Local)
		{
			GUIScreen.Get<GUIScreen_Game>().AddPlayerChangeOffset(revivedPlayer.transform.position - oldPosition);
		}
		return revivedPlayer;
	}

	/// <summary>
	/// Swaps a player for a copy of another prefab in the same place and motion, e.g. the dead
	/// rider.
	/// </summary>
	public static Player ReplacePlayer(Player oldPlayer, Player newPrefab)
	{
		Player newPlayer = Object.Instantiate(newPrefab, oldPlayer.transform.position, oldPlayer.transform.rotation);
		newPlayer.name = newPrefab.name;
		if (newPlayer.Actor && oldPlayer.Actor)
		{
			newPlayer.Actor.Velocity = oldPlayer.Actor.Velocity;
		}

		foreach (PlayerType type in new List<PlayerType>(s_players.Keys))
		{
			if (s_players[type] == oldPlayer)
			{
				SetPlayer(type, newPlayer);
			}
		}

		Object.Destroy(oldPlayer.gameObject);
		return newPlayer;
	}

	public static void RemovePlayer(PlayerType type)
	{
		Player player;
		if (s_players.TryGetValue(type, out player))
		{
			s_players.Remove(type);
			if (player)
			{
				Object.Destroy(player.gameObject);
			}
		}

		if (type == PlayerType.Human_Local)
		{
			Player.Instance = null;
		}
	}

	/// <summary>
	/// Moves every player by offset, for a shift of the world origin.
	/// </summary>
	public static void MovePlayers(Vector3 offset)
	{
		foreach (Player player in s_players.Values)
		{
			if (player)
			{
				player.transform.position += offset;
			}
		}
	}

	private static void SetPlayer(PlayerType type, Player player)
	{
		s_players[type] = player;
		if (type == PlayerType.Human_Local)
		{
			Player.Instance = player;
		}
	}
}
