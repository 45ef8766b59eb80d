// The hub's scene wiring: the hub's link to each hub screen, the backgrounds behind the hub screens, the
// title's way into the hub (GUIWorldHubAnchor), the title's notifications with their sub-screens, and the
// world map: its 3D map with a camera node and a location node per location, its tabs and buttons.
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
	public static partial class Scenes
	{
		/// <summary>
		/// One entry per background name a hub link or title notification may ask for. Each name
		/// yields a transition of that name and a "&lt;name&gt;Overlay" one.
		/// </summary>
		private static readonly string[] s_hubBackgrounds = { "map", "shop", "profile", "photos", "versus", "news", "gift", "settings" };

		private static void BuildHub(GUIScreenManager manager)
		{
			GUIScreen_Hub hub = Screen<GUIScreen_Hub>(manager);
			// Each link pairs a button made under the hub's object with its screen and a
			// background named in s_hubBackgrounds.
			hub.links = new GUIScreen_Hub.Link[]
			{
				HubLink(hub, "mapButton", Screen<GUIScreen_HubMainMissions>(manager), "map"),
				HubLink(hub, "shopButton", Screen<GUIScreen_HubShop>(manager), "shop"),
				HubLink(hub, "profileButton", Screen<GUIScreen_HubProfile>(manager), "profile"),
				HubLink(hub, "photosButton", Screen<GUIScreen_HubPhotos>(manager), "photos"),
				HubLink(hub, "versusButton", Screen<GUIScreen_HubVersus>(manager), "versus"),
				HubLink(hub, "newsButton", Screen<GUIScreen_HubNews>(manager), "news"),
				HubLink(hub, "supportButton", Screen<GUIScreen_HubSupport>(manager), "news"),
				HubLink(hub, "giftButton", Screen<GUIScreen_HubGift>(manager), "gift"),
			};
			// The gift plays its video in the zone the title's gift notification uses.
			hub.links[hub.links.Length - 1].zoneId = "cabin";

			GUIPiece_HubScreenBackground background = Piece<GUIPiece_HubScreenBackground>(manager);
			// For example, "shop" gives transitions "shop" and "shopOverlay", both hidden and
			// inactive under the background piece.
			background.backgrounds = new GUIPiece_HubScreenBackground.Background[s_hubBackgrounds.Length];
			for (int i = 0; i < s_hubBackgrounds.Length; i++)
			{
				string name = s_hubBackgrounds[i];
				background.backgrounds[i] = new GUIPiece_HubScreenBackground.Background
				{
					name = name,
					transition = HiddenTransition(name, background.gameObject),
					screenOverlay = HiddenTransition(name + "Overlay", background.gameObject),
				};
			}

			GUIScreen_Title title = Screen<GUIScreen_Title>(manager);
			// Of the notifications, the first three get no sub-screen and an empty background
			// name. Only news and online open a hub screen over a named background.
			Add<GUIWorldHubAnchor>("GUIWorldHubAnchor", title.gameObject);
			title.notifications.Add(Notification<GUITitleNotification_Mission>(title, null, ""));
			title.notifications.Add(Notification<GUITitleNotification_Collection>(title, null, ""));
			title.notifications.Add(Notification<GUITitleNotification_Gift>(title, null, ""));
			title.notifications.Add(Notification<GUITitleNotification_News>(title, Screen<GUIScreen_HubNews>(manager), "news"));
			title.notifications.Add(Notification<GUITitleNotification_Online>(title, Screen<GUIScreen_HubSettings>(manager), "settings"));

			BuildMap(Screen<GUIScreen_HubMainMissions>(manager));
		}

		// The locations' map data: a map node each, and a second starting mount won with stars.
		private static void BuildMapData(List<Mission> mainMissions)
		{
			// For example, mission_mountain gets mapCameraNode "mission_mountain", the name
			// BuildMap turns into its map nodes. Each of these missions ends with two mounts: the
			// penguin from NewMission and this sled, which needs 2 stars.
			foreach (Mission mission in mainMissions)
			{
				mission.mapCameraNode = mission.name;
				MissionStartingMount mount = new GameObject("mount_sled").AddComponent<MissionStartingMount>();
				mount.transform.SetParent(mission.transform, false);
				mount.mission = mission;
				mount.requiredStars = 2;
				mount.startingMountName = StartingMountAsset;
				mission.startingMounts.Add(mount);
			}
			// Keeps the list itself, so missions that BuildRunModes adds afterwards also reach
			// BuildMap.
			s_mainMissions = mainMissions;
		}

		/// <summary>
		/// Null until BuildMapData runs. BuildMap reads its Count, so calling BuildMap first
		/// throws.
		/// </summary>
		private static List<Mission> s_mainMissions;

		private static void BuildMap(GUIScreen_HubMainMissions map)
		{
			GameObject screen = map.gameObject;
			// The map screen's model uses the GUIMap prefab's ModelMesh as its mesh prefab.
			map.mapModel = Add<ModelRenderer>("mapModel", screen);
			map.mapModel.model = ScriptableObject.CreateInstance<Model>();
			GUIMap guiMap = EngineLoop.CreatePrefab("map").AddComponent<GUIMap>();
			map.mapModel.model.meshPrefab = guiMap.gameObject.AddComponent<ModelMesh>();
			guiMap.mapMaterial = new Material((Shader)null);
			// "camera" carries a child "camera_offset" with a Camera. "camera_none" and
			// "camera_intro" are fixed views above the map's origin.
			Transform camera = Node("camera", guiMap.gameObject);
			Add<Camera>("camera_offset", camera.gameObject);
			Node("camera_none", guiMap.gameObject).position = new Vector3(0f, 100f, -100f);
			Node("camera_intro", guiMap.gameObject).position = new Vector3(0f, 60f, -60f);
			guiMap.locations = new GUIMap.LocationConfig[s_mainMissions.Count];
			// One location per main mission, placed along x by its index, with two camera nodes
			// over it. For example, index 1 (mission_forest) gives location_mission_forest at
			// (100,0,0), camera_mission_forest at (100,30,-30) and camera_mission_forest_zoom at
			// (100,10,-10). cameraNodeName must match that camera node's name.
			for (int i = 0; i < s_mainMissions.Count; i++)
			{
				string node = s_mainMissions[i].mapCameraNode;
				guiMap.locations[i] = new GUIMap.LocationConfig { name = node, cameraNodeName = "camera_" + node };
				Node("location_" + node, guiMap.gameObject).position = new Vector3(100f * i, 0f, 0f);
				Node("camera_" + node, guiMap.gameObject).position = new Vector3(100f * i, 30f, -30f);
				Node("camera_" + node + "_zoom", guiMap.gameObject).position = new Vector3(100f * i, 10f, -10f);
			}

			map.touchInteraction = Add<GUITouchInteraction>("touchInteraction", screen);
			// This list is no longer empty, so FinishGui leaves these settings alone.
			map.touchInteraction.dragSettings.Add(new GUITouchInteraction.DragSettings
			{
				name = "default",
				dragX = new MomentumScalar { returnToDefault = true },
				dragY = new MomentumScalar { returnToDefault = true },
				dragSensitivityX = 45f,
				dragSensitivityY = 45f,
			});

			GUITransition intro = HiddenTransition("introTransition", screen);
			map.introTransitions = new GUITransition[] { intro };
			// The continue button is a child of the intro transition, so it exists only inside
			// that panel.
			map.continueButton = Add<GUIButton>("continueButton", intro.gameObject);

			// The tabs, hidden while the map moves between locations.
			GUITransition tabs = HiddenTransition("tabs", screen);
			map.tabTransitions = new GUITransition[] { tabs };
			GameObject info = MapTab(map.infoTab, "infoTab", tabs.gameObject);
			// Each info container holds just its one button, so every button goes with its
			// container.
			map.infoTab.buyContainer = Node("buyContainer", info).gameObject;
			map.infoTab.buyButton = Add<GUIButton>("buyButton", map.infoTab.buyContainer);
			map.infoTab.buyDiscountedContainer = Node("buyDiscountedContainer", info).gameObject;
			map.infoTab.buyDiscountedButton = Add<GUIButton>("buyDiscountedButton", map.infoTab.buyDiscountedContainer);
			map.infoTab.selectContainer = Node("selectContainer", info).gameObject;
			map.infoTab.selectButton = Add<GUIButton>("selectButton", map.infoTab.selectContainer);
			map.infoTab.collectionContainer = Node("collectionContainer", info).gameObject;
			map.infoTab.collectionButton = Add<GUIButton>("collectionButton", map.infoTab.collectionContainer);

			GameObject settings = MapTab(map.settingsTab, "settingsTab", tabs.gameObject);
			map.settingsTab.startingMountLeftButton = Add<GUIButton>("startingMountLeftButton", settings);
			map.settingsTab.startingMountRightButton = Add<GUIButton>("startingMountRightButton", settings);
			map.settingsTab.musicTrackObject = Node("musicTrackObject", settings).gameObject;
			map.settingsTab.musicTrackLeftButton = Add<GUIButton>("musicTrackLeftButton", map.settingsTab.musicTrackObject);
			map.settingsTab.musicTrackRightButton = Add<GUIButton>("musicTrackRightButton", map.settingsTab.musicTrackObject);

			MapTab(map.leaderboardsTab, "leaderboardsTab", tabs.gameObject);
		}

		private static Transform Node(string name, GameObject parent)
		{
			GameObject go = new GameObject(name);
			go.transform.SetParent(parent.transform, false);
			return go.transform;
		}

		// A tab: its toggle button, and its transition holding what the tab shows.
		private static GameObject MapTab(GUIScreen_HubMainMissions.Tab tab, string name, GameObject tabs)
		{
			// The button sits beside its transition under tabs, not inside it, so it stays present
			// while the tab's content is hidden.
			tab.button = Add<GUIButton>(name + "Button", tabs);
			tab.button.toggleMode = GUIButton.ToggleMode.Toggle;
			tab.transition = HiddenTransition(name, tabs);
			return tab.transition.gameObject;
		}

		// A transition its script shows, hidden (inactive) until then.
		private static GUITransition HiddenTransition(string name, GameObject parent)
		{
			GUITransition transition = Add<GUITransition>(name, parent);
			// Unlike Dialog, this also deactivates the object.
			transition.autoShow = false;
			transition.gameObject.SetActive(false);
			return transition;
		}

		private static GUIScreen_Hub.Link HubLink(GUIScreen_Hub hub, string buttonName, GUIScreen screen, string backgroundName)
		{
			return new GUIScreen_Hub.Link { button = Add<GUIButton>(buttonName, hub.gameObject), screen = screen, backgroundName = backgroundName };
		}

		// A notification's button sits under its transition, so it takes taps only while shown.
		private static T Notification<T>(GUIScreen_Title title, GUIScreen subScreen, string backgroundName) where T : GUITitleNotification
		{
			// Named after its type, e.g. "GUITitleNotification_News", under the title screen's
			// object.
			T notification = Add<T>(typeof(T).Name, title.gameObject);
			notification.transition = HiddenTransition("transition", notification.gameObject);
			notification.button = Add<GUIButton>("button", notification.transition.gameObject);
			notification.subScreen = subScreen;
			notification.subScreenBackgroundName = backgroundName;
			return notification;
		}
	}
}
