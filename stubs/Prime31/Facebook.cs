// Stand-in for Prime31's Facebook plug-in: sign-in answers with the local user named by the
// setting FACEBOOK_USER, or is cancelled without one. The user has no friends here. Results are
// raised on the next frame.
#pragma warning disable 0067 // events the plug-in would raise and this stand-in never does
using System;
using System.Collections.Generic;
using P31;
using UnityEngine;

namespace Prime31
{
	public enum FacebookSessionLoginBehavior
	{
		SSO_And_FBApp,
	}

	public static class FacebookManager
	{
		public static event Action sessionOpenedEvent;
		public static event Action<P31Error> loginFailedEvent;
		public static event Action<P31Error> graphRequestFailedEvent;

		static FacebookManager()
		{
			EngineLoop.Resetting += () => { sessionOpenedEvent = null; loginFailedEvent = null; graphRequestFailedEvent = null; };
		}

		internal static void RaiseSessionOpened() { if (sessionOpenedEvent != null) sessionOpenedEvent(); }
		internal static void RaiseLoginFailed(P31Error error) { if (loginFailedEvent != null) loginFailedEvent(error); }
	}

	public static class FacebookAndroid
	{
		/// <summary>
		/// The behaviour is ignored here and changes nothing about how the sign-in below answers.
		/// </summary>
		public static void setSessionLoginBehavior(FacebookSessionLoginBehavior loginBehavior) {}
	}

	public static class FacebookCombo
	{
		static string s_user;

		static FacebookCombo()
		{
			EngineLoop.Resetting += logout;
		}

		/// <summary>
		/// Does nothing here, and no other call in this stub depends on it having run.
		/// </summary>
		public static void init() {}

		public static bool isSessionValid()
		{
			return s_user != null;
		}

		public static string getAccessToken()
		{
			return s_user != null ? Prime31StandIn.LocalId("fbtoken-", s_user) : string.Empty;
		}

		public static void loginWithReadPermissions(string[] permissions)
		{
			string user = Prime31StandIn.FacebookUser;
			Debug.Log("[Facebook] login " + (user ?? "cancelled: no FACEBOOK_USER"));
			Prime31StandIn.Post(() =>
			{
				s_user = user;
				if (user != null)
					FacebookManager.RaiseSessionOpened();
				else
					FacebookManager.RaiseLoginFailed(new P31Error("cancelled"));
			});
		}

		public static void logout()
		{
			s_user = null;
		}

		internal static string User { get { return s_user; } }
	}

	public class FacebookMeResult
	{
		public class Place
		{
			public string name;
		}

		public string id;
		public string name;
		public string username;
		public string gender = string.Empty;
		public float timezone;
		public string locale = "en_US";
		public bool verified;
		public Place location;
		public Place hometown;
	}

	public class FacebookFriendsResult
	{
		public class Friend
		{
			public string id;
		}

		public List<Friend> data = new List<Friend>();
	}

	public class Facebook
	{
		public static readonly Facebook instance = new Facebook();

		public void getMe(Action<string, FacebookMeResult> completionHandler)
		{
			string user = FacebookCombo.User;
			Prime31StandIn.Post(() =>
			{
				if (user == null)
				{
					completionHandler("not logged in", null);
					return;
				}
				completionHandler(null, new FacebookMeResult
				{
					id = Prime31StandIn.LocalId("fb", user),
					name = user,
					username = user,
					verified = true,
				});
			});
		}

		public void getFriends(Action<string, FacebookFriendsResult> completionHandler)
		{
			bool loggedIn = FacebookCombo.User != null;
			Prime31StandIn.Post(() => completionHandler(loggedIn ? null : "not logged in", loggedIn ? new FacebookFriendsResult() : null));
		}
	}
}
