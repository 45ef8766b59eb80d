// A location's scene, built when a mission loads it ("Location_<name>"): the Location with its ground (chunks of
// 2D edge colliders on the ground layer, laid by the Location from its chunk set), coins and a versus match's
// power-ups on the chunks, the tornado behind the player, and the 3D title shown over the start. The run's prefabs
// (player with its tricks, starting mount, chunks, coins, power-ups, tornado) are made with the launcher's data;
// the starting mount is loaded through Resources.
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
	public static partial class Scenes
	{
		public const string StartingMountAsset = "StartingMount_Penguin";

		private static Player s_playerPrefab;
		private static Tornado s_tornadoPrefab;
		private static TerrainChunkSet s_chunkSet;
		private static Dictionary<string, Object> s_assets = new Dictionary<string, Object>();

		private static void BuildLocation(string sceneName)
		{
			Location location = new GameObject(sceneName).AddComponent<Location>();
			location.spawnSettings.threatPrefab = s_tornadoPrefab;
			location.terrainSettings.startChunkSet = s_chunkSet;
			location.environmentSettings.cameraSettings.terrainHeightLayerMask = 1 << GroundLayer;
			location.environmentSettings.titlePivotOffset = new Vector3(0f, 6f, 0f);

			Title title = new GameObject("Title").AddComponent<Title>();
			title.pivot = new GameObject("pivot").transform;
			title.pivot.SetParent(title.transform, false);
			title.pivot.localScale = Vector3.zero;
			Placeholders.Fill(title.gameObject);
		}

		private static Object LoadAsset(string path, System.Type type)
		{
			Object asset;
			return s_assets.TryGetValue(path, out asset) && type.IsInstanceOfType(asset) ? asset : null;
		}

		//---------------------------------------------------------------------
		private static void BuildRunPrefabs()
		{
			s_playerPrefab = NewRider<Player>("Player");
			s_playerPrefab.tricks = new Player.Trick[]
			{
				new Player.Trick { name = "TRICK_BACKFLIP", points = 100 },
				new Player.Trick { name = "TRICK_FRONTFLIP", points = 100 },
				new Player.Trick { name = "TRICK_SPIN", points = 150 },
				new Player.Trick { name = "TRICK_BARREL_ROLL", points = 150 },
			};
			s_playerPrefab.deadPrefab = NewRider<Player_Dead>("Player_Dead");

			StartingMount mount = NewData<StartingMount>(StartingMountAsset);
			mount.playerPrefab = s_playerPrefab;
			mount.npc = new GameObject("npc_penguin");
			mount.npc.transform.SetParent(s_data.transform, false);
			s_assets.Clear();
			s_assets[StartingMountAsset] = mount;

			SpawnParams coins = ScriptableObject.CreateInstance<SpawnParams>();
			coins.name = "coins";
			coins.prefab = NewData<Coin>("Coin").gameObject;
			coins.offset = new Vector2(20f, 1f);
			coins.count = 5;
			coins.spacing = 3f;

			// A power-up on each slope of a versus match, past its coins.
			SpawnParams powerups = ScriptableObject.CreateInstance<SpawnParams>();
			powerups.name = "powerups";
			powerups.prefab = NewData<PowerupPickup>("PowerupPickup").gameObject;
			powerups.offset = new Vector2(50f, 1f);

			// Flat ground through the start (0, 0), then slopes with coins.
			TerrainChunkSet slope = NewChunkSet("slope", 3, NewChunk("chunk_slope", new Vector2(100f, -30f), coins, powerups),
				NewChunk("chunk_steep", new Vector2(80f, -40f), coins, powerups), NewChunk("chunk_flat", new Vector2(60f, -6f)));
			slope.nextChunkSets.Add(slope);
			s_chunkSet = NewChunkSet("start", 1, NewChunk("chunk_start", new Vector2(320f, 0f)));
			s_chunkSet.nextChunkSets.Add(slope);

			s_tornadoPrefab = NewData<Tornado>("Tornado");
			s_tornadoPrefab.spineNodes = new Tornado.SpineNode[]
			{
				new Tornado.SpineNode { position = new Vector3(0f, 0f, 0f), size = 2f },
				new Tornado.SpineNode { position = new Vector3(0f, 12f, 0f), size = 6f },
				new Tornado.SpineNode { position = new Vector3(0f, 25f, 0f), size = 10f },
			};
		}

		private static T NewRider<T>(string name) where T : Player
		{
			T rider = NewData<T>(name);
			rider.gameObject.AddComponent<Rigidbody2D>();
			Actor actor = rider.gameObject.AddComponent<Actor>();
			actor.model = new GameObject("model").AddComponent<ModelRenderer>();
			actor.model.transform.SetParent(rider.transform, false);
			rider.gameObject.AddComponent<ThreatDestroyable>().target = actor.model.transform;
			return rider;
		}

		private static TerrainChunkSet NewChunkSet(string name, int chunkCount, params TerrainChunk[] chunks)
		{
			TerrainChunkSet chunkSet = ScriptableObject.CreateInstance<TerrainChunkSet>();
			chunkSet.name = name;
			chunkSet.chunkCount = chunkCount;
			chunkSet.chunks.AddRange(chunks);
			return chunkSet;
		}

		private static TerrainChunk NewChunk(string name, Vector2 endPoint, params SpawnParams[] spawns)
		{
			TerrainChunk chunk = NewData<TerrainChunk>(name);
			chunk.gameObject.layer = GroundLayer;
			chunk.endPoint = endPoint;
			chunk.gameObject.AddComponent<EdgeCollider2D>().points = new Vector2[] { Vector2.zero, endPoint };
			chunk.spawnSettings.spawnParams.AddRange(spawns);
			return chunk;
		}
	}
}
