// The game server stand-in's requests, answered from memory: one player per device, sessions,
// scores, save games, support tickets, accounts and friends. Every answer is a
// JSON object with "result" (a name of the game's OnlineClient.Result).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

namespace GameServer
{
	public class Server : IDisposable
	{
		public class Account
		{
			public string Type;
			public string Id;
			public string Name;
		}

		public class Player
		{
			public string Id;
			public string Name = "";
			public string Avatar = "";
			public List<Account> Accounts = new List<Account>();
			public HashSet<string> FriendIds = new HashSet<string>();
			public string Save = "";
			public int Rank;
			public int Stars;
			public int Coins;
			public JsonObject Device = new JsonObject();
		}

		public class Score
		{
			public string PlayerId;
			public int Value;
			public int Difficulty;
		}

		public class Ticket
		{
			public string Id;
			public string PlayerId;
			public string Category;
			public List<string> Messages = new List<string>();
		}

		private readonly HttpListener m_listener = new HttpListener();
		private readonly ServerData m_data;
		private readonly TextWriter m_log;

		private readonly Dictionary<string, string> m_devicePlayers = new Dictionary<string, string>();
		private readonly Dictionary<string, (string deviceId, string playerId)> m_sessions = new Dictionary<string, (string, string)>();
		private int m_nextPlayer = 1;
		private int m_nextSession = 1;
		private int m_nextTicket = 1;

		public Dictionary<string, Player> Players { get; } = new Dictionary<string, Player>();
		public Dictionary<string, List<Score>> Scores { get; } = new Dictionary<string, List<Score>>();
		public List<Ticket> Tickets { get; } = new List<Ticket>();

		public string Url { get; }

		public Server(int port, ServerData data, TextWriter log)
		{
			m_data = data;
			m_log = log;
			Url = $"http://127.0.0.1:{port}/";
			m_listener.Prefixes.Add(Url);
		}

		public void Start()
		{
			m_listener.Start();
		}

		public void Stop()
		{
			if (m_listener.IsListening) m_listener.Stop();
		}

		public void Dispose()
		{
			Stop();
			m_listener.Close();
		}

		/// <summary>
		/// Answers requests one at a time until Stop.
		/// </summary>
		public void Run()
		{
			while (m_listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = m_listener.GetContext();
				}
				catch (HttpListenerException)
				{
					break;
				}
				catch (ObjectDisposedException)
				{
					break;
				}
				Answer(context);
			}
		}

		private void Answer(HttpListenerContext context)
		{
			var request = context.Request;
			string body;
			using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
			{
				body = reader.ReadToEnd();
			}

			JsonObject answer;
			int status = 200;
			try
			{
				var json = string.IsNullOrEmpty(body) ? new JsonObject() : JsonNode.Parse(body).AsObject();
				answer = Handle(request.HttpMethod, request.Url.AbsolutePath, request.QueryString, request.Headers["X-Session"], json);
				if (answer == null)
				{
					status = 404;
					answer = Result("UnexpectedResponse");
				}
			}
			catch (Exception e)
			{
				status = 500;
				answer = Result("ServerError");
				m_log.WriteLine($"error: {e.Message}");
			}
			m_log.WriteLine($"{request.HttpMethod} {request.Url.PathAndQuery} -> {status} {answer["result"]}");
			m_log.Flush();

			var bytes = Encoding.UTF8.GetBytes(answer.ToJsonString());
			context.Response.StatusCode = status;
			context.Response.ContentType = "application/json";
			context.Response.ContentLength64 = bytes.Length;
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}

		/// <summary>
		/// The answer to one request, or null for an unknown one.
		/// </summary>
		public JsonObject Handle(string method, string path, System.Collections.Specialized.NameValueCollection query, string session, JsonObject body)
		{
			switch (method + " " + path)
			{
				case "GET /status": return Result("OK");
				case "POST /login": return Login(body);
				case "GET /news/combined": return Result("OK", "news", m_data.News.DeepClone());
				case "GET /events": return Result("OK", "events", m_data.Events.DeepClone());
			}

			Player player = null;
			string deviceId = null;
			if (session != null && m_sessions.TryGetValue(session, out var entry))
			{
				deviceId = entry.deviceId;
				player = Players[entry.playerId];
			}
			bool known = true;
			JsonObject answer = null;
			if (player != null)
			{
				switch (method + " " + path)
				{
					case "POST /device": player.Device = body; answer = Result("OK"); break;
					case "POST /scores/submit": answer = SubmitScore(player, body); break;
					case "GET /scores/list/global": answer = ListScores(player, query["lb_id"], false); break;
					case "GET /scores/list/friends": answer = ListScores(player, query["lb_id"], true); break;
					case "POST /missions/rating": answer = Result("OK"); break;
					case "POST /support/ticket": answer = SubmitTicket(player, body); break;
					case "POST /friends/by_id": answer = FriendsById(player, body); break;
					case "POST /friends/accounts": answer = FriendsByAccount(player, body); break;
					case "POST /account/link": answer = LinkAccount(session, deviceId, player, body); break;
					case "GET /savegame": answer = Result("OK", "save", player.Save); break;
					case "POST /savegame": answer = UploadSave(player, body); break;
					default: known = false; break;
				}
			}
			else
			{
				known = IsPlayerRequest(method + " " + path);
				if (known) answer = Result("NotLoggedIn");
			}
			return known ? answer : null;
		}

