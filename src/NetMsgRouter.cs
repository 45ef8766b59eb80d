/*
 * Maps each message type to one method of a target, found by reflection, and invokes that method
 * with a received argument array. InitNetMsgHandlers must run before Route, and again if a target
 * of another type is used, because the table is built from the target's type. Arguments are
 * matched to parameters by position and converted one at a time.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Finds the [NetMsgHandler] methods of a target and calls the one for each message received,
/// converting the received arguments to the handler's parameter types.
/// </summary>
public class NetMsgRouter
{
	private Dictionary<NetMessageType, MethodInfo> m_handlers = new Dictionary<NetMessageType, MethodInfo>();

	public NetMsgRouter()
	{
	}

	public void InitNetMsgHandlers(object target)
	{
		// Clearing first means that calling it again replaces every earlier mapping.
		m_handlers.Clear();

		MethodInfo[] methods = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		foreach (MethodInfo method in methods)
		{
			NetMsgHandlerAttribute attribute = (NetMsgHandlerAttribute)Attribute.GetCustomAttribute(method, typeof(NetMsgHandlerAttribute));
			if (attribute != null)
			{
				// If two methods claim the same message type, the one found later replaces the
				// earlier.
				m_handlers[attribute.MessageType] = method;
			}
		}
	}

	public bool Route(object target, NetMessageType messageType, object[] args)
	{
		MethodInfo method;
		if (!m_handlers.TryGetValue(messageType, out method))
		{
			return false;
		}

		ParameterInfo[] parameters = method.GetParameters();
		int argCount = args != null ? args.Length : 0;
		// On a count mismatch a warning is logged, the handler is not called, and false is
		// returned.
		if (argCount != parameters.Length)
		{
			Debug.LogWarning("[NetMsgRouter] " + messageType + " expects " + parameters.Length + " arguments, received " + argCount);
			return false;
		}

		object[] values = new object[argCount];
		for (int i = 0; i < argCount; i++)
		{
			values[i] = ConvertArg(args[i], parameters[i].ParameterType);
		}

		// An exception thrown by the handler reaches the caller wrapped in a
		// TargetInvocationException.
		method.Invoke(target, values);
		return true;
	}

	private static object ConvertArg(object arg, Type type)
	{
		// Null and values that already fit the parameter are passed through unchanged.
		if (arg == null || type.IsInstanceOfType(arg))
		{
			return arg;
		}
		if (type.IsEnum)
		{
			// For example, an int 2 sent for an enum parameter becomes that enum's member with
			// value 2.
			return Enum.ToObject(type, Convert.ToInt32(arg));
		}
		if (arg is Enum)
		{
			// An enum going to a non-enum parameter passes through int first, so
			// Convert.ChangeType works from a plain number.
			arg = Convert.ToInt32(arg);
		}
		return Convert.ChangeType(arg, type);
	}
} // NetMsgRouter
