/*
 * Holds one player's connection, lobby and match state and moves it over the network with
 * BinaryWriter and BinaryReader. The stream carries no field names or tags, so Write and Read must
 * visit exactly the same fields in the same order with the same types. Enums travel as ints, and
 * each list travels as a count followed by its items. Read overwrites every field and clears both
 * lists before refilling them, so one instance can be reused for each update. ping and
 * lastPingResponse are never written.
 */
using System.Collections.Generic;
using System.IO;

/// <summary>
/// One player's entry on the blackboard. The server keeps the entries; each client gets a copy.
/// </summary>
public class BlackboardPlayer
{
	public enum ConnectionState
	{
		Negotiating,
		Connected,
		Lost,
		ManualQuit,
	}

	public enum State
	{
		NotReady,
		Ready,
		Loading,
		Loaded,
		InGame,
	}

	public enum PingState
	{
		Low,
		Medium,
		High,
	}

	public int uid;
	public string displayName = string.Empty;
	public string avatarName = string.Empty;
	public string onlinePlayerId = string.Empty;
	public ConnectionState connectionState;
	public State state;
	public PingState pingState;

	// match
	public int points;
	public int challengePoints;
	public bool isChallengeComplete;
	public bool isDead;
	public float deathTime;
	public int placement;
	public bool isPaused;
	public NetPauseReason pauseReason;
	public string powerupName = string.Empty;

	public string votedMission = string.Empty;
	public List<string> unlockedMissions = new List<string>();
	public List<BlackboardMessage> messages = new List<BlackboardMessage>();

	// server only, not sent
	public float ping;
	public float lastPingResponse;

	public BlackboardPlayer()
	{
	}

	/// <summary>
	/// True for Connected, Lost and ManualQuit alike, so a player whose connection was lost still
	/// counts as having finished negotiating.
	/// </summary>
	public bool IsNegotiationComplete
	{
		get { return connectionState != ConnectionState.Negotiating; }
	}

	public string GetAvatarIconName()
	{
		// An empty avatarName skips the lookup, and an avatar the ItemManager does not have gives
		// an empty icon name.
		Item avatar = !string.IsNullOrEmpty(avatarName) ? ItemManager.Instance.GetItem("avatar", avatarName) : null;
		return avatar ? avatar.iconName : string.Empty;
	}

	public void Write(BinaryWriter writer)
	{
		writer.Write(uid);
		// Null strings are written as empty because BinaryWriter.Write(string) throws on null, so
		// a null name arrives on the other side as an empty string.
		writer.Write(displayName ?? string.Empty);
		writer.Write(avatarName ?? string.Empty);
		writer.Write(onlinePlayerId ?? string.Empty);
		writer.Write((int)connectionState);
		writer.Write((int)state);
		writer.Write((int)pingState);

		writer.Write(points);
		writer.Write(challengePoints);
		writer.Write(isChallengeComplete);
		writer.Write(isDead);
		writer.Write(deathTime);
		writer.Write(placement);
		writer.Write(isPaused);
		writer.Write((int)pauseReason);
		writer.Write(powerupName ?? string.Empty);

		writer.Write(votedMission ?? string.Empty);
		// The count must come before the items because Read uses it to know how many strings
		// follow.
		writer.Write(unlockedMissions.Count);
		foreach (string mission in unlockedMissions)
		{
			writer.Write(mission);
		}
		writer.Write(messages.Count);
		foreach (BlackboardMessage message in messages)
		{
			message.Write(writer);
		}
	}

	public void Read(BinaryReader reader)
	{
		uid = reader.ReadInt32();
		displayName = reader.ReadString();
		avatarName = reader.ReadString();
		onlinePlayerId = reader.ReadString();
		// Enum casts accept any int, so a value outside the enum is kept as it stands and is not
		// rejected.
		connectionState = (ConnectionState)reader.ReadInt32();
		state = (State)reader.ReadInt32();
		pingState = (PingState)reader.ReadInt32();

		points = reader.ReadInt32();
		challengePoints = reader.ReadInt32();
		isChallengeComplete = reader.ReadBoolean();
		isDead = reader.ReadBoolean();
		deathTime = reader.ReadSingle();
		placement = reader.ReadInt32();
		isPaused = reader.ReadBoolean();
		pauseReason = (NetPauseReason)reader.ReadInt32();
		powerupName = reader.ReadString();

		votedMission = reader.ReadString();
		unlockedMissions.Clear();
		// The loop counts down from the count that was read, so a zero or negative count adds
		// nothing.
		for (int i = reader.ReadInt32(); i > 0; i--)
		{
			unlockedMissions.Add(reader.ReadString());
		}
		messages.Clear();
		for (int i = reader.ReadInt32(); i > 0; i--)
		{
			BlackboardMessage message = new BlackboardMessage();
			message.Read(reader);
			messages.Add(message);
		}
	}
} // BlackboardPlayer