		private static bool IsPlayerRequest(string request)
		{
			switch (request)
			{
				case "POST /device":
				case "POST /scores/submit":
				case "GET /scores/list/global":
				case "GET /scores/list/friends":
				case "POST /missions/rating":
				case "POST /support/ticket":
				case "POST /friends/by_id":
				case "POST /friends/accounts":
				case "POST /account/link":
				case "GET /savegame":
				case "POST /savegame":
					return true;
				default:
					return false;
			}
		}

		//-------------------------------------------------------------------------
		// Requests
		//-------------------------------------------------------------------------
		private JsonObject Login(JsonObject body)
		{
			string deviceId = Str(body, "device_id");
			if (deviceId.Length == 0)
			{
				return Result("ValidationFailed");
			}
			if (!m_devicePlayers.TryGetValue(deviceId, out var playerId))
			{
				playerId = "P" + m_nextPlayer++;
				Players[playerId] = new Player { Id = playerId };
				m_devicePlayers[deviceId] = playerId;
				m_log.WriteLine($"new player {playerId} for device {deviceId}");
			}
			var player = Players[playerId];
			SetNameAndAvatar(player, Str(body, "name"), Str(body, "avatar"));

			string session = "S" + m_nextSession++ + "-" + Guid.NewGuid().ToString("N");
			m_sessions[session] = (deviceId, playerId);

			var answer = Result("OK", "session", session);
			answer["player"] = PlayerJson(player);
			answer["config"] = m_data.Config.DeepClone();
			return answer;
		}

		private JsonObject SubmitScore(Player player, JsonObject body)
		{
			string lbId = Str(body, "lb_id");
			if (lbId.Length == 0)
			{
				return Result("ValidationFailed");
			}
			SetNameAndAvatar(player, Str(body, "player_name"), Str(body, "player_avatar"));
			if (!Scores.TryGetValue(lbId, out var scores))
			{
				Scores[lbId] = scores = new List<Score>();
			}
			// The game sends every finished run: a player's best stays on the leaderboard.
			var kept = scores.Find(s => s.PlayerId == player.Id);
			if (kept == null || kept.Value < Int(body, "score"))
			{
				scores.Remove(kept);
				scores.Add(new Score { PlayerId = player.Id, Value = Int(body, "score"), Difficulty = Int(body, "difficulty") });
			}
			return Result("OK");
		}

		private JsonObject ListScores(Player player, string lbId, bool friends)
		{
			var friendIds = FriendSet(player);
			var scores = (lbId != null && Scores.TryGetValue(lbId, out var list)) ? list : new List<Score>();
			var entries = new JsonArray();
			foreach (var score in scores.OrderByDescending(s => s.Value))
			{
				if (friends && !friendIds.Contains(score.PlayerId))
				{
					continue;
				}
				var scorer = Players[score.PlayerId];
				entries.Add(new JsonObject
				{
					["player_id"] = scorer.Id,
					["player_name"] = scorer.Name,
					["player_avatar"] = scorer.Avatar,
					["score"] = score.Value,
					["difficulty"] = score.Difficulty,
				});
			}
			var answer = Result("OK", "sorting", "DESC");
			answer["entries"] = entries;
			return answer;
		}

		private JsonObject SubmitTicket(Player player, JsonObject body)
		{
			string ticketId = Str(body, "ticket_id");
			var ticket = Tickets.Find(t => t.Id == ticketId);
			if (ticket == null)
			{
				ticket = new Ticket { Id = ticketId.Length > 0 ? ticketId : "T" + m_nextTicket++, PlayerId = player.Id, Category = Str(body, "category") };
				Tickets.Add(ticket);
			}
			ticket.Messages.Add(Str(body, "body"));
			m_log.WriteLine($"ticket {ticket.Id} ({ticket.Category}) from {player.Id}: {Str(body, "body")}");
			return Result("OK", "ticket_id", ticket.Id);
		}

