using System.IO;

/// <summary>
/// A message the server leaves on a player's blackboard entry until that player's client reads it.
/// Speech: dataInt is the speaker's uid, dataString the speech term, extraDataString its parameter.
/// PowerupUsed: dataInt is the target's uid, dataString the powerup's name, extraDataInt the user's uid.
/// </summary>
public class BlackboardMessage
{
	public int id;
	public BlackboardMessageType type;
	public int dataInt;
	public int extraDataInt;
	public string dataString = string.Empty;
	public string extraDataString = string.Empty;

	public BlackboardMessage()
	{
	}

	public void Write(BinaryWriter writer)
	{
		writer.Write(id);
		writer.Write((int)type);
		writer.Write(dataInt);
		writer.Write(extraDataInt);
		writer.Write(dataString ?? string.Empty);
		writer.Write(extraDataString ?? string.Empty);
	}

	public void Read(BinaryReader reader)
	{
		id = reader.ReadInt32();
		type = (BlackboardMessageType)reader.ReadInt32();
		dataInt = reader.ReadInt32();
		extraDataInt = reader.ReadInt32();
		dataString = reader.ReadString();
		extraDataString = reader.ReadString();
	}
} // BlackboardMessage
