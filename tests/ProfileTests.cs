/*
 * Covers the hub profile screen. It checks rank and stars, the best combo per difficulty, the kept
 * difficulty and its effect on a run's scoring, and player names with their recent list. It also
 * checks avatar picking including bought ones, the friends tab with server friends, removal and
 * errors, and the challenges tab leading to the shop. Each test opens the profile from the title
 * through the hub with OpenProfile, then drives it with Tap, which waits thirty frames after each
 * command. Profile and PlayerName look up live components on every access, so they find the screen
 * again after a reboot.
 */
using System.Collections.Generic;
using System.Text.Json.Nodes;
using Host;
using UnityEngine;
using Xunit;

// The profile: reached from the title through the hub, driven by taps.
public class ProfileTests
{
	private static GUIScreen_HubProfile Profile { get { return GUIScreen.Get<GUIScreen_HubProfile>(); } }
	private static GUIPlayerName PlayerName { get { return Profile.GetComponentInChildren<GUIPlayerName>(); } }

	[Fact]
	public void TheProfileTabShowsTheRankItsStarsAndTheBestComboOfTheDifficulty()
	{
		using (TestWorld world = new TestWorld())
		{
			world.BootToTitle();
			// The best combos are written into the save before opening, so the tab reads them on
			// showing.
			SaveGameManager.SetProperty("max_combo_easy", 5);
			SaveGameManager.SetProperty("max_combo_hard", 3);
			OpenProfile(world);
			Assert.Equal("1", Profile.profileTab.playerRankLabel.text);
			Assert.Equal("RANK_1", Profile.profileTab.playerRankNameLabel.text);
			Assert.Equal(3, Profile.profileTab.starsList.ElementCount);
			Assert.Equal("5", Profile.profileTab.comboMaxLabel.text);

			// Switching difficulty changes the combo label to that difficulty's best, here from 5
			// to 3.
			Tap("hardDifficultyButton");
			Assert.Equal("3", Profile.profileTab.comboMaxLabel.text);
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	[Fact]
	public void TheDifficultyChosenIsKeptAndScoresTheNextRun()
	{
		using (TestWorld world = new TestWorld())
		{
			world.BootToTitle();
			SaveGameManager.SetProperty("max_combo_easy", 5);
			OpenProfile(world);
			// The difficulty hint shows until a difficulty is chosen. The choice is then
			// remembered in PlayerPrefs and the hint stays hidden.
			Assert.True(Profile.profileTab.difficultyHintTransitions[0].IsShowing);
			Tap("hardDifficultyButton");
			Assert.Equal(Difficulty.Hard, RankManager.Instance.CurrentDifficulty);
			// No best combo on hard yet: easy's is not left showing.
			Assert.False(Profile.profileTab.comboTransition.IsShowing);
			Assert.False(Profile.profileTab.difficultyHintTransitions[0].IsShowing);
			Tap("easyDifficultyButton");
			Assert.False(Profile.profileTab.difficultyHintTransitions[0].IsShowing);
			Assert.Equal(1, PlayerPrefs.GetInt("shown_difficulty_hint"));
			Tap("hardDifficultyButton");
			// Saving before the reboot is what carries the chosen hard difficulty into the next
			// boot.
			SaveGameManager.Save();

			world.Boot();
			Assert.True(world.RunUntilOpen<GUIScreen_Title>(20f));
			Assert.Equal(Difficulty.Hard, RankManager.Instance.CurrentDifficulty);
			world.StartRun();
			GameHost.Frames(120);
			// On hard, a run scores roughly 4 points per unit of distance; the range 3.5 to 4.5
			// allows for rounding early in the run.
			Assert.InRange(Mission.Instance.Score / Mission.Instance.CurrentDistance, 3.5f, 4.5f);
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	[Fact]
	public void ANameIsSavedAndListedNewestFirstAndAnEmptyOrRefusedOneIsNot()
	{
		using (TestWorld world = new TestWorld())
		{
			world.BootToTitle();
			OpenProfile(world);
			// The line break in the typed text is dropped, so the name saved, stored online and
			// sent to the player joins both parts.
			Tap("type nameInput Bob\nby");
			Assert.Equal("Bobby", SaveGameManager.LocalPlayerName);
			Assert.Equal("Bobby", SaveGameManager.GetString("online_player_name"));
			Assert.Equal("Bobby", OnlineManager.Instance.Player.name);

			// Typing an empty name restores the default name, and the empty name is not added to
			// the recent list.
			Tap("type nameInput");
			Assert.Equal(new List<string> { "Bobby" }, SaveGameManager.RecentPlayerNames);
			Assert.Equal(SaveGameManager.DefaultPlayerName, SaveGameManager.LocalPlayerName);

			foreach (string name in new string[] { "Ann", "Cy", "Di", "Ed", "Flo" })
			{
				Tap("type nameInput " + name);
			}
			// Six names were entered, but the list holds the five newest, newest first. The oldest
			// is gone.
			Assert.Equal(new List<string> { "Flo", "Ed", "Di", "Cy", "Ann" }, SaveGameManager.RecentPlayerNames);
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	[Fact]
	public void APickedAvatarIsSavedAndTheAvatarButtonClosesItsGrid()
	{
		using (TestWorld world = new TestWorld())
		{
			world.BootToTitle();
			OpenProfile(world);
			Tap("tap avatarEditButton");
			Assert.True(PlayerName.avatarEditTransition.IsShowing);
			// The first avatar leaves the grid open. The second, avatar_female, is saved to the
			// save and the online player, and closes the grid.
			Tap("tap avatarGrid/avatarPrefab(Clone)#1/button");
			Assert.True(PlayerName.avatarEditTransition.IsShowing);
			Tap("tap avatarGrid/avatarPrefab(Clone)#2/button");
			Assert.False(PlayerName.avatarEditTransition.IsShowing);
			Assert.Equal("avatar_female", SaveGameManager.GetString("online_player_avatar"));
			Assert.Equal("avatar_female", OnlineManager.Instance.Player.avatar);

			Tap("type nameInput Bob");
			Tap("type nameInput Amy");
			// Opening the recent names and then the avatar grid, then tapping the avatar button
			// again, must leave neither edit open.
			Tap("tap nameEditButton");
			Assert.True(PlayerName.recentNamesTransition.IsShowing);
			Tap("tap avatarEditButton");
			Assert.True(PlayerName.avatarEditTransition.IsShowing);
			Tap("tap avatarEditButton");
			Assert.False(PlayerName.avatarEditTransition.IsShowing);
			Assert.False(PlayerName.IsEditing);
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	[Fact]
	public void AnUnboughtPricedAvatarCannotBePickedAndABoughtOneCan()
	{
		using (TestWorld world = new TestWorld())
		{
			world.BootToTitle();
			OpenProfile(world);
			Tap("tap avatarEditButton");
			// Only the two free avatars are offered. The priced penguin is missing until bought.
			Assert.Equal(new string[] { "avatar_male", "avatar_female" }, AvatarNames());

			Tap("tap avatarEditButton");
			SaveGameManager.BuyItem(0, "avatar_penguin", 1);
			Tap("tap avatarEditButton");
			Assert.Equal(new string[] { "avatar_male", "avatar_female", "avatar_penguin" }, AvatarNames());
			Tap("tap avatarGrid/avatarPrefab(Clone)#3/button");
			Assert.Equal("avatar_penguin", SaveGameManager.LocalPlayerAvatar.name);
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	[Fact]
	public void FriendsFoundOnTheServerAreListedAfterThePlayerAndARemovedOneStaysRemoved()
	{
		using (TestWorld world = new TestWorld())
		{
			world.BootToTitle();
			AddFriend(world, "zed", "Zed");
			AddFriend(world, "amy", "Amy");
			OpenProfile(world);
			Tap("tap friendsTabButton");
			// The player comes first, then the friends by name. Amy is listed before Zed although
			// Zed was added first.
			Assert.Equal(new string[] { "Player", "Amy", "Zed" }, FriendNames());
			Assert.True(Profile.friendsTab.friendListTransition.IsShowing);

			// Row gives Zed's object number, found by child order, because the clone suffix
			// follows adding order and not the sorted list.
			Tap("tap friendList/friendListElement(Clone)#" + Row("Zed") + "/selectToggleButton");
			Tap("tap friendList/friendListElement(Clone)#" + Row("Zed") + "/removeButton");
			Assert.Equal(new string[] { "Player", "Amy" }, FriendNames());
			Assert.Single(SaveGameManager.Friends);

			GameHost.Run("tap profileTabButton");
			GameHost.Run("tap friendsTabButton");
			// The FramesUntil is expected to time out: for 120 frames the list must stay at two,
			// so a reload from the server does not bring the removed friend back.
			Assert.False(GameHost.FramesUntil(() => FriendNames().Length != 2, 120), string.Join(",", FriendNames()));
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	[Fact]
	public void TheFriendsTabSaysWhenThereAreNoFriendsOrNoConnection()
	{
		using (TestWorld world = new TestWorld())
		{
			world.BootToTitle();
			OpenProfile(world);
			Tap("tap friendsTabButton");
			Assert.True(Profile.friendsTab.noFriendsTransition.IsShowing);
			Assert.False(Profile.friendsTab.errorTransition.IsShowing);

			// Booting against a free port where nothing listens makes the friends request fail, so
			// the error shows instead of the empty message.
			world.Boot("http://127.0.0.1:" + TestWorld.FreePort());
			Assert.True(world.RunUntilOpen<GUIScreen_Title>(20f));
			OpenProfile(world);
			Tap("tap friendsTabButton");
			Assert.True(Profile.friendsTab.errorTransition.IsShowing);
			Assert.False(Profile.friendsTab.noFriendsTransition.IsShowing);
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	[Fact]
	public void TheChallengesTabListsTheRunsChallengesAndLeadsToTheShop()
	{
		using (TestWorld world = new TestWorld())
		{
			world.BootToTitle();
			OpenProfile(world);
			Tap("tap challengesTabButton");
			Assert.Equal(Mission.Instance.GenerateChallengeList().Count, Profile.challengesTab.challengesList.ElementCount);
			// The challenges tab's third item is the snowboard. Its object is suffixed #3 because
			// clone numbers start at 1.
			Assert.Equal("snowboard", Profile.challengesTab.itemList.GetElementAt<GUIElement_HubItemProgress>(2).Item.name);

			GameHost.Run("tap GUIScreen_HubProfile/challengesTab/itemList/itemListElement(Clone)#3/button");
			Assert.True(world.RunUntilOpen<GUIScreen_HubShop>(3f), GameHost.Screens);
			GameHost.Frames(90);
			Assert.Equal("SNOWBOARD", GUIScreen.Get<GUIScreen_HubShop>().itemPedestal.nameLabel.text);
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	//-------------------------------------------------------------------------
	// From the title through the hub into the profile.
	private static void OpenProfile(TestWorld world)
	{
		GameHost.Run("tap GUIWorldHubAnchor/button");
		GameHost.Frames(30);
		GameHost.Run("tap GUIScreen_Hub/profileButton");
		Assert.True(world.RunUntilOpen<GUIScreen_HubProfile>(5f), GameHost.Screens);
		GameHost.Frames(30);
	}

	// A command, then half a second.
	private static void Tap(string command)
	{
		// A command that is already a tap or type is passed on as it is. Anything else is taken as
		// an object path and tapped.
		GameHost.Run(command.StartsWith("tap ") || command.StartsWith("type ") ? command : "tap " + command);
		GameHost.Frames(30);
	}

	// Another device's player on the server, kept among the save's friends (as a versus game does).
	private static void AddFriend(TestWorld world, string deviceId, string name)
	{
		// The login request goes straight to the server's handler to create another device's
		// player. Its id is then stored among the save's friends.
		JsonObject login = world.Server.Handle("POST", "/login", null, null, new JsonObject { ["device_id"] = deviceId, ["name"] = name, ["avatar"] = "avatar_female" });
		SaveGameManager.AddFriend((string)login["player"]["id"], name);
	}

	// The number of a friend's row among the list's objects (in the order they were added).
	private static int Row(string name)
	{
		Transform list = Profile.friendsTab.friendList.transform;
		for (int i = 0; i < list.childCount; i++)
		{
			if (list.GetChild(i).GetComponent<GUIElement_HubFriendsPlayer>().nameLabel.text == name)
			{
				// The object number is 1-based to match the clone suffixes; 0 means no row has the
				// name.
				return i + 1;
			}
		}
		return 0;
	}

	private static string[] AvatarNames()
	{
		GUIElement_HubPlayerAvatar[] avatars = PlayerName.avatarGrid.GetComponentsInChildren<GUIElement_HubPlayerAvatar>();
		string[] names = new string[avatars.Length];
		for (int i = 0; i < names.Length; i++)
		{
			names[i] = avatars[i].Avatar.name;
		}
		return names;
	}

	private static string[] FriendNames()
	{
		GUIElementList list = Profile.friendsTab.friendList;
		string[] names = new string[list.ElementCount];
		for (int i = 0; i < names.Length; i++)
		{
			names[i] = list.GetElementAt<GUIElement_HubFriendsPlayer>(i).nameLabel.text;
		}
		return names;
	}
}
