using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Host;
using UnityEngine;
using Xunit;

/// <summary>
/// Versus (local multiplayer): one copy of the game in this process, other players as raw connections
/// speaking the game's net messages, and two copies as host processes (Copy).
/// </summary>
public class VersusTests : IDisposable
{
	private static readonly System.Random s_random = new System.Random();

	// The test's own corner of the loopback network, as the ports are fixed (a closed game's connections
	// linger on its port; other test runs on the machine): this copy plays on .1, others on .2 and up.
	private static string s_network;
	private static string HostAddress { get { return s_network + "1"; } }
	private static readonly List<RawPlayer> s_rawPlayers = new List<RawPlayer>();

	public VersusTests()
	{
		s_network = "127." + s_random.Next(1, 255) + "." + s_random.Next(1, 255) + ".";
		s_rawPlayers.Clear();
		Environment.SetEnvironmentVariable("GAME_NET_ADDRESS", HostAddress);
	}

	public void Dispose()
	{
		Environment.SetEnvironmentVariable("GAME_NET_ADDRESS", null);
	}

	[Fact]
	public void TheServerTakesOnlyItsProtocolVersionAndAFreePlayerId()
	{
		using (TestWorld world = new TestWorld())
		{
			OpenVersus(world);
			HostLobby();

			RawPlayer oldVersion = new RawPlayer(101, NetManager.PROTOCOL_VERSION - 1);
			RawPlayer sameId = new RawPlayer(NetManager.Instance.LocalPlayerUID);
			RawPlayer good = new RawPlayer(102);

			Assert.Equal(new object[] { 101, (byte)NetRejectConnectionReason.WrongVersion }, oldVersion.WaitFor(NetMessageType.RejectConnection));
			Assert.Equal(new object[] { NetManager.Instance.LocalPlayerUID, (byte)NetRejectConnectionReason.PlayerIDTaken }, sameId.WaitFor(NetMessageType.RejectConnection));
			Assert.Equal(new object[] { 102 }, good.WaitFor(NetMessageType.AcceptConnection));
			GameHost.Frames(10);
			Assert.Equal(2, NetClient.Instance.ClientBlackboard.Players.Count);
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	[Fact]
	public void GoSaysWhyAMatchCannotStartElseCountsDownAndGoAgainCancels()
	{
		using (TestWorld world = new TestWorld())
		{
			OpenVersus(world);
			HostLobby();
			GUIScreen_HubVersus versus = GUIScreen.Get<GUIScreen_HubVersus>();
			ClientBlackboard blackboard = NetClient.Instance.ClientBlackboard;

			Assert.Equal("MP_NOT_ENOUGH_PLAYERS", TapGo(versus));
			RawPlayer other = new RawPlayer(102);
			other.WaitFor(NetMessageType.AcceptConnection);
			Assert.True(Until(() => blackboard.Players.Count == 2));
			Assert.Equal("MP_NOT_ALL_READY", TapGo(versus));
			other.Send(NetMessageType.SetPlayerState, 102, (int)BlackboardPlayer.State.Ready);
			other.Send(NetMessageType.SetMission, 102, "versus_forest");
			Assert.True(Until(() => blackboard.MissionName == "versus_forest" && blackboard.GetPlayer(102).state == BlackboardPlayer.State.Ready));
			Assert.Equal("MP_MISSION_IS_LOCKED", TapGo(versus));

			other.Send(NetMessageType.SetMission, 102, "versus_mountain");
			Assert.True(Until(() => blackboard.MissionName == "versus_mountain"));
			TapGo(versus);
			Assert.True(Until(() => blackboard.ScreenState == BlackboardScreenState.Countdown && versus.countdownLabel.text == "3"));
			TapGo(versus);
			Assert.True(Until(() => blackboard.ScreenState == BlackboardScreenState.Lobby));
			Assert.Equal(NetManager.Instance.LocalPlayerUID, blackboard.CountdownCancelPlayerUID);

			// Three seconds after Go the match loads, for every player.
			TapGo(versus);
			GameHost.Frames(170);
			Assert.Equal(BlackboardScreenState.Countdown, blackboard.ScreenState);
			Assert.True(world.RunUntilOpen<GUIScreen_GameLoad>(1f), GameHost.Screens);
			Assert.Equal("versus_mountain", Mission.Instance.name);
			Assert.True(Until(() => other.Blackboard().ScreenState == BlackboardScreenState.Loading));
			Assert.Equal(1, PlayerPrefs.GetInt("mp_games_played", 0));
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	[Fact]
	public void TheMatchFollowsTheServerThroughPauseRoundsPowerupsAndPointsToThePodiumAndTheLobby()
	{
		using (TestWorld world = new TestWorld())
		{
			RawPlayer other = StartMatch(world);
			ServerBlackboard server = NetServer.Instance.ServerBlackboard;
			int hostUid = NetManager.Instance.LocalPlayerUID;

			// The other player's pause pauses this copy too.
			other.Send(NetMessageType.IsPaused, true, 102, (int)NetPauseReason.UserInput);
			Assert.True(Until(() => Opened<GUIScreen_GamePause>()), GameHost.Screens);
			other.Send(NetMessageType.IsPaused, false, 102, (int)NetPauseReason.UserInput);
			Assert.True(Until(() => Opened<GUIScreen_Game>()), GameHost.Screens);

			// A challenge round: the other player meets it, its point shows on the result.
			Assert.True(Until(() => Opened<GUIScreen_GameNetChallengeIntro>(), 600), GameHost.Screens);
			other.Send(NetMessageType.ChallengeComplete, 102, server.ChallengeName);
			Assert.True(Until(() => Opened<GUIScreen_GameNetChallengeResult>(), 1500), GameHost.Screens);
			Assert.Equal(1, NetClient.Instance.ClientBlackboard.GetPlayer(102).challengePoints);
			Assert.True(Until(() => Opened<GUIScreen_Game>() || Opened<GUIScreen_GameNetChallengeIntro>(), 600), GameHost.Screens);
			Assert.Equal(((Mission_Multiplayer)Mission.Instance).startingPoints + 1, server.GetPlayer(102).points);

			// With no challenge ready to follow, the round's challenge leaves the screen with its round.
			Mission.Instance.challenges.ForEach(c => c.multiplayerRequirements.startTime = 1000f);
			other.Send(NetMessageType.ChallengeComplete, 102, server.ChallengeName);
			Assert.True(Until(() => server.ScreenState == BlackboardScreenState.Game && !server.HasChallenge, 1500), GameHost.Screens);
			Assert.True(Until(() => !GUIPiece.Get<GUIPiece_GameNetChallenge>().IsShowing), GameHost.Screens);

			// A power-up used on this player reaches its points piece; a death is kept.
			other.Send(NetMessageType.PowerupPickedUp, 102, "powerup_snowball");
			other.Send(NetMessageType.PowerupUsed, 102, hostUid);
			Assert.True(Until(() => GUIPiece.Get<GUIPiece_GameNetPoints>().FindPlayer(hostUid).powerupSprite.spriteName == "icon_powerup_snowball"));
			other.Send(NetMessageType.PlayerDead, 102);
			Assert.True(Until(() => NetClient.Instance.ClientBlackboard.GetPlayer(102).isDead));

			// Points to the maximum: the other player wins, the podium shows, then both are back in the lobby.
			other.Send(NetMessageType.AddPoints, 102, 10);
			Assert.True(Until(() => Opened<GUIScreen_GameNetPodium>(), 1500), GameHost.Screens);
			Assert.Equal("Raw", GUIScreen.Get<GUIScreen_GameNetPodium>().winnerLabel.text);
			Assert.True(Until(() => Opened<GUIScreen_HubVersus>() && server.ScreenState == BlackboardScreenState.Lobby, 1500), GameHost.Screens);
			Assert.Equal(2, server.Players.Count);
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	[Fact]
	public void APowerupOnTheRunIsPickedUpReachesTheServerAndIsUsedOnTheOtherPlayer()
	{
		using (TestWorld world = new TestWorld())
		{
			RawPlayer other = StartMatch(world);
			BlackboardPlayer host = NetServer.Instance.ServerBlackboard.GetPlayer(NetManager.Instance.LocalPlayerUID);

			// This copy's player rides into a power-up lying on the run: the server holds it for the player.
			Assert.True(Until(() => host.powerupName == "powerup_snowball", 1800), GameHost.Screens);
			Assert.True(Until(() => Opened<GUIScreen_Game>() && !GUIPiece.Get<GUIPiece_GamePowerup>().button.IsDisabled, 600), GameHost.Screens);

			// Used on the other player: both copies are told, and it is spent.
			GameHost.Run("tap GUIPiece_GamePowerup/button");
			Assert.True(Until(() => GUIPiece.Get<GUIPiece_GameNetPoints>().FindPlayer(102).powerupSprite.spriteName == "icon_powerup_snowball"));
			Assert.Contains(other.Blackboard().GetPlayer(102).messages, m => m.type == BlackboardMessageType.PowerupUsed && m.dataInt == 102 && m.dataString == "powerup_snowball");
			Assert.Equal(string.Empty, host.powerupName);
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	[Fact]
	public void APauseAsARoundStartsShowsOnBothCopiesAndResumeGoesOn()
	{
		using (TestWorld world = new TestWorld())
		{
			RawPlayer other = StartMatch(world);
			ServerBlackboard server = NetServer.Instance.ServerBlackboard;

			// Back, in the frame the server starts a round: the round's intro shows first, then the pause.
			Assert.True(Until(() => server.ScreenState == BlackboardScreenState.Challenge, 900), GameHost.Screens);
			GameHost.Run("back");
			Assert.True(Until(() => server.IsPaused && Opened<GUIScreen_GameNetChallengeIntro>()), GameHost.Screens);
			Assert.True(Until(() => Opened<GUIScreen_GamePause>(), 600), GameHost.Screens);
			Assert.Equal(BlackboardScreenState.Pause, other.Blackboard().ScreenState);

			GameHost.Run("back");
			Assert.True(Until(() => Opened<GUIScreen_Game>()), GameHost.Screens);
			Assert.Equal(BlackboardScreenState.Game, other.Blackboard().ScreenState);
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	[Fact]
	public void ARoundWhoseChallengeIsTheOneJustPlayedIsPlayedAfresh()
	{
		using (TestWorld world = new TestWorld())
		{
			RawPlayer other = StartMatch(world);
			ServerBlackboard server = NetServer.Instance.ServerBlackboard;
			Mission.Instance.challenges.RemoveAll(c => c.requirement != Challenge.Requirement.Distance);
			int hostUid = NetManager.Instance.LocalPlayerUID;

			// Two distance rounds in a row: this copy's player rides the distance in each and meets both.
			for (int round = 0; round < 2; round++)
			{
				Assert.True(Until(() => Opened<GUIScreen_GameNetChallengeIntro>(), 900), GameHost.Screens);
				other.Send(NetMessageType.ChallengeComplete, 102, server.ChallengeName);
				Assert.True(Until(() => Opened<GUIScreen_GameNetChallengeResult>(), 1500), GameHost.Screens);
				Assert.Equal(1, server.GetPlayer(hostUid).challengePoints);
			}
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	[Fact]
	public void LobbyPlayersAreKeptAsFriendsAndPokesShowAsSpeechOnTheOtherCopy()
	{
		using (TestWorld world = new TestWorld())
		{
			// The name typed on the versus screen is the one the other players see.
			OpenVersus(world);
			GameHost.Run("type GUIScreen_HubVersus/main/playerName/nameInput Zed");
			Assert.Equal("Zed", SaveGameManager.LocalPlayerName);
			HostLobby();
			GUIScreen_HubVersus versus = GUIScreen.Get<GUIScreen_HubVersus>();
			RawPlayer other = new RawPlayer(102, name: "Raw");
			other.WaitFor(NetMessageType.AcceptConnection);
			Assert.Equal("Zed", other.Blackboard().GetPlayer(NetManager.Instance.LocalPlayerUID).displayName);
			other.Send(NetMessageType.SetPlayerOnlinePlayerId, 102, "P77");
			Assert.True(Until(() => SaveGameManager.Friends.Exists(f => f.id == "P77")));
			Assert.DoesNotContain(SaveGameManager.Friends, f => f.id == OnlineManager.Instance.LastPlayerId);
			GUIElement_HubNetLobbyPlayer slot = versus.playerList.FindElement<GUIElement_HubNetLobbyPlayer>(p => p.PlayerUID == 102);
			Assert.Equal("Raw", slot.PlayerName);
			Assert.Equal("icon_avatar_female", slot.avatarSprite.spriteName);

			// A poke from the other copy shows on its slot here; a poke from here reaches it.
			other.Send(NetMessageType.SendSpeech, 102, 0, "MP_SPEECH_POKE_PLAYER", "Player");
			Assert.True(Until(() => slot.GetComponent<GUISpeechBubble>().speechLabel.text == "MP_SPEECH_POKE_PLAYER"));
			int number = 1;
			foreach (Transform child in slot.transform.parent)
			{
				if (child == slot.transform)
				{
					break;
				}
				number += child.gameObject.activeInHierarchy && child.name == slot.name ? 1 : 0;
			}
			GameHost.Run("tap GUIScreen_HubVersus/lobby/playerList/" + slot.name + "#" + number + "/button");
			Assert.True(Until(() => other.Blackboard().GetPlayer(102).messages.Exists(m => m.type == BlackboardMessageType.Speech
				&& m.dataInt == NetManager.Instance.LocalPlayerUID && m.dataString == "MP_SPEECH_POKE_PLAYER" && m.extraDataString == "Raw")));
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	[Fact]
	public void ARefusedJoinShowsTheJoinFailurePopup()
	{
		using (TestWorld world = new TestWorld())
		{
			// A host on .2 that takes the connection and refuses the player id.
			IPAddress hostAddress = IPAddress.Parse(s_network + "2");
			TcpListener listener = new TcpListener(hostAddress, NetManager.TCP_PORT);
			listener.Start();
			try
			{
				OpenVersus(world);
				GUIScreen_HubVersus versus = GUIScreen.Get<GUIScreen_HubVersus>();
				GameHost.Frames(10);
				GameHost.Run("tap GUIScreen_HubVersus/discoveryTransition/enterGameCodeButton");
				GameHost.Run("type GUIScreen_HubVersus/gameCodeTransition/gameCodeInput " + NetUtilsTNet.GenerateGameCode(hostAddress));
				GameHost.Run("tap GUIScreen_HubVersus/gameCodeTransition/gameCodeJoinButton");
				Assert.True(Until(listener.Pending));
				TNet.TcpProtocol host = new TNet.TcpProtocol();
				host.StartReceiving(listener.AcceptSocket());
				TNet.Buffer packet = null;
				Assert.True(Until(() => host.ReceivePacket(out packet)));
				NetMessageType type;
				object[] args;
				NetUtils.ReadPacket(packet.ToArray(), out type, out args);
				Assert.Equal(NetMessageType.NegotiateConnection, type);
				host.SendTcpPacket(NetUtils.WritePacket(NetMessageType.RejectConnection, new object[] { args[2], (byte)NetRejectConnectionReason.PlayerIDTaken }));

				Assert.True(Until(() => versus.errorMessageLabel.text == "MP_PLAYERIDTAKEN"));
				Assert.Equal("MP_FAILED_TO_JOIN_TITLE", versus.errorTitleLabel.text);
				Assert.True(NetClient.Instance.IsReadyToConnect);
				Assert.Equal(0, EngineLoop.ErrorCount);
			}
			finally
			{
				listener.Stop();
			}
		}
	}

	[Fact]
	public void AHostThatCannotStartShowsItsError()
	{
		using (TestWorld world = new TestWorld())
		{
			TcpListener taken = new TcpListener(IPAddress.Parse(HostAddress), NetManager.TCP_PORT);
			taken.Start();
			try
			{
				OpenVersus(world);
				GUIScreen_HubVersus versus = GUIScreen.Get<GUIScreen_HubVersus>();
				GameHost.Frames(10);
				GameHost.Run("tap GUIScreen_HubVersus/hostButton");

				Assert.Equal("MP_FAILED_TO_HOST_TITLE", versus.errorTitleLabel.text);
				Assert.StartsWith("Could not host a game at " + HostAddress, versus.errorMessageLabel.text);
				Assert.Equal(NetState.None, NetServer.Instance.State);
				Assert.True(NetClient.Instance.IsReadyToConnect);
			}
			finally
			{
				taken.Stop();
			}
		}
	}

	[Fact]
	public void DiscoveryListsAnnouncingHostsAndDropsOneThatLeavesOrGoesQuiet()
	{
		using (TestWorld world = new TestWorld())
		{
			OpenVersus(world);
			GUIScreen_HubVersus versus = GUIScreen.Get<GUIScreen_HubVersus>();

			// Other copies' announcers.
			string leavingAddress = s_network + "5";
			string quietAddress = s_network + "6";
			NetServerImpl_TNet leaving = Announcer(leavingAddress);
			NetServerImpl_TNet quiet = Announcer(quietAddress);
			Assert.True(Until(() => Listed(versus, leavingAddress) && Listed(versus, quietAddress)));
			Assert.Equal(NetUtilsTNet.GenerateGameCode(IPAddress.Parse(leavingAddress)), NetDiscovery.Instance.ServerList.Find(s => s.Address == leavingAddress).GameCode);

			leaving.Shutdown();
			Assert.True(Until(() => !Listed(versus, leavingAddress)));
			quiet.gameObject.SetActive(false);
			GameHost.Frames(9 * 60);
			Assert.True(Listed(versus, quietAddress));
			GameHost.Frames(2 * 60);
			Assert.False(Listed(versus, quietAddress));
			UnityEngine.Object.Destroy(quiet.gameObject);
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	[Fact]
	public void TwoCopiesFindEachOtherJoinAndStartAMatchAndTheHostsDropReachesTheOther()
	{
		string save = SaveAtTitle();
		using (Copy host = new Copy(save, HostAddress, 1))
		using (Copy joiner = new Copy(save, s_network + "2", 2))
		{
			Directory.Delete(save, true);

			// The joiner finds the host's game in its list and joins it.
			StartMatch(host, joiner, () => Assert.True(Play(() => joiner.Tapped("GUIScreen_HubVersus/discoveryTransition/serverList/serverListElement(Clone)/button"), 5, host, joiner), joiner.Output));
			Assert.True(host.Printed("multiplayer_started id=versus_mountain is_host=True player_count=2 comm_type=None"), host.Output);
			Assert.True(joiner.Printed("multiplayer_started id=versus_mountain is_host=False player_count=2 comm_type=WiFi"), joiner.Output);

			// The host's copy goes: the joiner loses the connection and is offered to reconnect.
			host.Kill();
			Assert.True(Play(() => joiner.Printed("screens: GUIScreen_Game > GUIScreen_GameNetReconnect"), 5, joiner), joiner.Output);
			Assert.True(joiner.Printed("multiplayer_disconnect reason=ConnectionLost is_host=False comm_type=WiFi"), joiner.Output);
		}
	}

	[Fact]
	public void AJoinerWhoseConnectionDropsReachesTheGameAgainFromTheReconnectScreen()
	{
		string save = SaveAtTitle();
		using (Copy host = new Copy(save, HostAddress, 1))
		using (Copy joiner = new Copy(save, s_network + "2", 2))
		using (Relay wifi = new Relay(s_network + "3", HostAddress))
		{
			Directory.Delete(save, true);
			StartMatch(host, joiner, () =>
			{
				joiner.Run("tap GUIScreen_HubVersus/discoveryTransition/enterGameCodeButton");
				joiner.Run("type GUIScreen_HubVersus/gameCodeTransition/gameCodeInput " + NetUtilsTNet.GenerateGameCode(IPAddress.Parse(s_network + "3")));
				joiner.Run("tap GUIScreen_HubVersus/gameCodeTransition/gameCodeJoinButton");
			});

			// The Wi-Fi drops for a moment: the reconnect screen connects again, and the run starts again in the match.
			wifi.Drop();
			Assert.True(Play(() => joiner.Printed("screens: GUIScreen_Game > GUIScreen_GameNetReconnect"), 5, host, joiner), joiner.Output);
			Assert.True(Play(() => joiner.Times("multiplayer_started id=versus_mountain is_host=False player_count=2 comm_type=WiFi") == 2
				&& joiner.Output.EndsWith("screens: GUIScreen_Game\n----\n"), 20, host, joiner), joiner.Output);
			Assert.False(host.Printed("GUIScreen_GameNetPodium"), host.Output);
		}
	}

	//-------------------------------------------------------------------------
	/// <summary>
	/// The Wi-Fi between a joining copy and the host, as a relay: it passes the game's packets both ways (the joiner's
	/// address in its negotiation becomes the one the host sees) and can drop every connection, as a lost signal would.
	/// </summary>
	private sealed class Relay : IDisposable
	{
		private readonly TcpListener m_listener;
		private readonly IPEndPoint m_host;
		private readonly List<TNet.TcpProtocol[]> m_links = new List<TNet.TcpProtocol[]>();
		private readonly System.Threading.Thread m_thread;
		private volatile bool m_drop;
		private volatile bool m_stop;

		public Relay(string address, string hostAddress)
		{
			m_listener = new TcpListener(IPAddress.Parse(address), NetManager.TCP_PORT);
			m_listener.Start();
			m_host = new IPEndPoint(IPAddress.Parse(hostAddress), NetManager.TCP_PORT);
			m_thread = new System.Threading.Thread(Run) { IsBackground = true };
			m_thread.Start();
		}

		public void Drop()
		{
			m_drop = true;
		}

		public void Dispose()
		{
			m_stop = true;
			m_thread.Join();
			m_listener.Stop();
		}

		private void Run()
		{
			while (!m_stop)
			{
				while (m_listener.Pending())
				{
					TNet.TcpProtocol joiner = new TNet.TcpProtocol();
					joiner.StartReceiving(m_listener.AcceptSocket());
					TNet.TcpProtocol host = new TNet.TcpProtocol();
					host.Connect(m_host);
					m_links.Add(new[] { joiner, host });
				}
				foreach (TNet.TcpProtocol[] link in m_links)
				{
					Pass(link[1], link[0]);
					Pass(link[0], link[1]);
				}
				// A link closed at one end (or dropped) is closed at both.
				m_links.RemoveAll(l =>
				{
					bool closed = m_drop || l[0].stage == TNet.TcpProtocol.Stage.NotConnected || l[1].stage == TNet.TcpProtocol.Stage.NotConnected;
					if (closed)
					{
						l[0].Disconnect();
						l[1].Disconnect();
					}
					return closed;
				});
				m_drop = false;
				System.Threading.Thread.Sleep(1);
			}
			m_links.ForEach(l => { l[0].Disconnect(); l[1].Disconnect(); });
		}

		private static void Pass(TNet.TcpProtocol from, TNet.TcpProtocol to)
		{
			TNet.Buffer packet;
			while (to.isConnected && from.ReceivePacket(out packet))
			{
				NetMessageType type;
				object[] args;
				NetUtils.ReadPacket(packet.ToArray(), out type, out args);
				if (type == NetMessageType.NegotiateConnection)
				{
					args[1] = to.localAddress;
				}
				to.SendTcpPacket(NetUtils.WritePacket(type, args));
			}
		}
	}

	//-------------------------------------------------------------------------
	/// <summary>
	/// A copy of the game as a host process of its own, on its own data folder (a copy of the given one)
	/// and net address, read line by line.
	/// </summary>
	private sealed class Copy : IDisposable
	{
		private readonly string m_dataDir = Path.Combine(Path.GetTempPath(), "game-versus-" + Guid.NewGuid().ToString("N"));
		private readonly Process m_process;
		private readonly List<string> m_lines = new List<string>();

		public Copy(string save, string address, int seed)
		{
			CopyFolder(save, m_dataDir);
			ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + typeof(GameHost).Assembly.Location + "\"")
			{
				RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false, WorkingDirectory = m_dataDir,
			};
			start.Environment["GAME_DATA_DIR"] = m_dataDir;
			start.Environment["GAME_NET_ADDRESS"] = address;
			start.Environment["GAME_RANDOM_SEED"] = seed.ToString();
			start.Environment.Remove("GAME_SERVER_URL");
			m_process = Process.Start(start);
			m_process.OutputDataReceived += (sender, e) => { lock (m_lines) { if (e.Data != null) { m_lines.Add(e.Data); } } };
			m_process.ErrorDataReceived += (sender, e) => { };
			m_process.BeginOutputReadLine();
			m_process.BeginErrorReadLine();
		}

		public bool IsRunning { get { return !m_process.HasExited; } }

		public string Output { get { lock (m_lines) { return string.Join("\n", m_lines) + "\n----\n"; } } }

		public void Run(string line)
		{
			m_process.StandardInput.WriteLine(line);
		}

		/// <summary>
		/// Whether a line ending so (or an analytics line holding it) has been printed.
		/// </summary>
		public bool Printed(string text)
		{
			return Times(text) > 0;
		}

		/// <summary>
		/// How many lines ending so (or analytics lines holding it) have been printed.
		/// </summary>
		public int Times(string text)
		{
			lock (m_lines)
			{
				return m_lines.FindAll(l => l.EndsWith(text) || (l.StartsWith("Analytics") && l.Contains(text))).Count;
			}
		}

		/// <summary>
		/// Taps the object; false if it was not there.
		/// </summary>
		public bool Tapped(string path)
		{
			int missing = Count("no active object: " + path);
			int answers = Count("screens:");
			Run("tap " + path);
			Run("screens");
			Wait(() => Count("screens:") > answers);
			return Count("no active object: " + path) == missing;
		}

		/// <summary>
		/// Runs half a second of frames and waits for them.
		/// </summary>
		public void Step()
		{
			int answers = Count("screens:");
			Run("frames 30");
			Run("screens");
			Wait(() => Count("screens:") > answers);
		}

		public void Kill()
		{
			m_process.Kill();
			m_process.WaitForExit();
		}

		public void Dispose()
		{
			if (IsRunning)
			{
				Kill();
			}
			Directory.Delete(m_dataDir, true);
		}

		// Lines starting so.
		private int Count(string start)
		{
			lock (m_lines)
			{
				return m_lines.FindAll(l => l.StartsWith(start)).Count;
			}
		}

		private void Wait(Func<bool> condition)
		{
			DateTime end = DateTime.Now.AddSeconds(10);
			while (!condition() && IsRunning && DateTime.Now < end)
			{
				System.Threading.Thread.Sleep(5);
			}
		}
	}

	/// <summary>
	/// Runs the copies side by side, half a second at a time, until the condition holds (at most the seconds).
	/// </summary>
	private static bool Play(Func<bool> condition, int seconds, params Copy[] copies)
	{
		bool holds;
		for (int i = 0; !(holds = condition()) && i < seconds * 2; i++)
		{
			System.Threading.Tasks.Parallel.ForEach(copies, c => c.Step());
		}
		return holds;
	}

	/// <summary>
	/// A data folder whose save has reached the title.
	/// </summary>
	private static string SaveAtTitle()
	{
		string save = Path.Combine(Path.GetTempPath(), "game-versus-save-" + Guid.NewGuid().ToString("N"));
		using (TestWorld world = new TestWorld(withServer: false))
		{
			world.BootToTitle();
			CopyFolder(world.DataDir, save);
		}
		return save;
	}

	/// <summary>
	/// Two copies from the title into a match: the host hosts, the joiner joins as given, picks the mission and
	/// starts the match.
	/// </summary>
	private static void StartMatch(Copy host, Copy joiner, Action join)
	{
		Copy[] both = { host, joiner };
		Assert.True(Play(() => host.Printed("screens: GUIScreen_Title") && joiner.Printed("screens: GUIScreen_Title"), 30, both), host.Output + joiner.Output);
		Array.ForEach(both, c => c.Run("tap GUIWorldHubAnchor/button"));
		Play(() => false, 1, both);
		Array.ForEach(both, c => c.Run("tap GUIScreen_Hub/versusButton"));
		Assert.True(Play(() => host.Printed("> GUIScreen_HubVersus") && joiner.Printed("> GUIScreen_HubVersus"), 5, both), host.Output + joiner.Output);
		Play(() => false, 1, both);
		host.Run("tap GUIScreen_HubVersus/hostButton");
		join();
		Assert.True(Play(() => joiner.Tapped("GUIScreen_HubVersus/lobby/missionList/missionListElement(Clone)/button"), 5, both), joiner.Output);
		joiner.Run("tap GUIScreen_HubVersus/lobby/goButton");
		Assert.True(Play(() => host.Printed("screens: GUIScreen_Game") && joiner.Printed("screens: GUIScreen_Game"), 15, both), host.Output + joiner.Output);
	}

	private static void CopyFolder(string from, string to)
	{
		Directory.CreateDirectory(to);
		foreach (string file in Directory.GetFiles(from))
		{
			File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
		}
	}

	private static string TapGo(GUIScreen_HubVersus versus)
	{
		versus.goButtonMessageLabel.text = string.Empty;
		GameHost.Run("tap GUIScreen_HubVersus/lobby/goButton");
		return versus.goButtonMessageLabel.text;
	}

	private static bool Opened<T>() where T : GUIScreen
	{
		return GUIScreenManager.CurrentScreen is T && GUIScreenManager.CurrentScreen.IsOpen;
	}

	private static bool Listed(GUIScreen_HubVersus versus, string address)
	{
		return versus.serverList.FindElement<GUIElement_HubNetLobbyServer>(e => e.Address == address) != null;
	}

	private static NetServerImpl_TNet Announcer(string address)
	{
		Environment.SetEnvironmentVariable("GAME_NET_ADDRESS", address);
		NetServerImpl_TNet announcer = new GameObject("announcer " + address).AddComponent<NetServerImpl_TNet>();
		Assert.True(announcer.Init());
		Environment.SetEnvironmentVariable("GAME_NET_ADDRESS", HostAddress);
		return announcer;
	}

	/// <summary>
	/// Boots to the title and opens the versus screen through the hub.
	/// </summary>
	private static void OpenVersus(TestWorld world)
	{
		world.BootToTitle();
		GameHost.Run("tap GUIWorldHubAnchor/button");
		GameHost.Frames(30);
		GameHost.Run("tap GUIScreen_Hub/versusButton");
		Assert.True(world.RunUntilOpen<GUIScreen_HubVersus>(5f), GameHost.Screens);
	}

	/// <summary>
	/// Steps frames, with a moment between them for the sockets, until the condition holds: at most the
	/// frames given or 3 s, whichever is longer. The raw players keep reading meanwhile.
	/// </summary>
	private static bool Until(Func<bool> condition, int frames = 300)
	{
		DateTime end = DateTime.Now.AddSeconds(3);
		bool holds;
		for (int i = 0; !(holds = condition()) && (i < frames || DateTime.Now < end); i++)
		{
			GameHost.Frames(1);
			System.Threading.Thread.Sleep(1);
			s_rawPlayers.ForEach(p => p.Poll());
		}
		return holds;
	}

	/// <summary>
	/// Hosts a match on the mountain with a raw player, and steps until its run shows; the raw player.
	/// </summary>
	private static RawPlayer StartMatch(TestWorld world)
	{
		OpenVersus(world);
		HostLobby();
		RawPlayer other = new RawPlayer(102, name: "Raw");
		other.WaitFor(NetMessageType.AcceptConnection);
		other.Send(NetMessageType.SetPlayerState, 102, (int)BlackboardPlayer.State.Ready);
		Assert.True(Until(() => NetClient.Instance.ClientBlackboard.Players.Count == 2 && NetClient.Instance.ClientBlackboard.Players.TrueForAll(p => p.state == BlackboardPlayer.State.Ready)));
		TapGo(GUIScreen.Get<GUIScreen_HubVersus>());
		Assert.True(Until(() => NetServer.Instance.ServerBlackboard.ScreenState == BlackboardScreenState.Loading, 600));
		other.Send(NetMessageType.SetPlayerState, 102, (int)BlackboardPlayer.State.Loaded);
		Assert.True(Until(() => Opened<GUIScreen_Game>(), 600), GameHost.Screens);
		return other;
	}

	private static void HostLobby()
	{
		GameHost.Frames(10);
		GameHost.Run("tap GUIScreen_HubVersus/hostButton");
		Assert.True(GameHost.FramesUntil(() => NetClient.Instance.IsConnected, 60));
		GameHost.Frames(10);
	}

	/// <summary>
	/// Another player on a TCP connection to this copy's server, negotiating as NetClient does.
	/// </summary>
	private class RawPlayer
	{
		public readonly int uid;
		private readonly TNet.TcpProtocol m_tcp = new TNet.TcpProtocol();
		private readonly List<KeyValuePair<NetMessageType, object[]>> m_received = new List<KeyValuePair<NetMessageType, object[]>>();
		private byte[] m_lastBlackboard;

		public RawPlayer(int uid, int version = NetManager.PROTOCOL_VERSION, string name = "Raw")
		{
			this.uid = uid;
			s_rawPlayers.Add(this);
			m_tcp.Connect(new IPEndPoint(IPAddress.Parse(HostAddress), NetManager.TCP_PORT));
			Assert.True(Until(() => Poll() && m_tcp.isConnected));
			Send(NetMessageType.NegotiateConnection, (byte)version, m_tcp.localAddress, uid, "{\"player_name\":\"" + name + "\",\"avatar_name\":\"avatar_female\"}");
		}

		public void Send(NetMessageType type, params object[] args)
		{
			m_tcp.SendTcpPacket(NetUtils.WritePacket(type, args));
		}

		/// <summary>
		/// The last blackboard the server sent (after taking in what has arrived).
		/// </summary>
		public Blackboard Blackboard()
		{
			Assert.True(Until(() => Poll() && m_lastBlackboard != null));
			ClientBlackboard blackboard = new GameObject("raw blackboard").AddComponent<ClientBlackboard>();
			blackboard.ApplyUpdate(m_lastBlackboard);
			UnityEngine.Object.Destroy(blackboard.gameObject);
			return blackboard;
		}

		/// <summary>
		/// Steps frames until a message of the type has come for this player; its arguments.
		/// </summary>
		public object[] WaitFor(NetMessageType type)
		{
			Predicate<KeyValuePair<NetMessageType, object[]>> match = m => m.Key == type && m.Value[0] is int && (int)m.Value[0] == uid;
			Assert.True(Until(() => Poll() && m_received.Exists(match)), "no " + type + " for " + uid);
			return m_received.Find(match).Value;
		}

		public bool Poll()
		{
			TNet.Buffer buffer;
			while (m_tcp.ReceivePacket(out buffer))
			{
				NetMessageType type;
				object[] args;
				NetUtils.ReadPacket(buffer.ToArray(), out type, out args);
				if (type == NetMessageType.BlackboardUpdate)
				{
					m_lastBlackboard = (byte[])args[0];
				}
				else
				{
					m_received.Add(new KeyValuePair<NetMessageType, object[]>(type, args));
				}
			}
			return true;
		}
	}
}
