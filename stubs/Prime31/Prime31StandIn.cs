// Support for the Prime31 stand-ins (not a Prime31 type): the local users that sign-in answers
// with, from the settings FACEBOOK_USER and GOOGLE_PLAY_USER, the notification the app is opened from,
// and a queue that raises the plug-ins' result events on the next frame, as the native side would.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace P31
{
	public class Prime31StandIn : MonoBehaviour
	{
		static Prime31StandIn s_instance;

		List<Action> m_pending = new List<Action>();

		/// <summary>The data of the notification the app is brought to the front from (a test sets it); the next
		/// check for notifications takes it.</summary>
		public static Dictionary<string, object> OpenedNotification;

		public static string FacebookUser { get { return Setting("FACEBOOK_USER"); } }
		public static string GooglePlayUser { get { return Setting("GOOGLE_PLAY_USER"); } }

		/// <summary>A short id made from the text, the same every run.</summary>
		public static string LocalId(string prefix, string text)
		{
			uint hash = 2166136261;
			foreach (char c in text)
				hash = (hash ^ c) * 16777619;
			return prefix + hash.ToString("x8");
		}

		public static void Post(Action action)
		{
			if (!s_instance)
			{
				var go = new GameObject("Prime31");
				DontDestroyOnLoad(go);
				s_instance = go.AddComponent<Prime31StandIn>();
			}
			s_instance.m_pending.Add(action);
		}

		static string Setting(string name)
		{
			string value = Environment.GetEnvironmentVariable(name);
			return string.IsNullOrEmpty(value) ? null : value;
		}

		void Update()
		{
			var actions = m_pending.ToArray();
			m_pending.Clear();
			foreach (var action in actions)
				action();
		}
	}
}
