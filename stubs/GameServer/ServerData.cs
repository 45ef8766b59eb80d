// The game server stand-in's data file: news and events as the game receives them, the config sent
// at login, and the sorting of leaderboards whose lower scores are better.
//   { "news": [ {...} ], "events": [ {...} ], "config": { "ads": {...}, "items": {...}, "flags": [] },
//     "ascending_leaderboards": [ "lb_id" ] }
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
	public class ServerData
	{
		public JsonArray News { get; private set; } = new JsonArray();
		public JsonArray Events { get; private set; } = new JsonArray();
		public JsonObject Config { get; private set; } = new JsonObject();
		public HashSet<string> AscendingLeaderboards { get; } = new HashSet<string>();

		public static ServerData Load(string json)
		{
			var root = JsonNode.Parse(json).AsObject();
			var data = new ServerData();
			if (root["news"] is JsonArray news) data.News = news;
			if (root["events"] is JsonArray events) data.Events = events;
			if (root["config"] is JsonObject config) data.Config = config;
			if (root["ascending_leaderboards"] is JsonArray ascending)
			{
				foreach (var id in ascending) data.AscendingLeaderboards.Add((string)id);
			}
			return data;
		}
	}
}
