using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// HTTP client for the game server. Requests and answers are JSON objects; every answer carries
/// "result", the name of a Result value. GET answers can be cached by path until cleared.
/// With no serverUrl the game is offline and every request fails with CouldNotConnect.
/// </summary>
public class OnlineClient : MonoBehaviour
{
	public enum Result
	{
		OK,
		InProgress,
		Aborted,
		ServerBlocked,
		AlreadyExists,
		ValidationFailed,
		PlayerNotFound,
		AccountNotFound,
		EventNotFound,
		LeaderboardNotFound,
		LeaderboardClosed,
		DataUnavailable,
		DataConflict,
		NoEffect,
		ResolveLinkConflict,
		AccountLogInAgain,
		AccountBlocked,
		AccountUpdateSSO,
		AccountNoPermission,
		AccountAuthoriseApp,
		DNSError,
		CouldNotConnect,
		RequestCanceled,
		NotLoggedIn,
		SendError,
		ReceiveError,
		WebClientPending,
		OtherWebException,
		Maintenance,
		ServerError,
		UnexpectedResponse,
		GameCodeException,
		GameUpdateRequiredForLogin,
		GameUpdateRequiredForScores,
	}

	public static OnlineClient Instance = null;

	// Base URL of the game server, e.g. http://127.0.0.1:8080 - empty plays offline
	public string serverUrl = string.Empty;

	private const string SessionHeader = "X-Session";

	private Dictionary<string, Hashtable> m_cache = new Dictionary<string, Hashtable>();

	/// <summary>
	/// Sent with every request once login has set it.
	/// </summary>
	public string SessionToken { get; set; }

	//-------------------------------------------------------------------------
	// Public methods
	//-------------------------------------------------------------------------
	/// <summary>
	/// A null body sends a GET, otherwise the body is POSTed as JSON. The callback gets the
	/// answer's Hashtable, or null when there was none.
	/// </summary>
	public void SendRequest(string path, Hashtable body, bool useCache, System.Action<Result, Hashtable> callback)
	{
		StartCoroutine(ProcessRequest(path, body, useCache, callback));
	}

	/// <summary>
	/// Drops the cached answer for url, or with matchPrefix every cached answer whose path starts
	/// with it.
	/// </summary>
	public void ClearCacheUrl(string url, bool matchPrefix = false)
	{
		if (matchPrefix)
		{
			List<string> keys = new List<string>(m_cache.Keys);
			foreach (string key in keys)
			{
				if (key.StartsWith(url))
				{
					m_cache.Remove(key);
				}
			}
		}
		else
		{
			m_cache.Remove(url);
		}
	}

	/// <summary>
	/// The localisation term for a result, for error panels.
	/// </summary>
	public static string GetDisplayErrorMessage(Result result)
	{
		switch (result)
		{
			case Result.OK:
			case Result.InProgress:
				return string.Empty;
			case Result.DNSError:
			case Result.CouldNotConnect:
			case Result.SendError:
			case Result.ReceiveError:
			case Result.WebClientPending:
			case Result.OtherWebException:
			case Result.RequestCanceled:
				return "ONLINE_ERROR_NO_CONNECTION";
			case Result.ServerBlocked:
			case Result.Maintenance:
				return "ONLINE_ERROR_MAINTENANCE";
			case Result.GameUpdateRequiredForLogin:
			case Result.GameUpdateRequiredForScores:
				return "ONLINE_ERROR_UPDATE_REQUIRED";
			case Result.NotLoggedIn:
				return "ONLINE_ERROR_NOT_LOGGED_IN";
			default:
				return "ONLINE_ERROR_GENERIC";
		}
	}

	//-------------------------------------------------------------------------
	// Private methods
	//-------------------------------------------------------------------------
	private IEnumerator ProcessRequest(string path, Hashtable body, bool useCache, System.Action<Result, Hashtable> callback)
	{
		Hashtable data = null;
		bool isGet = (body == null);

		if (isGet && useCache && m_cache.TryGetValue(path, out data))
		{
			callback(Result.OK, data);
			yield break;
		}

		if (string.IsNullOrEmpty(serverUrl))
		{
			callback(Result.CouldNotConnect, null);
			yield break;
		}

		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers["Content-Type"] = "application/json";
		if (!string.IsNullOrEmpty(SessionToken))
		{
			headers[SessionHeader] = SessionToken;
		}
		byte[] postData = isGet ? null : Encoding.UTF8.GetBytes(body.toJson());

		WWW www = new WWW(serverUrl.TrimEnd('/') + path, postData, headers);
		yield return www;

		Result result;
		if (!string.IsNullOrEmpty(www.error))
		{
			result = ResultFromError(www.error);
		}
		else
		{
			data = www.text.hashtableFromJson();
			result = (data != null) ? ParseResult(HashtableUtils.GetString(data, "result", string.Empty)) : Result.UnexpectedResponse;
		}
		www.Dispose();

		if (result == Result.OK && isGet && useCache)
		{
			m_cache[path] = data;
		}
		callback(result, data);
	}

	private static Result ParseResult(string name)
	{
		try
		{
			return (Result)System.Enum.Parse(typeof(Result), name, true);
		}
		catch (System.ArgumentException)
		{
			return Result.UnexpectedResponse;
		}
	}

	/// <summary>
	/// HTTP errors start with their status code ("503 Service Unavailable"); anything else failed
	/// before reaching the server.
	/// </summary>
	private static Result ResultFromError(string error)
	{
		int status;
		if (error.Length >= 3 && int.TryParse(error.Substring(0, 3), out status))
		{
			if (status == 503)
			{
				return Result.Maintenance;
			}
			return (status >= 500) ? Result.ServerError : Result.UnexpectedResponse;
		}
		if (error.ToLowerInvariant().Contains("resolve"))
		{
			return Result.DNSError;
		}
		return Result.CouldNotConnect;
	}

	//-------------------------------------------------------------------------
	// Unity messages
	//-------------------------------------------------------------------------
	private void Awake()
	{
		OnlineClient.Instance = this;
	}
}
