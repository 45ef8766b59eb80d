// The game server stand-in's data file: news and events as the game receives them, and the config
// sent at login.
//   { "news": [ {...} ], "events": [ {...} ], "config": { "ads": {...}, "items": {...}, "flags": [] } }
using System.Text.Json.Nodes;

namespace GameServer
{
	public class ServerData
	{
		public JsonArray News { get; private set; } = new JsonArray();
		public JsonArray Events { get; private set; } = new JsonArray();
		public JsonObject Config { get; private set; } = new JsonObject();

		public static ServerData Load(string json)
		{
			var root = JsonNode.Parse(json).AsObject();
			var data = new ServerData();
			if (root["news"] is JsonArray news) data.News = news;
			if (root["events"] is JsonArray events) data.Events = events;
			if (root["config"] is JsonObject config) data.Config = config;
			return data;
		}
	}
}
