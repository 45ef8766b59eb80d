/*
 * Drives the game headlessly through a TestWorld with a local server to check several features:
 * news listing and unread counts, support tickets and their retry, local and push notifications,
 * deep links, and analytics output. Each test creates its world in a using block, so the world is
 * disposed when the test ends. It boots to a screen, then steps frames and issues text commands
 * through GameHost. Finally it asserts on screen state, saved prefs, server records or captured
 * output. Waits use fixed frame counts or RunUntilOpen with a limit in seconds. OpenFromHub is
 * shared by the news and support tests to reach a hub button from the title.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;
using System.Threading;
using Host;
using P31;
using UnityEngine;
using Xunit;

// News, support tickets, notifications and deep links, analytics.
public class NewsTests
{
	[Fact]
	public void ServerNewsAreListedAndOpeningThemClearsTheUnreadCountAlsoAfterARestart()
	{
		using (TestWorld world = new TestWorld())
		{
			// The item marked for another platform must not be counted or listed. First is
			// expected above Second, so the list puts the later posted date first.
			world.ServerData.News.Add(JsonNode.Parse("{\"news_id\":\"first\",\"posted_date\":\"2024-02-01\",\"title\":\"First\",\"link_url\":\"game://map/mission_mountain\"}"));
			world.ServerData.News.Add(JsonNode.Parse("{\"news_id\":\"other_store\",\"title\":\"Elsewhere\",\"platform\":\"other\"}"));
			world.ServerData.News.Add(JsonNode.Parse("{\"news_id\":\"second\",\"posted_date\":\"2024-01-01\",\"title\":\"Second\"}"));
			world.BootToTitle();
			GameHost.Frames(10);
			GUITitleNotification_News notification = GUIScreen.Get<GUIScreen_Title>().GetComponentInChildren<GUITitleNotification_News>();
			Assert.True(notification.IsShowing);
			// The label reads 2 and not 3, because the other-platform item is left out of the
			// unread count as well.
			Assert.Equal("2", notification.newsCountLabel.text);

			GameHost.Run("tap GUITitleNotification_News/transition/button");
			Assert.True(world.RunUntilOpen<GUIScreen_HubNews>(5f), GameHost.Screens);
			// Tapping the title notification pushes the hub under the news screen, so going back
			// passes through the hub to the title.
			Assert.Equal(new GUIScreen[] { GUIScreen.Get<GUIScreen_Title>(), GUIScreen.Get<GUIScreen_Hub>(), GUIScreen.Get<GUIScreen_HubNews>() }, GUIScreenManager.ScreenStack);
			GameHost.Frames(30);
			GUIElementList list = GUIScreen.Get<GUIScreen_HubNews>().newsItemList;
			Assert.Equal(2, list.ElementCount);
			Assert.Equal("First", list.GetElementAt<GUIElement_HubNewsItem>(0).titleLabel.text);
			Assert.Equal("Second", list.GetElementAt<GUIElement_HubNewsItem>(1).titleLabel.text);
			// Opening the news screen marks every listed item as read at once, with no item
			// needing to be opened.
			Assert.Equal(0, GUIScreen.Get<GUIScreen_HubNews>().NewNewsCount);

			// Pausing and then booting again acts as a restart. The read state has to survive it,
			// because both items are reloaded while the notification stays hidden.
			GameHost.Run("pause");
			world.Boot();
			Assert.True(world.RunUntilOpen<GUIScreen_Title>(20f), GameHost.Screens);
			GameHost.Frames(10);
			Assert.Equal(2, OnlineManager.Instance.NewsItems.Count);
			Assert.False(GUIScreen.Get<GUIScreen_Title>().GetComponentInChildren<GUITitleNotification_News>().IsShowing);
			// Any error logged during the test fails it, even when every screen assertion holds.
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	[Fact]
	public void WithNoServerTheNewsScreenShowsTheReasonTranslated()
	{
		// With no server, the news request has to fail, and the screen shows its error panel with
		// the reason key inside the error-code text.
		using (TestWorld world = new TestWorld(withServer: false))
		{
			world.BootToTitle();
			OpenFromHub(world, "newsButton");
			Assert.True(world.RunUntilOpen<GUIScreen_HubNews>(5f), GameHost.Screens);
			GameHost.Frames(10);

			GUIScreen_HubNews news = GUIScreen.Get<GUIScreen_HubNews>();
			Assert.True(news.errorTransition.IsShowing);
			Assert.Equal("ERROR_CODE ONLINE_ERROR_NO_CONNECTION", news.errorReasonLabel.text);
		}
	}

	[Fact]
	public void ASentTicketReachesTheServerAndAFailedOneCanBeRetried()
	{
		using (TestWorld world = new TestWorld())
		{
			world.BootToTitle();
			OpenFromHub(world, "supportButton");
			Assert.True(world.RunUntilOpen<GUIScreen_HubSupport>(5f), GameHost.Screens);
			GameHost.Run("tap categoryList/purchase/button");
			GameHost.Run("type bodyInput My coins are gone");

			// The server is stopped before sending, so the send fails. The 150 frames give the
			// request time to give up and show the failed panel.
			world.Server.Stop();
			GameHost.Run("tap sendButton");
			GameHost.Frames(150);
			GUIScreen_HubSupport support = GUIScreen.Get<GUIScreen_HubSupport>();
			Assert.True(support.failedTransition.IsShowing);
			Assert.Equal("ONLINE_ERROR_NO_CONNECTION", support.failedReasonLabel.text);
			// Send is hidden with the message it sent: a tap there reaches nothing.
			GameHost.Run("tap sendButton");
			Assert.False(support.sendingTransition.IsShowing);

			world.Server.Start();
			// Start alone does not serve requests. Run handles them on its own thread, and marking
			// that thread as background keeps it from holding the test process open.
			new Thread(world.Server.Run) { IsBackground = true }.Start();
			GameHost.Run("tap failedRetryButton");
			GameHost.Frames(150);
			Assert.True(support.sentTransition.IsShowing);
			// Single shows that the failed attempt left no ticket on the server, so only the retry
			// delivered one, with its category and typed body.
			GameServer.Server.Ticket ticket = Assert.Single(world.Server.Tickets);
			Assert.Equal("purchase", ticket.Category);
			Assert.Equal(new[] { "My coins are gone" }, ticket.Messages);
			// After a successful send, the support screen returns to the hub by itself.
			Assert.True(world.RunUntilOpen<GUIScreen_Hub>(5f), GameHost.Screens);
		}
	}

	[Fact]
	public void AScheduledNotificationsIdIsKeptAndClearedByCancel()
	{
		using (TestWorld world = new TestWorld())
		{
			world.Boot();
			GameHost.Frames(10);
			// Scheduling stores the notification's id in PlayerPrefs under its key. The log line
			// holds that id, the delay in seconds, the title and text keys, and the data as JSON.
			string log = TestWorld.CaptureLog(() => NotificationManager.ScheduleLocalNotification("daily_gift", 3600, "GIFT_TITLE", "GIFT_TEXT", "icon_gift", new System.Collections.Hashtable { { "url", "game://shop/booster/booster_second_chance" } }));
			int id = PlayerPrefs.GetInt("daily_gift");
			Assert.Contains("notification " + id + " in 3600 s: \"GIFT_TITLE\" / \"GIFT_TEXT\" data {\"url\":\"game://shop/booster/booster_second_chance\"}", log);

			// Shutdown and a new boot check that the id kept in PlayerPrefs still lets a cancel by
			// key reach the same notification.
			EngineLoop.Shutdown();
			world.Boot();
			GameHost.Frames(10);
			Assert.Contains("cancel notification " + id, TestWorld.CaptureLog(() => NotificationManager.ClearLocalNotification("daily_gift")));
			Assert.Contains("cancel all notifications", TestWorld.CaptureLog(NotificationManager.ClearAllLocalNotifications));
		}
	}

	[Fact]
	public void PushRegistrationSendsItsIdWithTheDevicesData()
	{
		using (TestWorld world = new TestWorld())
		{
			world.Boot();
			Assert.True(world.RunUntilOpen<GUIScreen_TitleLoad>(20f), GameHost.Screens);
			GameHost.Frames(30);

			// The server stores the device data on the player record under the id the client
			// logged in with.
			JsonObject device = world.Server.Players[OnlineManager.Instance.Player.id].Device;
			string projectNumber = UnityEngine.Object.FindObjectOfType<NotificationManager_Android>().projectNumber;
			// The expected id comes from LocalId with the gcm- prefix, the Android manager's
			// project number and the persistent data path joined by a bar.
			Assert.Equal(Prime31StandIn.LocalId("gcm-", projectNumber + "|" + Application.persistentDataPath), (string)device["gcm_id"]);
			Assert.Equal("1.0", (string)device["version"]);
			Assert.Equal("google", (string)device["store"]);
		}
	}

	[Fact]
	public void ADeepLinkFromANotificationOpensItsScreenOnce()
	{
		using (TestWorld world = new TestWorld())
		{
			world.BootToTitle();
			string output = TestWorld.Capture(() =>
			{
				GameHost.Run("notification game://support/general");
				Assert.True(world.RunUntilOpen<GUIScreen_HubSupport>(5f), GameHost.Screens);
				GameHost.Frames(10);
				Assert.True(GUIScreen.Get<GUIScreen_HubSupport>().composeTransition.IsShowing);
				GameHost.Run("back");
				Assert.True(world.RunUntilOpen<GUIScreen_Title>(5f), GameHost.Screens);

				// The same link arrives again after returning to the title. It must not open the
				// support screen a second time, so the title stays current.
				GameHost.Run("notification game://support/general");
				GameHost.Frames(60);
			});

			Assert.IsType<GUIScreen_Title>(GUIScreenManager.CurrentScreen);
			Assert.Single(output.Split('\n'), line => line.Contains("open_deep_link type=DeepLink_Support"));
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	[Fact]
	public void AnalyticsSendEveryValueAsText()
	{
		using (TestWorld world = new TestWorld(withServer: false))
		{
			// A save file that is not a compressed archive makes loading fail in decompression.
			// That failure must raise a save_game_load_fail_zip event naming the exception type.
			Directory.CreateDirectory(world.DataDir);
			File.WriteAllText(Path.Combine(world.DataDir, "savegame.dat"), "not a save");
			string output = TestWorld.Capture(() =>
			{
				world.Boot();
				GameHost.Frames(10);
				// The int 3 and the bool true come out as the text 3 and True.
				AnalyticsManager.SendEvent("test_values", "count", 3, "shown", true);
				// One transaction produces both an analytics event line with id, cost and
				// currency, and a separate transaction line.
				AnalyticsManager.SendTransaction("coins_small", "0.99", "USD");
			});

			Assert.Contains("Analytics event save_game_load_fail_zip error=Ionic.Zlib.ZlibException", output);
			Assert.Contains("Analytics event test_values count=3 shown=True", output);
			Assert.Contains("Analytics event transaction id=coins_small cost=0.99 currency=USD", output);
			Assert.Contains("Analytics transaction coins_small 0.99 USD", output);
		}
	}

	//-------------------------------------------------------------------------
	private static void OpenFromHub(TestWorld world, string button)
	{
		// The hub anchor is tapped from the title. The requested hub button is tapped only once
		// the hub screen is open, so the tap reaches it.
		GameHost.Run("tap GUIWorldHubAnchor/button");
		Assert.True(world.RunUntilOpen<GUIScreen_Hub>(5f), GameHost.Screens);
		GameHost.Run("tap GUIScreen_Hub/" + button);
	}
}
