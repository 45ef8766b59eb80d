// The launcher scene as the editor holds it: the managers, the camera, the GUI (SceneGui.cs) and
// the game's data (SceneData.cs). Location scenes and loaded assets are in SceneLocation.cs.
using UnityEngine;

namespace Host
{
	public static partial class Scenes
	{
		public const string Launcher = "Launcher";
		public const int GroundLayer = 8;

		/// <summary>
		/// The game server's address for OnlineClient; empty plays offline.
		/// </summary>
		public static string ServerUrl = "";

		/// <summary>
		/// Lets the engine ask for the scenes and assets built here.
		/// </summary>
		public static void Register()
		{
			EngineLoop.SceneBuilder = Build;
			EngineLoop.AssetLoader = LoadAsset;
			EngineLoop.Resetting -= ClearOnlineStatics;
			EngineLoop.Resetting += ClearOnlineStatics;
			EngineLoop.Resetting -= ClearGiftStatics;
			EngineLoop.Resetting += ClearGiftStatics;
		}

		private static void Build(string sceneName)
		{
			if (sceneName == Launcher)
			{
				BuildLauncher();
			}
			else
			{
				BuildLocation(sceneName);
			}
		}

		private static void BuildLauncher()
		{
			GameObject managers = new GameObject("Managers");
			// First, so that the others can send events from their Awake (the save game's load failures).
			Add<AnalyticsManager_Unity>("AnalyticsManager", managers);
			Add<GameManager>("GameManager", managers);
			Add<SaveGameManager>("SaveGameManager", managers);
			Add<BundleManager>("BundleManager", managers);
			Add<TimeScaleManager>("TimeScaleManager", managers);
			Add<PhysicsManager>("PhysicsManager", managers).groundLayerMask = 1 << GroundLayer;
			Add<ScreenTransitionManager>("ScreenTransitionManager", managers);
			Add<ScreenshotManager>("ScreenshotManager", managers);
			Add<SoundManager>("SoundManager", managers);
			Add<CommentManager>("CommentManager", managers);
			Add<NotificationManager_Android>("NotificationManager", managers);
			AdManager_Test ads = Add<AdManager_Test>("AdManager", managers);
			// The offer wall's reward (the shop's Earn coins).
			ads.testRewards = new AdManager_Test.TestReward[] { new AdManager_Test.TestReward { id = GiftManager.CoinsRewardName, amount = 100 } };
			Add<StoreManager_None>("StoreManager", managers);
			Add<SocialManager_None>("SocialManager", managers);
			Add<LeaderboardManager>("LeaderboardManager", managers);
			Add<ItemManager>("ItemManager", managers);
			Add<MissionManager>("MissionManager", managers);
			Add<RankManager>("RankManager", managers);
			Add<ChallengeManager>("ChallengeManager", managers);
			Add<TutorialManager>("TutorialManager", managers);
			Add<GiftManager>("GiftManager", managers);
			Add<CollectableManager>("CollectableManager", managers);
			Add<StuntManager>("StuntManager", managers);
			Add<TrickShotManager>("TrickShotManager", managers);
			Add<PowerupManager>("PowerupManager", managers);

			GameObject online = Add<OnlineManager>("OnlineManager", managers).gameObject;
			online.AddComponent<OnlineClient>().serverUrl = ServerUrl;

			GameObject net = Add<NetManager>("NetManager", managers).gameObject;
			net.AddComponent<NetServer>();
			net.AddComponent<NetClient>();
			net.AddComponent<NetDiscovery>();

			GameObject camera = new GameObject("MainCamera", typeof(Camera), typeof(AudioListener));
			camera.tag = "MainCamera";
			camera.AddComponent<MainCamera>();
			GameObject sky = new GameObject("SkyDome");
			sky.AddComponent<SkyDome>();

			BuildData(managers);
			BuildAccounts(online);
			GameObject gui = BuildGui();
			Placeholders.Fill(managers, camera, gui, sky);
			FinishGui(gui);
			FinishGifts(managers, gui);
		}

		//---------------------------------------------------------------------
		private static T Add<T>(string name, GameObject parent) where T : Component
		{
			GameObject go = new GameObject(name);
			if (parent)
			{
				go.transform.SetParent(parent.transform, false);
			}
			return go.AddComponent<T>();
		}
	}
}
