/*
 * Moves through the hub shop with tap commands and checks the pedestal, the comments, purchases,
 * equipping, store products and the offer wall against the save game and the item manager.
 * OpenShop boots to the title, adds any coins asked for, enters the shop through the hub and waits
 * 90 frames. EnterShop is called alone when a test changes state at the title first. Tap runs one
 * tap and then steps frames so the pedestal can change. Item paths are relative to the tab on
 * show, so one path string picks different items on different tabs.
 */
using System.Collections.Generic;
using Host;
using UnityEngine;
using Xunit;

// The shop: reached from the title through the hub, driven by taps.
public class ShopTests
{
	private const string Penguin = "itemSetList/itemSetListElement(Clone)#3/itemList/itemListElement(Clone)#3/button";
	private const string Skis = "itemSetList/itemSetListElement(Clone)#1/itemList/itemListElement(Clone)#2/button";
	private const string Snowboard = "itemSetList/itemSetListElement(Clone)#1/itemList/itemListElement(Clone)#1/button";
	private const string Ninja = "itemSetList/itemSetListElement(Clone)#2/itemList/itemListElement(Clone)#3/button";
	/// <summary>
	/// This is the same string as Snowboard; it is tapped only after the third tab is chosen, where
	/// it picks the small coin product.
	/// </summary>
	private const string CoinsSmall = "itemSetList/itemSetListElement(Clone)#1/itemList/itemListElement(Clone)#1/button";
	private const string Collection = "itemSetList/itemSetListElement(Clone)#2/itemList/itemListElement(Clone)#1/button";
	/// <summary>
	/// This is the same string as Collection; it is tapped only after the second tab is chosen,
	/// where it picks a challenge star.
	/// </summary>
	private const string ChallengeStar = "itemSetList/itemSetListElement(Clone)#2/itemList/itemListElement(Clone)#1/button";

	/// <summary>
	/// Looked up on every access, never stored.
	/// </summary>
	private static GUIScreen_HubShop Shop { get { return GUIScreen.Get<GUIScreen_HubShop>(); } }