		private JsonObject FriendsById(Player player, JsonObject body)
		{
			var players = new JsonArray();
			if (body["player_ids"] is JsonArray ids)
			{
				foreach (var idNode in ids)
				{
					string id = (string)idNode;
					if (id != null && Players.TryGetValue(id, out var friend) && friend != player)
					{
						player.FriendIds.Add(id);
						players.Add(PlayerJson(friend));
					}
				}
			}
			return Result("OK", "players", players);
		}

		private JsonObject FriendsByAccount(Player player, JsonObject body)
		{
			var players = new JsonArray();
			var found = new HashSet<string>();
			if (body["accounts"] is JsonArray accounts)
			{
				foreach (var accountNode in accounts)
				{
					string type = Str(accountNode.AsObject(), "type");
					if (!(accountNode["friend_ids"] is JsonArray friendIds))
					{
						continue;
					}
					foreach (var friendIdNode in friendIds)
					{
						var friend = FindAccountOwner(type, (string)friendIdNode);
						if (friend != null && friend != player && found.Add(friend.Id))
						{
							player.FriendIds.Add(friend.Id);
							players.Add(PlayerJson(friend));
						}
					}
				}
			}
			return Result("OK", "players", players);
		}

		private JsonObject UploadSave(Player player, JsonObject body)
		{
			player.Save = Str(body, "save");
			player.Rank = Int(body, "rank");
			player.Stars = Int(body, "stars");
			player.Coins = Int(body, "coins");
			return Result("OK");
		}

		private JsonObject LinkAccount(string session, string deviceId, Player player, JsonObject body)
		{
			string type = Str(body, "type");
			string accountId = Str(body, "account_id");
			if (type.Length == 0 || accountId.Length == 0 || Str(body, "token").Length == 0)
			{
				return Result("ValidationFailed");
			}
			var account = new Account { Type = type, Id = accountId, Name = Str(body, "account_name") };
			var owner = FindAccountOwner(type, accountId);
			if (owner != null && owner != player)
			{
				switch (Str(body, "resolve"))
				{
					case "current":
						owner.Accounts.RemoveAll(a => a.Type == type && a.Id == accountId);
						break;
					case "conflict":
						// This device becomes the account's player
						m_devicePlayers[deviceId] = owner.Id;
						m_sessions[session] = (deviceId, owner.Id);
						m_log.WriteLine($"device {deviceId} moves to player {owner.Id}");
						return Result("OK", "player", PlayerJson(owner));
					default:
						var conflict = Result("ResolveLinkConflict", "player", PlayerJson(player));
						conflict["conflict_player"] = PlayerJson(owner);
						return conflict;
				}
			}
			// One account of each type per player
			player.Accounts.RemoveAll(a => a.Type == type);
			player.Accounts.Add(account);
			m_log.WriteLine($"account {type}:{accountId} linked to player {player.Id}");
			return Result("OK", "player", PlayerJson(player));
		}

		//-------------------------------------------------------------------------
		// Players and answers
		//-------------------------------------------------------------------------
		private HashSet<string> FriendSet(Player player)
		{
			return new HashSet<string>(player.FriendIds) { player.Id };
		}

		private Player FindAccountOwner(string type, string accountId)
		{
			return Players.Values.FirstOrDefault(p => p.Accounts.Any(a => a.Type == type && a.Id == accountId));
		}

		private static void SetNameAndAvatar(Player player, string name, string avatar)
		{
			if (name.Length > 0) player.Name = name;
			if (avatar.Length > 0) player.Avatar = avatar;
		}

		private static JsonObject PlayerJson(Player player)
		{
			var accounts = new JsonArray();
			foreach (var account in player.Accounts)
			{
				accounts.Add(new JsonObject { ["type"] = account.Type, ["name"] = account.Name });
			}
			return new JsonObject
			{
				["id"] = player.Id,
				["name"] = player.Name,
				["avatar"] = player.Avatar,
				["rank"] = player.Rank,
				["stars"] = player.Stars,
				["coins"] = player.Coins,
				["accounts"] = accounts,
			};
		}

		private static JsonObject Result(string result)
		{
			return new JsonObject { ["result"] = result };
		}

		private static JsonObject Result(string result, string key, JsonNode value)
		{
			return new JsonObject { ["result"] = result, [key] = value };
		}

		private static string Str(JsonObject body, string key)
		{
			var node = body[key];
			return node is JsonValue value && value.TryGetValue(out string s) ? s : "";
		}

		private static int Int(JsonObject body, string key)
		{
			var node = body[key];
			if (node is JsonValue value)
			{
				if (value.TryGetValue(out int i)) return i;
				if (value.TryGetValue(out double d)) return (int)d;
			}
			return 0;
		}
	}
}
