using System;

/// <summary>
/// Marks a method as the handler of one net message type. NetMsgRouter finds these methods and
/// passes them the message's arguments in order.
/// </summary>
[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
public class NetMsgHandlerAttribute : Attribute
{
	public NetMessageType MessageType { get; private set; }

	public NetMsgHandlerAttribute(NetMessageType messageType)
	{
		MessageType = messageType;
	}
}
