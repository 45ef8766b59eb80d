/*
 * Builds and parses packets laid out as one byte for the message type, one byte for the argument
 * count, and then, for each argument, a tag byte followed by its value in BinaryWriter format.
 * WritePacket and ReadPacket must use the same tags in the same meaning. ReadPacket reports bad
 * data by returning false instead of throwing, and RouteRawPacket joins decoding to dispatch
 * through a NetMsgRouter.
 */
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// The net message packet: the message type, then each argument with a byte saying its type.
/// Enums travel as ints and are turned back into the handler's enum by NetMsgRouter.
/// </summary>
public static class NetUtils
{
	private const byte ArgByte = 0;
	private const byte ArgBool = 1;
	private const byte ArgInt = 2;
	private const byte ArgFloat = 3;
	private const byte ArgString = 4;
	private const byte ArgBytes = 5;

	public static byte[] WritePacket(NetMessageType messageType, object[] args)
	{
		using (MemoryStream stream = new MemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(stream);
			int argCount = args != null ? args.Length : 0;

			writer.Write((byte)messageType);
			// The count is cast to a byte, so a count above 255 keeps only its low byte; for
			// example, 256 is written as 0.
			writer.Write((byte)argCount);

			for (int i = 0; i < argCount; i++)
			{
				object arg = args[i];
				// The checks run in this order: a boxed byte matches here, but a byte-based enum
				// such as NetRejectConnectionReason does not, and falls to the int branch.
				if (arg is byte)
				{
					writer.Write(ArgByte);
					writer.Write((byte)arg);
				}
				else if (arg is bool)
				{
					writer.Write(ArgBool);
					writer.Write((bool)arg);
				}
				else if (arg is int || arg is Enum)
				{
					writer.Write(ArgInt);
					writer.Write(Convert.ToInt32(arg));
				}
				else if (arg is float)
				{
					writer.Write(ArgFloat);
					writer.Write((float)arg);
				}
				else if (arg is byte[])
				{
					byte[] bytes = (byte[])arg;
					writer.Write(ArgBytes);
					// A byte array is written as an Int32 length followed by the raw bytes.
					writer.Write(bytes.Length);
					writer.Write(bytes);
				}
				else if (arg == null || arg is string)
				{
					writer.Write(ArgString);
					writer.Write((string)arg ?? string.Empty);
				}
				else
				{
					// Any other type, such as long or double, throws instead of being sent.
					throw new ArgumentException("Can't send a " + arg.GetType().Name + " in " + messageType);
				}
			}

			writer.Flush();
			return stream.ToArray();
		}
	}

	public static bool ReadPacket(byte[] data, out NetMessageType messageType, out object[] args)
	{
		messageType = default(NetMessageType);
		args = null;

		try
		{
			using (MemoryStream stream = new MemoryStream(data))
			{
				BinaryReader reader = new BinaryReader(stream);

				messageType = (NetMessageType)reader.ReadByte();
				// The array is sized from the count byte, so at most 255 arguments can be read.
				args = new object[reader.ReadByte()];

				for (int i = 0; i < args.Length; i++)
				{
					switch (reader.ReadByte())
					{
						case ArgByte: args[i] = reader.ReadByte(); break;
						case ArgBool: args[i] = reader.ReadBoolean(); break;
						case ArgInt: args[i] = reader.ReadInt32(); break;
						case ArgFloat: args[i] = reader.ReadSingle(); break;
						case ArgString: args[i] = reader.ReadString(); break;
						case ArgBytes: args[i] = reader.ReadBytes(reader.ReadInt32()); break;
						// An unknown tag fails the whole packet.
						default: return false;
					}
				}
			}
		}
		catch (Exception)
		{
			// Truncated data makes a read throw, which ends here as false; on false, messageType
			// and args may hold values that were only partly read.
			return false;
		}

		return true;
	}

	/// <summary>
	/// Decodes a packet and calls the target's handler for it. A packet that can't be read is dropped.
	/// </summary>
	public static bool RouteRawPacket(object target, NetMsgRouter router, byte[] data)
	{
		NetMessageType messageType;
		object[] args;
		if (!ReadPacket(data, out messageType, out args))
		{
			Debug.LogWarning("[NetUtils] Dropping a packet that could not be read (" + (data != null ? data.Length : 0) + " bytes)");
			return false;
		}

		// Route also returns false when no handler is registered or the argument count does not
		// match.
		return router.Route(target, messageType, args);
	}
} // NetUtils