	[Fact]
	public void BrowsingShowsTheTabsTheEquippedItemTheShopkeepersCommentsAndWhyAnItemIsLocked()
	{
		using (TestWorld world = new TestWorld())
		{
			OpenShop(world);
			Assert.Equal(3, Shop.tabList.ElementCount);
			Assert.Equal("SNOWBOARD", Shop.itemPedestal.nameLabel.text);
			Assert.True(Shop.itemPedestal.selectedContainer.activeInHierarchy);
			// Waits the no-interaction time plus one second at 60 frames a second (5 seconds gives
			// 360 frames), so the shopkeeper's idle comment has appeared.
			GameHost.Frames((int)((Shop.noInteractionCommentTime + 1f) * 60f));
			Assert.StartsWith("SHOP_COMMENT_", CommentManager.Instance.speechBubble.speechLabel.text);

			Tap(Ninja);
			Assert.Equal("COSTUME_NINJA", Shop.itemPedestal.nameLabel.text);
			Assert.True(Shop.itemPedestal.lockedRankContainer.activeInHierarchy);
			// The ninja costume is locked behind rank 2, so the pedestal shows that rank instead
			// of a buy button.
			Assert.Equal("2", Shop.itemPedestal.lockedRankLabel.text);
			Assert.False(Shop.itemPedestal.buyButton.gameObject.activeInHierarchy);

			Tap("lockedButton");
			Assert.True(world.RunUntilOpen<GUIScreen_HubProfile>(3f), GameHost.Screens);
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	[Fact]
	public void BuyingWithEnoughCoinsTakesThemKeepsTheItemAndEquipsIt()
	{
		using (TestWorld world = new TestWorld())
		{
			OpenShop(world, 300);
			Tap(Penguin);
			// The longer wait of 480 frames covers the purchase; 300 less the price leaves 100, so
			// the penguin costs 200.
			Tap("buyButton", 8f);
			Assert.Equal(100, SaveGameManager.Coins);
			Assert.True(Shop.itemPedestal.selectedContainer.activeInHierarchy);
			Assert.Equal("avatar_penguin", ItemManager.Instance.GetItemSet("avatar").EquippedItem.name);

			// The avatar equipped is the player's: the profile shows it, and a score takes it to the server.
			GameHost.Run("back");
			GameHost.Frames(60);
			GameHost.Run("tap GUIScreen_Hub/profileButton");
			Assert.True(world.RunUntilOpen<GUIScreen_HubProfile>(5f), GameHost.Screens);
			Assert.Equal(ItemManager.Instance.GetItem("avatar", "avatar_penguin").iconName, GUIScreen.Get<GUIScreen_HubProfile>().GetComponentInChildren<GUIPlayerName>().avatarSprite.spriteName);
			// A leaderboard entry with score 1 sets off an upload that must carry the equipped
			// avatar to the test server.
			SaveGameManager.AddLeaderboardEntry("mission_mountain", new SaveGameLeaderboardEntry(1, Difficulty.Easy));
			Assert.True(GameHost.FramesUntil(() => world.Server.Scores.ContainsKey("mission_mountain"), 120));
			Assert.Equal("avatar_penguin", world.Server.Players[OnlineManager.Instance.Player.id].Avatar);
			Assert.Equal(0, EngineLoop.ErrorCount);

			// Booting again in the same world reloads the save, so the coins and the penguin must
			// have been stored.
			world.Boot();
			Assert.True(world.RunUntilOpen<GUIScreen_Title>(20f));
			Assert.Equal(100, SaveGameManager.Coins);
			Assert.Equal(1, SaveGameManager.GetItem("avatar_penguin").Count);
		}
	}

	[Fact]
	public void BuyingWithTooFewCoinsOffersToGetMore()
	{
		using (TestWorld world = new TestWorld())
		{
			OpenShop(world, 150);
			Tap(Penguin);
			// At 150 coins against 200, the buy button is disabled but still reacts: the tap opens
			// the get-coins offer and nothing is spent.
			Assert.True(Shop.itemPedestal.buyButton.IsDisabled);
			Tap("buyButton");
			Assert.True(Shop.getCoinsTransition.IsShowing);
			Assert.True(Shop.getCoinsEarnButton.gameObject.activeInHierarchy);
			Assert.Equal(150, SaveGameManager.Coins);
			Assert.Equal(0, SaveGameManager.GetItem("avatar_penguin").Count);

			// Choosing to buy coins closes the offer and moves the pedestal to the small coin
			// product.
			Tap("getCoinsBuyButton", 3f);
			Assert.False(Shop.getCoinsTransition.IsShowing);
			Assert.Equal("COINS_SMALL", Shop.itemPedestal.nameLabel.text);
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	[Fact]
	public void EquippingAnOwnedItemMakesItTheOneTheNextRunUses()
	{
		using (TestWorld world = new TestWorld())
		{
			OpenShop(world);
			Tap(Skis);
			Tap("selectButton");
			Assert.Equal("skis", ItemManager.Instance.GetItemSet("equipment").EquippedItem.name);
			Assert.True(Shop.itemPedestal.selectedContainer.activeInHierarchy);
			// The equipped equipment decides the challenges: with skis, the list holds the skis
			// challenge and not the snowboard one.
			Assert.Contains(Mission.Instance.GenerateChallengeList(), c => c.name == "skis_distance_1000");
			Assert.DoesNotContain(Mission.Instance.GenerateChallengeList(), c => c.name == "snowboard_tricks_5");

			// An item with no model shows its details and is equipped all the same.
			ItemManager.Instance.FindItem("snowboard").model = null;
			Tap(Snowboard);
			Assert.Equal("SNOWBOARD", Shop.itemPedestal.nameLabel.text);
			Tap("selectButton");
			Assert.Equal("snowboard", ItemManager.Instance.GetItemSet("equipment").EquippedItem.name);
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	[Fact]
	public void BuyingAChallengeStarCompletesItsChallengeAndShowsTheRank()
	{
		using (TestWorld world = new TestWorld())
		{
			OpenShop(world, 100);
			Tap("tabList/tabListElement(Clone)#2/button");
			Tap(ChallengeStar);
			Challenge challenge = ((Item_ChallengeStar)ItemManager.Instance.GetItem("challenge_star", "challenge_star_1")).Challenge;
			Tap("buyButton");
			// Buying the star must complete its challenge and open the rank screen; 100 less 50
			// left shows the star costs 50.
			Assert.True(world.RunUntilOpen<GUIScreen_Rank>(3f), GameHost.Screens);
			Assert.True(challenge.IsComplete);
			Assert.Equal(50, SaveGameManager.Coins);
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	[Fact]
	public void AStarBeyondTheRunsChallengesIsNotSold()
	{
		using (TestWorld world = new TestWorld())
		{
			world.BootToTitle();
			// Earlier runs met all but one of the challenges the list can hold.
			List<Challenge> challenges = Mission.Instance.GenerateChallengeList();
			// Three challenges are completed and finalised, so challenge_star_1 is the only star
			// left for sale.
			for (int i = 0; i < 3; i++)
			{
				challenges[i].Complete();
				challenges[i].IsFinalised = true;
			}
			EnterShop(world, 100);
			Tap("tabList/tabListElement(Clone)#2/button");
			// Item set 1 on the second tab is the list of stars.
			GUIElementList stars = Shop.itemSetList.GetElementAt<GUIElement_ShopItemSet>(1).itemList;
			Assert.Equal(1, stars.ElementCount);
			Assert.Equal("challenge_star_1", stars.GetElementAt<GUIElement_ShopItem>(0).Item.name);
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	[Fact]
	public void TheStoreRefusesAProductAndNothingIsGivenNorRestored()
	{
		using (TestWorld world = new TestWorld())
		{
			OpenShop(world);
			Tap("tabList/tabListElement(Clone)#3/button");
			Tap(CoinsSmall);
			Tap("buyProductButton");
			// The store refuses the product, so the error shows and no coins are given.
			Assert.True(Shop.errorTransition.IsShowing);
			Assert.Equal("STORE_PURCHASE_FAILED", Shop.errorLabel.text);
			Assert.Equal(0, SaveGameManager.Coins);

			Tap("errorCloseButton");
			// Restoring transactions afterwards must show no error and give neither coins nor the
			// winter collection.
			Tap("restoreTransactionsButton", 3f);
			Assert.False(Shop.errorTransition.IsShowing);
			Assert.Equal(0, SaveGameManager.Coins);
			Assert.Equal(0, SaveGameManager.GetItem("collection_winter").Count);
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	[Fact]
	public void APartlyOwnedCollectionAsksFirstAndOnceBoughtIsRevealedAndOpensItsLocation()
	{
		using (TestWorld world = new TestWorld())
		{
			OpenShop(world);
			// Owning the penguin makes the winter collection partly owned, so buying asks first;
			// AnswersPaid makes StoreManager_None report the purchase as paid.
			SaveGameManager.BuyItem(0, "avatar_penguin", 1);
			((StoreManager_None)StoreManager.Instance).AnswersPaid = true;
			Tap("tabList/tabListElement(Clone)#3/button");
			Tap(Collection);
			Tap("buyProductButton");
			Assert.True(Shop.collectionBuyPartialConfirmTransition.IsShowing);
			Assert.Equal(0, SaveGameManager.GetItem("collection_winter").Count);

			GameHost.Run("tap collectionBuyConfirmButton");
			// While the purchase goes on, back does not leave the shop (as for a collection bought without asking).
			GameHost.Run("back");
			// Once paid, the gift screen shows the collection, the ninja costume is unlocked, and
			// within 1200 frames mission_forest is loaded.
			Assert.True(world.RunUntilOpen<GUIScreen_HubGift>(5f), GameHost.Screens);
			Assert.Equal(1, SaveGameManager.GetItem("collection_winter").Count);
			Assert.True(ItemManager.Instance.GetItem("costume", "costume_ninja").Unlocked);
			// Mission.Instance is tested through Unity's bool conversion first, so a missing
			// mission makes the wait return false rather than throw.
			Assert.True(GameHost.FramesUntil(() => Mission.Instance && Mission.Instance.name == "mission_forest", 1200), GameHost.Screens);
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	[Fact]
	public void TheOfferWallsRewardIsGrantedOnce()
	{
		using (TestWorld world = new TestWorld())
		{
			OpenShop(world);
			Tap("tabList/tabListElement(Clone)#2/button");
			// The offer wall leads to the offer, gift and shop screens in turn; 600 more frames
			// check that the 100 coins are paid once and no reward is left pending.
			GameHost.Run("tap earnCoinsButton");
			Assert.True(world.RunUntilOpen<GUIScreen_HubOffer>(3f), GameHost.Screens);
			Assert.True(world.RunUntilOpen<GUIScreen_HubGift>(10f), GameHost.Screens);
			Assert.True(world.RunUntilOpen<GUIScreen_HubShop>(10f), GameHost.Screens);
			GameHost.Frames(600);
			Assert.Equal(100, SaveGameManager.Coins);
			Assert.False(AdManager.HasPendingRewards());
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	//-------------------------------------------------------------------------
	// From the title through the hub into the shop, with the pedestal showing its first item.
	internal static void OpenShop(TestWorld world, int coins = 0)
	{
		world.BootToTitle();
		EnterShop(world, coins);
	}

	private static void EnterShop(TestWorld world, int coins)
	{
		// Coins are added only for a positive amount, tagged test_coins.
		if (coins > 0)
		{
			SaveGameManager.AddCoins(coins, "test_coins");
		}
		// Half a second lets the hub open before its shop button is tapped.
		Tap("GUIWorldHubAnchor/button", 0.5f);
		GameHost.Run("tap GUIScreen_Hub/shopButton");
		Assert.True(world.RunUntilOpen<GUIScreen_HubShop>(5f), GameHost.Screens);
		GameHost.Frames(90);
	}

	// A tap, then time for the pedestal to change its item.
	private static void Tap(string path, float seconds = 2f)
	{
		GameHost.Run("tap " + path);
		// Seconds become frames at 60 a second, with the cast dropping any fraction: 2 gives 120
		// frames and 0.5 gives 30.
		GameHost.Frames((int)(seconds * 60f));
	}
}
