// The game's data as the editor's prefabs hold it, with only the fields the game reads: item sets, locations
// (missions) with their challenges, medals and starting mounts, an event, a multiplayer mission, the credits,
// ranks, tutorial page sets and gifts. Data objects are prefab templates: they never run, the scene links them.
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
	public static partial class Scenes
	{
		/// <summary>
		/// Root of every data object. NewData parents under it and FindData searches it, so
		/// BuildData must create it before any New* helper or FindData runs, or they meet a null
		/// s_data.
		/// </summary>
		private static GameObject s_data;

		private static void BuildData(GameObject managers)
		{
			s_data = EngineLoop.CreatePrefab("Data");
			BuildRunPrefabs();

			Item avatarMale = NewItem<Item>("avatar_male", 0);
			Item avatarFemale = NewItem<Item>("avatar_female", 0);
			Item avatarPenguin = NewItem<Item>("avatar_penguin", 200);
			Item costumeMale = NewItem<Item>("costume_male", 0);
			Item costumeFemale = NewItem<Item>("costume_female", 0);
			Item costumeNinja = NewItem<Item>("costume_ninja", 500);
			costumeNinja.requirements.rank = 2;
			Item_Equipment snowboard = NewItem<Item_Equipment>("snowboard", 0);
			snowboard.modelBooleanName = "snowboard";
			Item_Equipment skis = NewItem<Item_Equipment>("skis", 0);
			skis.modelBooleanName = "skis";
			Item_Booster secondChance = NewItem<Item_Booster>("booster_second_chance", 100);
			// The winter collection's productId equals its item name, as with the coin packs. Its
			// items are set further down, once the forest mission exists.
			Item_Collection winter = NewItem<Item_Collection>("collection_winter", 0);
			winter.productId = "collection_winter";
			// The collection link runs both ways: each member lists winter in its collections, and
			// winter.items lists the members back. A new member needs both sides.
			avatarPenguin.collections = new Item_Collection[] { winter };
			costumeNinja.collections = new Item_Collection[] { winter };
			snowboard.challenges.Add(NewChallenge("snowboard_tricks_5", Challenge.Requirement.Tricks, 5));
			skis.challenges.Add(NewChallenge("skis_distance_1000", Challenge.Requirement.Distance, 1000));

			ItemManager items = managers.GetComponentInChildren<ItemManager>();
			// These set names are what FindData and the shop's tabs look up ("equipment", "coins"
			// and so on), so renaming a set means changing those strings too. Only avatar, costume
			// and equipment sets pass canEquipItems true.
			items.itemSets = new ItemSet[]
			{
				NewItemSet("avatar", true, avatarMale, avatarFemale, avatarPenguin),
				NewItemSet("costume", true, costumeMale, costumeFemale, costumeNinja),
				NewItemSet("equipment", true, snowboard, skis),
				NewItemSet("booster", false, secondChance),
				NewItemSet("collection", false, winter),
				NewItemSet("challenge_star", false, NewItem<Item_ChallengeStar>("challenge_star_1", 50), NewItem<Item_ChallengeStar>("challenge_star_2", 50), NewItem<Item_ChallengeStar>("challenge_star_3", 50)),
				NewCoinPacks(),
			};

			Mission_Escape mountain = NewMission<Mission_Escape>("mission_mountain", "Location_Mountain", 0);
			mountain.challenges.Add(NewChallenge("mountain_distance_500", Challenge.Requirement.Distance, 500));
			mountain.challenges.Add(NewChallenge("mountain_coins_20", Challenge.Requirement.Coins, 20));
			mountain.challenges.Add(NewChallenge("mountain_combo_3", Challenge.Requirement.Combo, 3));
			Mission_Escape forest = NewMission<Mission_Escape>("mission_forest", "Location_Forest", 500);
			forest.requirements.rank = 2;
			// The winter collection holds the forest too: buying it opens that location.
			winter.items = new Item[] { avatarPenguin, costumeNinja, forest };
			forest.collections = new Item_Collection[] { winter };
			forest.challenges.Add(NewChallenge("forest_distance_1500", Challenge.Requirement.Distance, 1500));
			forest.challenges.Add(NewChallenge("forest_score_5000", Challenge.Requirement.Score, 5000));
			// Only mountain and forest get the second-chance booster and the three medals at 1000,
			// 5000 and 20000. Each mission's "bronze", "silver" and "gold" sit side by side under
			// s_data and are told apart only by medal.mission.
			foreach (Mission mission in new Mission[] { mountain, forest })
			{
				mission.secondChanceBoosters.Add(secondChance);
				mission.medals = new MissionMedal[] { NewMedal(mission, "bronze", 1000), NewMedal(mission, "silver", 5000), NewMedal(mission, "gold", 20000) };
			}

			MissionManager missions = managers.GetComponentInChildren<MissionManager>();
			// BuildMapData keeps this very list, and BuildRunModes appends canyon and the distance
			// event to it. The map built later therefore sees four locations, not two.
			missions.mainMissions = new List<Mission> { mountain, forest };
			BuildMapData(missions.mainMissions);
			missions.multiplayerMissions = NewVersusMissions(winter);
			// Must be set before BuildRunModes, which casts it to Mission_Credits and fills its
			// entries.
			missions.creditsMission = NewMission<Mission_Credits>("credits", "Location_Mountain", 0);
			BuildRunModes(missions);

			// starsToComplete rises 3, 4, 6, 8. RANK_2 gives both coins and the booster through
			// two separate rewards.
			managers.GetComponentInChildren<RankManager>().ranks = new RankManager.Rank[]
			{
				// A rank's rewards are given on reaching it.
				NewRank("RANK_1", 3),
				NewRank("RANK_2", 4, NewReward("rank_2_coins", null, 100), NewReward("rank_2_booster", secondChance, 0)),
				NewRank("RANK_3", 6, NewReward("rank_3_coins", null, 300)),
				NewRank("RANK_4", 8),
			};

			managers.GetComponentInChildren<TutorialManager>().pageSets = new TutorialManager.PageSet[]
			{
				NewPageSet("intro", 1, 0, TutorialButtonAction.None, "tutorial_intro_1", "tutorial_intro_2", "tutorial_intro_3"),
				// Unseen past rank 2, the map set is skipped.
				NewPageSet("map", 2, 2, TutorialButtonAction.ShowWorldMap, "tutorial_map_1"),
				NewPageSet("boosters", 3, 0, TutorialButtonAction.ShowShopBoosters, "tutorial_boosters_1", "tutorial_boosters_2"),
			};

			GiftManager gifts = managers.GetComponentInChildren<GiftManager>();
			gifts.rewards = new Reward[] { NewReward("gift_coins", null, 50) };
			gifts.videoGifts = new Reward[] { NewReward("video_coins", null, 25), NewReward("video_booster", secondChance, 0) };

			// Runs last, so every data object built above already exists under s_data.
			Placeholders.Fill(s_data);
		}

		/// <summary>
		/// An item of the scene's data by set and name.
		/// </summary>
		private static Item FindData(string setName, string itemName)
		{
			// Scans every ItemSet under s_data, inactive ones included, and answers from the first
			// whose name matches. A missing set gives null; a missing item gives whatever GetItem
			// returns.
			foreach (ItemSet itemSet in s_data.GetComponentsInChildren<ItemSet>(true))
			{
				if (itemSet.name == setName)
				{
					return itemSet.GetItem(itemName);
				}
			}
			return null;
		}

		//---------------------------------------------------------------------
		private static T NewData<T>(string name) where T : Component
		{
			GameObject go = new GameObject(name);
			// worldPositionStays false keeps the new object's local transform as it was, under
			// s_data.
			go.transform.SetParent(s_data.transform, false);
			return go.AddComponent<T>();
		}

		private static T NewItem<T>(string name, int cost) where T : Item
		{
			T item = NewData<T>(name);
			// For example, "costume_ninja" gives displayName "COSTUME_NINJA", description
			// "COSTUME_NINJA_DESC" and iconName "icon_costume_ninja".
			item.displayName = name.ToUpperInvariant();
			item.description = name.ToUpperInvariant() + "_DESC";
			item.iconName = "icon_" + name;
			item.cost = cost;
			return item;
		}

		private static ItemSet NewItemSet(string name, bool canEquipItems, params Item[] items)
		{
			ItemSet itemSet = NewData<ItemSet>(name);
			itemSet.items = items;
			itemSet.canEquipItems = canEquipItems;
			return itemSet;
		}

		private static T NewMission<T>(string name, string sceneName, int cost) where T : Mission
		{
			// Missions are items too, with the same naming, cost and place under s_data.
			T mission = NewItem<T>(name, cost);
			mission.sceneName = sceneName;
			mission.transitionName = "fade";
			mission.playerPrefab = s_playerPrefab;
			// Every mission starts with one mount, "mount_penguin", a child of the mission itself.
			// Main missions get a second one in BuildMapData.
			MissionStartingMount mount = new GameObject("mount_penguin").AddComponent<MissionStartingMount>();
			mount.transform.SetParent(mission.transform, false);
			mount.mission = mission;
			mount.startingMountName = StartingMountAsset;
			mission.startingMounts.Add(mount);
			// For example, mission_mountain's single track is "MUSIC_MISSION_MOUNTAIN", with an
			// empty bundle array.
			mission.musicTracks.Add(new MusicTrack { displayName = "MUSIC_" + name.ToUpperInvariant(), bundles = new Bundle[0] });
			return mission;
		}

		private static Challenge NewChallenge(string name, Challenge.Requirement requirement, int target)
		{
			Challenge challenge = NewData<Challenge>(name);
			challenge.requirement = requirement;
			challenge.targetValue = target;
			// For example, Requirement.Distance gives "CHALLENGE_DISTANCE" and
			// "icon_challenge_distance". The target value is not part of either string.
			challenge.description = "CHALLENGE_" + requirement.ToString().ToUpperInvariant();
			challenge.iconName = "icon_challenge_" + requirement.ToString().ToLowerInvariant();
			return challenge;
		}

		private static MissionMedal NewMedal(Mission mission, string name, int score)
		{
			MissionMedal medal = NewData<MissionMedal>(name);
			medal.mission = mission;
			medal.score = score;
			medal.iconName = "icon_medal_" + name;
			medal.description = "MEDAL_" + name.ToUpperInvariant();
			return medal;
		}

		private static Reward NewReward(string name, Item item, int coins)
		{
			Reward reward = NewData<Reward>(name);
			reward.item = item;
			reward.coins = coins;
			// A reward with no item is a coin reward showing "icon_coins". With an item it takes
			// the item's icon, e.g. "icon_booster_second_chance". Unity's bool conversion on item
			// treats null as false.
			reward.iconName = item ? item.iconName : "icon_coins";
			return reward;
		}

		private static RankManager.Rank NewRank(string name, int starsToComplete, params Reward[] rewards)
		{
			return new RankManager.Rank { name = name, starsToComplete = starsToComplete, rewards = rewards };
		}

		private static TutorialManager.PageSet NewPageSet(string name, int minRank, int maxRank, TutorialButtonAction action, params string[] textures)
		{
			// The intro set passes maxRank 0, while the map set passes 2 for both bounds.
			TutorialManager.PageSet pageSet = new TutorialManager.PageSet { name = name, minRank = minRank, maxRank = maxRank };
			pageSet.pages = new TutorialManager.Page[textures.Length];
			for (int i = 0; i < textures.Length; i++)
			{
				pageSet.pages[i] = new TutorialManager.Page { textureName = textures[i], description = textures[i].ToUpperInvariant(), commentMessages = new CommentMessage[0] };
			}
			// The action and its button text go on the last page only. At least one texture is
			// required: zero textures give index -1 and an IndexOutOfRangeException.
			pageSet.pages[textures.Length - 1].buttonAction = action;
			// For example, ShowWorldMap gives "TUTORIAL_BUTTON_SHOWWORLDMAP", while None gets an
			// empty text.
			pageSet.pages[textures.Length - 1].buttonText = action == TutorialButtonAction.None ? "" : "TUTORIAL_BUTTON_" + action.ToString().ToUpperInvariant();
			return pageSet;
		}
	}
}
