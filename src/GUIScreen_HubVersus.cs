/*
 * Runs the versus multiplayer hub screen as a SimpleStateMachine over eight states: discovering
 * local games, entering a game code, connecting, a short lobby load, the lobby, playing, help and
 * error. Button handlers and NetClient events either ask for a state change or send requests
 * through the client blackboard. OnStateEntered, OnStateExited and OnStateUpdated do each state's
 * showing, hiding and per-frame work, and OnUpdate drives them. When this device hosts,
 * UpdateServerLobby runs the shared countdown on the server blackboard. Every device, host
 * included, builds its player list, mission selection and countdown display from the client
 * blackboard, and starts the mission once that blackboard reports it is in game. NetClient events
 * are subscribed in OnOpening and removed in OnClosing, while button and state machine handlers
 * are wired once in Awake.
 */
using System;
using System.Linq;
using UnityEngine;

public class GUIScreen_HubVersus : GUIScreen
{
	private const float NetworkStatusUpdateInterval = 1f;
	/// <summary>
	/// PlayerPrefs key for a running count of multiplayer matches; UpdateClientLobby adds one each
	/// time StartMultiplayerMission succeeds.
	/// </summary>
	private const string MultiplayerGamesPlayedPrefsKey = "mp_games_played";

	// General
	public string titleText = "Versus Games";
	[Header("General")]
	public GUITransition[] mainTransitions;		// Transitions relevent to all states
	public GUIPlayerName playerName;

	// Overlay
	public GUITransition overlayTransition;
	/// <summary>
	/// Disabled again when name editing stops or when the Discovering state is left.
	/// </summary>
	public GUIButton overlayButton;

	// Discovering
	public string wifiSpriteName = "gui_icon_bw_wifi";
	public string multiPeerSpriteName = "gui_icon_bw_multipeer";
	public GUIButton hostButton;
	public GUIButton helpButton;
	[Header("Discovery")]
	public GUITransition discoveryTransition;
	public GUIButton enterGameCodeButton;
	public Transform searchingForGamesNode;
	public GUIElementList serverList;

	// Game code
	[Header("Game Code")]
	public GUITransition gameCodeTransition;
	public GUIButton gameCodeEditButton;
	public UIInput gameCodeInput;
	public GUIButton gameCodeJoinButton;
	public GUIButton gameCodeCancelButton;

	// Connecting
	[Header("Connecting")]
	public GUITransition connectingTransition;
	public GUIButton connectingCancelButton;

	//Showing help
	[Header("Help")]
	public GUITransition[] helpTransitions;
	public UILabel helpLabel;
	/// <summary>
	/// Format string whose {0} is replaced by the current localization language code before it is
	/// opened.
	/// </summary>
	public string wifiSupportWebsiteURL = "http://support.example/wifi?lang={0}";
	public GUIButton helpShowWebsiteButton;

	// Error
	[Header("Error")]
	public GUITransition errorTransition;
	public UILabel errorTitleLabel;
	public UILabel errorMessageLabel;
	/// <summary>
	/// ShowError plays one of these, picked at random, on each call.
	/// </summary>
	public Sound[] errorSounds;

	// Net addresses
	[Header("Net addresses")]
	public GUIElementList netAddressList;
	public UILabel wifiSsidLabel;
	/// <summary>
	/// Localization term shown when NetManager returns no SSID.
	/// </summary>
	public string disconnectedWifiText = "MP_COULD_NOT_DETECT_WIFI_SSID";

	// Lobby
	[Header("Lobby")]
	public GUITransition[] lobbyTransitions;
	public GUIElementList playerList;
	public GUIElementList missionList;
	public float countdownDuration = 3.0f;
	public Sound countdownBeepSound;
	public Sound countdownCancelSound;
	private NetDiscoveryServer m_discoveryServerInfo;
	/// <summary>
	/// Set just before a connection attempt, either from the parsed game code or from the clicked
	/// server's GameCode.
	/// </summary>
	private string m_lastGameCode;
	/// <summary>
	/// Reset on entering Connecting, so the connection delay comment is spoken at most once per
	/// attempt.
	/// </summary>
	private bool m_hasCommentedOnConnectionDelay;
	// Common
	private bool m_isHost;
	// Pool
	private bool m_isPokeMuted;
	/// <summary>
	/// Each poke adds 1 and every lobby frame takes away Time.deltaTime. Once it reaches
	/// pokeSpamLimit, pokes are muted until it decays to 0. With a limit of 12, the timer reaches
	/// the limit after roughly twelve rapid pokes, and the mute then lasts about 12 seconds.
	/// </summary>
	private float m_pokeSpamTimer;
	// Missions
	private int m_lobbyMissionFrameWait;
	/// <summary>
	/// Mission whose list button is currently highlighted. It is cleared on entering Lobby so that
	/// the first blackboard update highlights one.
	/// </summary>
	private Mission_Multiplayer m_currentMission;
	/// <summary>
	/// Read only by the host fallback in UpdateMission. It is kept there if it is still unlocked.
	/// </summary>
	private Mission_Multiplayer m_lastMission;
	// Countdown
	private bool m_countdownActive;
	private bool m_startingGame;
	/// <summary>
	/// Time.time at which the host saw the blackboard enter Countdown; UpdateServerLobby measures
	/// the countdown from this.
	/// </summary>
	private float m_countdownStartTime;

	// Lobby with game code
	[Header("Lobby game code & comm type")]
	public UISprite commTypeSprite;

	public UILabel gameCodeLabel;

	// Lobby mission
	[Header("Lobby Mission")]
	public GUITransition missionTransition;
	public UIWidget missionContainer;

	//Lobby "Go" button 
	[Header("Lobby Go Button")]
	public GUIButton goButton;
	public GUITransition goButtonMessageTransition;
	public UILabel goButtonMessageLabel;

	public GUITransition countdownTransition;
	public UILabel countdownLabel;
	public string goButtonMessageMissionLockedText = "MP_MISSION_IS_LOCKED";
	public string goButtonMessageNeedPlayersText = "MP_NOT_ENOUGH_PLAYERS";
	public string goButtonMessagePlayersNotReadyText = "MP_NOT_ALL_READY";

	// Comments
	[Header("Commentary and speech")]
	public CommentMessageBag connectingDelayMessageBag;
	public CommentMessageBag spamMessageBag;
	public float connectingDelayCommentTime = 5.0f;
	public float pokeSpamLimit = 12.0f;
	public SpeechBag speechOnJoin;
	public SpeechBag speechOnBored;
	public SpeechBag speechOnStartCountdown;
	public SpeechBag speechOnCancelCountdown;
	public SpeechBag speechOnCountdownStopped;
	public SpeechBag speechOnPokeSelf;
	public SpeechBag speechOnPokePlayer;

	// Camera animation
	[Header("Camera")]
	public CameraTargetSettings cameraTargetSettings;
	public GoEaseType cameraEaseType = GoEaseType.Linear50;
	public float cameraEaseDuration = 0.5f;

	// States
	private int m_lastCountdown = -1;

	// Popup strings
	[Serializable]
	public class PopupText
	{
		public string title;
		public string message;
	}

	//WiFi help popup sections
	[Serializable]
	public class Tab
	{
		public GUIButton button;
		public GUITransition transition;
		public Action Selected;
	}

	//Description/info page
	[Serializable]
	public class InfoTab : Tab
	{
		public UILabel descriptionLabel;
	}

	//Settings page
	[Serializable]
	public class SettingsTab : Tab
	{
		public GUIButton powerupsButton;
	}

	[Header("String Tables")]
	public PopupText popupTextFailedToHost;
	public PopupText popupTextFailedToJoin;

	private enum State
	{
		Discovering,
		EnteringGameCode,
		Connecting,
		LoadingLobby,
		Lobby,
		Playing,
		ShowingHelp,
		Error
	}

	/// <summary>
	/// SetState runs the exit handler of the old state and then the enter handler of the new one;
	/// UpdateState, called from OnUpdate, raises StateUpdated each frame.
	/// </summary>
	private SimpleStateMachine<State> m_stateMachine = new SimpleStateMachine<State>();

	public override bool UpdateCameraTarget(float deltaTime, float elapsedTime, CameraTarget initialTarget, ref CameraTarget currentTarget)
	{
		// While the hub screen is not in the stack, returning false leaves the camera target
		// untouched.
		if (!GUIScreenManager.IsScreenInStack(GUIScreen.Get<GUIScreen_Hub>()))
		{
			return false;
		}

		currentTarget.Copy(initialTarget);
		currentTarget.pos = Mission.Instance.StartPos;
		// The ease duration has a floor of 0.1, so a zero or negative cameraEaseDuration still
		// eases over 0.1 seconds.
		currentTarget.EaseToSettings(cameraTargetSettings, cameraEaseType, elapsedTime,
			Mathf.Max(0.1f, cameraEaseDuration));

		return true;
	}

	/// <summary>
	/// True only when the server is idle (NetState.None) and the client is ready to connect. This
	/// gates hosting, joining by code, the server list refresh and clicks on discovered servers.
	/// </summary>
	private bool CanEnterMultiplayerGame()
	{
		return Singleton<NetServer>.Instance.State == NetState.None &&
			Singleton<NetClient>.Instance.IsReadyToConnect;
	}

	/// <summary>
	/// Makes netAddressList match the current local addresses, then shows the WiFi SSID or a
	/// localized fallback.
	/// </summary>
	private void UpdateWifiHelpStatus()
	{
		var addresses = NetUtilsTNet.LocalAddresses;
		foreach (var addr in addresses)
		{
			// An existing element is reused when its IP matches; otherwise a new one is added.
			var elem = netAddressList.FindElement<GUIElement_NetAddress>(e => e.IP.Equals(addr.address)) ??
				netAddressList.AddElement<GUIElement_NetAddress>();
			elem.IP = addr.address;
		}

		// Runs after the add pass and removes entries whose IP is no longer a local address, so
		// the list ends up mirroring the addresses exactly.
		netAddressList.RemoveAllElements<GUIElement_NetAddress>(e => addresses.Find(a => e.IP.Equals(a.address)) == null);
		netAddressList.UpdateElementPositions();

		var wifiSsid = NetManager.GetWiFiSSID();
		wifiSsidLabel.text = string.IsNullOrEmpty(wifiSsid) ? GUIUtils.GetTermTranslation(disconnectedWifiText) : wifiSsid;
	}

	private void ShowError(string title, string message)
	{
		discoveryTransition.Hide();
		errorTransition.Show();

		GUIUtils.SetTerm(errorTitleLabel, title);
		GUIUtils.SetTerm(errorMessageLabel, message);
		SoundManager.Instance.PlayRandomSound(errorSounds, SoundGroup.UI);

		// Changing state runs the current state's exit handler; coming from Connecting, for
		// example, this hides the connecting panel.
		m_stateMachine.SetState(State.Error);
	}

	//
	// Player name
	//

	private void OnPlayerNameEditStarted()
	{
	}

	private void OnPlayerNameEditStopped()
	{
		overlayTransition.Hide();
		overlayButton.IsDisabled = true;
	}

	//Help buttons call up to open the appropriate tab
	private void OnHelpButtonClicked(GUIButton button)
	{
		// Help opens only from Discovering; clicks in any other state are ignored.
		if (m_stateMachine.State == State.Discovering)
		{
			m_stateMachine.SetState(State.ShowingHelp);
		}
	}

	private void OnShowWebsiteButtonClicked(GUIButton button)
	{
		Application.OpenURL(string.Format(wifiSupportWebsiteURL, I2.Loc.LocalizationManager.CurrentLanguageCode));
	}

	//
	// Discovering
	//
	private void OnHostButtonClicked(GUIButton button)
	{
		// Ignored outside Discovering, while the screen manager is blocked, or while a client or
		// server is still busy.
		if (m_stateMachine.State != State.Discovering || GUIScreenManager.IsBlocked || !CanEnterMultiplayerGame())
		{
			return;
		}

		playerName.StopEditing();
		// OnStateExited skips its own discovery shutdown when the next state is Connecting, so on
		// the hosting path discovery is stopped here instead.
		Singleton<NetDiscovery>.Instance.Shutdown();

		if (Singleton<NetServer>.Instance.Init())
		{
			m_stateMachine.SetState(State.Connecting);
		}
		else
		{
			// Uses the server's own error text when it has one, and otherwise the default popup
			// message.
			ShowError(popupTextFailedToHost.title, string.IsNullOrEmpty(Singleton<NetServer>.Instance.ErrorMessage)
				? popupTextFailedToHost.message
				: Singleton<NetServer>.Instance.ErrorMessage);
		}
	}

	private void OnEnterGameCodeButtonClicked(GUIButton button)
	{
		if (m_stateMachine.State == State.Discovering)
		{
			m_stateMachine.SetState(State.EnteringGameCode);
		}
	}

	//
	// Game Code
	//
	private void OnGameCodeButtonClicked(GUIButton button)
	{
		if (m_stateMachine.State == State.EnteringGameCode)
		{
			// One handler serves three buttons and tells them apart by reference.
			if (button == gameCodeEditButton)
			{
				gameCodeInput.isSelected = true;
			}
			else if (button == gameCodeJoinButton)
			{
				JoinRoomWithCode();
			}
			else if (button == gameCodeCancelButton)
			{
				m_stateMachine.SetState(State.Discovering);
			}
		}
	}
	/// <summary>
	/// Join Room With Code
	/// </summary>
	public void JoinRoomWithCode()
	{
		// An empty code, or a network that is not ready, does nothing. A code that is not an
		// integer also does nothing, as does one whose host lookup fails. The move to Connecting
		// comes from the client's Connecting event, not from this method.
		if (string.IsNullOrEmpty(gameCodeInput.value) ||
				!CanEnterMultiplayerGame())
		{
			return;
		}

		int gameCode;
		if (int.TryParse(gameCodeInput.value, out gameCode))
		{
			// Round-tripping through int normalizes the text; "0042" is stored and looked up as
			// "42".
			m_lastGameCode = gameCode.ToString();
			var host = NetUtilsTNet.LookupGameCode(m_lastGameCode);
			if (host != null)
			{
				// manual connect, use WiFi
				Singleton<NetClient>.Instance.Connect(host.ToString(), NetCommType.WiFi);
			}
		}
	}

	//
	// Connecting
	//
	private void OnConnectingCancelClicked(GUIButton button)
	{
		if (m_stateMachine.State == State.Connecting)
		{
			CancelConnect();
		}
	}

	/// <summary>
	/// Acts only in Connecting. It shuts down both client and server because this device may have
	/// started a server by hosting, and then returns to Discovering.
	/// </summary>
	private void CancelConnect()
	{
		if (m_stateMachine.State == State.Connecting)
		{
			Singleton<NetClient>.Instance.Disconnect();
			Singleton<NetServer>.Instance.Shutdown();
			m_stateMachine.SetState(State.Discovering);
		}
	}

	//
	// Discovering
	//
	private void UpdateServerList()
	{
		// Does nothing while a connection or server is active, so the list stays as it was.
		if (!CanEnterMultiplayerGame())
		{
			return;
		}
		// Add new
		foreach (var server in Singleton<NetDiscovery>.Instance.ServerList)
		{
			// Elements are matched to discovered servers by Address; new servers get an element
			// and a click subscription.
			var elem = serverList.FindElement<GUIElement_HubNetLobbyServer>(s => s.Address == server.Address);
			if (elem == null)
			{
				elem = serverList.AddElement<GUIElement_HubNetLobbyServer>();
				elem.button.Clicked += OnServerClicked;
				elem.Setup(server);
			}
		}

		// Remove old
		for (var i = 0; i < serverList.ElementCount;)
		{
			var elem = serverList.GetElementAt<GUIElement_HubNetLobbyServer>(i);
			var server = Singleton<NetDiscovery>.Instance.ServerList.Find(s => s.Address == elem.Address);
			if (server == null)
			{
				// The click handler is unsubscribed before removal, mirroring the subscription
				// made when the element was added.
				elem.button.Clicked -= OnServerClicked;
				serverList.RemoveElementAt(i);
			}
			else
			{
				++i;
			}
		}

		serverList.UpdateElementPositions();

		// Places the searching indicator just past the last server entry, using the list's
		// accumulated size.
		searchingForGamesNode.localPosition = serverList.transform.localPosition +
			(Vector3)serverList.AccumulatedSizeOffset;
	}

	/// <summary>
	/// Multipeer gets its own sprite; WiFi and any other value fall back to the WiFi sprite.
	/// </summary>
	private string GetCommTypeSpriteName(NetCommType commType)
	{
		switch (commType)
		{
			case NetCommType.Multipeer:
				return multiPeerSpriteName;
			case NetCommType.WiFi:
			default:
				return wifiSpriteName;
		}
	}

	private void OnClientConnecting(string address, NetCommType commType)
	{
		// Joining by code or by server click reaches Connecting through this event.
		m_stateMachine.SetState(State.Connecting);
	}

	//
	// Client
	//
	private void OnClientReady()
	{
		m_stateMachine.SetState(State.LoadingLobby);
	}

	/// <summary>
	/// In Connecting, any reason other than Requested disconnects and shows the failed-to-join
	/// title, with the network message or the default text. A Requested disconnect is left alone
	/// because CancelConnect and OnBack change state themselves. In Lobby, a requested disconnect,
	/// or a host seeing its own server shut down, quietly returns to Discovering; any other reason
	/// shows the network error. Other states ignore disconnects.
	/// </summary>
	private void OnClientDisconnected(NetDisconnectReason reason)
	{
		switch (m_stateMachine.State)
		{
			case State.Connecting:
				if (reason != NetDisconnectReason.Requested)
				{
					Singleton<NetClient>.Instance.Disconnect();
					string title, message;
					NetManager.GetNetPopupStrings(reason, out title, out message);
					ShowError(popupTextFailedToJoin.title, string.IsNullOrEmpty(message) ? popupTextFailedToJoin.message : message);
				}
				break;

			case State.Lobby:
				if (reason == NetDisconnectReason.Requested ||
					(m_isHost && reason == NetDisconnectReason.ServerShutdown) /* don't show error when host shuts down */)
				{
					m_stateMachine.SetState(State.Discovering);
				}
				else
				{
					Singleton<NetClient>.Instance.Disconnect();
					string title, message;
					NetManager.GetNetPopupStrings(reason, out title, out message);
					ShowError(title, message);
				}
				break;
		}
	}
	/// <summary>
	/// Does work only in Lobby. The mission is always refreshed. In game, the countdown is held at
	/// 0 and the player list is not touched. Otherwise players are refreshed and the countdown
	/// shows the blackboard value, or -1 when the blackboard is not counting down.
	/// </summary>
	void OnClientBlackboardUpdated(ClientBlackboard clientBlackboard)
	{
		if (m_stateMachine.State == State.Lobby)
		{
			// Mission
			UpdateMission();

			if (clientBlackboard.IsInGame)
			{
				UpdateCountdown(clientBlackboard, 0);
			}
			else
			{
				// Player list
				UpdatePlayers(clientBlackboard);

				// Countdown
				if (clientBlackboard.ScreenState == BlackboardScreenState.Countdown)
				{
					UpdateCountdown(clientBlackboard, clientBlackboard.Countdown);
				}
				else
				{
					UpdateCountdown(clientBlackboard, -1);
				}
			}
		}
	}
	void OnClientBlackboardMessageReceived(BlackboardMessage message)
	{
		// Only speech messages received in the lobby are shown, as a bubble over the matching
		// player slot.
		if (m_stateMachine.State != State.Lobby)
		{
			return;
		}
		if (message.type == BlackboardMessageType.Speech)
		{
			ShowSpeechBubble(message.dataInt, message.dataString, message.extraDataString);
		}
	}

	/// <summary>
	/// Keeps exactly four slots. Negotiated players are added or refreshed, stale ones are removed,
	/// and the slots are sorted, trimmed to four and padded with empty slots that have PlayerUID 0.
	/// With two players you get two filled slots and two empties; with five, the last one in sort
	/// order is dropped.
	/// </summary>
	private void UpdatePlayers(ClientBlackboard clientBlackboard)
	{
		var players = clientBlackboard.Players;
		foreach (var player in players)
		{
			if (player.IsNegotiationComplete)
			{
				var elem = playerList.FindElement<GUIElement_HubNetLobbyPlayer>(p => p.PlayerUID == player.uid);
				if (!elem)
				{
					elem = playerList.AddElement<GUIElement_HubNetLobbyPlayer>();
					elem.PlayerUID = player.uid;
					elem.button.Clicked = OnPlayerClicked;
				}

				elem.avatarSprite.spriteName = player.GetAvatarIconName();
				elem.PlayerName = player.displayName;
				elem.UpdateColours(player);
				// A slot shows waiting only for a connected player who has not reported Ready.
				elem.IsWaiting = (player.connectionState == BlackboardPlayer.ConnectionState.Connected &&
					player.state == BlackboardPlayer.State.NotReady);
				elem.UpdatePingState(player);

				// store the player in the friend list if we don't have them already
				SaveGameManager.AddFriend(player.onlinePlayerId, player.displayName);
			}
		}

		// Remove old ones
		playerList.RemoveAllElements<GUIElement_HubNetLobbyPlayer>(p => players.Find(player => player.uid == p.PlayerUID)
			== null && p.PlayerUID != 0);

		// Sort
		playerList.SortElements<GUIElement_HubNetLobbyPlayer>((a, b) =>
		{
			// Empty elements to the end
			if (a.PlayerUID != 0 && b.PlayerUID == 0)
			{
				return -1;
			}
			else if (a.PlayerUID == 0 && b.PlayerUID != 0)
			{
				return 1;
			}
			else if (a.PlayerUID == 0 && b.PlayerUID == 0) // Two empty elements - no change
			{
				return 0;
			}

			// Local player to the top
			var order = b.IsLocalPlayer.CompareTo(a.IsLocalPlayer);
			if (order == 0)
			{
				// Then by name
				order = a.PlayerName.CompareTo(b.PlayerName);
				if (order == 0)
				{
					// Then by uid
					order = a.PlayerUID.CompareTo(b.PlayerUID);
				}
			}
			return order;
		});

		// Too many?
		while (playerList.ElementCount > 4)
		{
			playerList.RemoveElementAt(playerList.ElementCount - 1);
		}

		// Not enough?
		for (var i = playerList.ElementCount; i < 4; ++i)
		{
			var elem = playerList.AddElement<GUIElement_HubNetLobbyPlayer>();
			elem.PlayerUID = 0;
			elem.IsWaiting = false;
			elem.UpdateColours(null);
			elem.UpdatePingState(null);
		}

		playerList.UpdateElementPositions();
	}

	/// <summary>
	/// Reacts only when the value changes. Going from -1 to 3, 2, 1, 0 speaks the start line once
	/// and beeps four times. Dropping back to -1 speaks the cancel line if the local player
	/// cancelled, or the stopped line otherwise, then restarts bored speech and hides the counter.
	/// </summary>
	private void UpdateCountdown(ClientBlackboard clientBlackboard,
		int countdown)
	{
		if (countdown != m_lastCountdown)
		{
			if (countdown >= 0)
			{
				if (m_lastCountdown == -1)
				{
					speechOnStartCountdown.Speak();
					// just in case
					speechOnBored.CancelSpeak();
					speechOnCountdownStopped.CancelSpeak();
				}
				SoundManager.Instance.PlaySound(countdownBeepSound, SoundGroup.UI);

				countdownLabel.text = countdown.ToString();
				countdownTransition.Show();
				goButtonMessageTransition.Hide();
				goButton.IsSelected = true;	//Hides game start button while counting down to start game
				GUIPiece.Get<GUIPiece_Commentator>().Hide();

			}
			else
			{
				if (clientBlackboard.CountdownCancelPlayerUID ==
					clientBlackboard.GetLocalPlayer().uid)
				{
					speechOnCancelCountdown.Speak();
				}
				else
				{
					speechOnCountdownStopped.Speak();
				}
				speechOnBored.Speak();
				SoundManager.Instance.PlaySound(countdownCancelSound, SoundGroup.UI);

				countdownTransition.Hide();
				goButton.IsSelected = false;	//Shows game start button again
			}
			m_lastCountdown = countdown;
		}
	}

	private void UpdateMission()
	{
		var clientBlackboard = Singleton<NetClient>.Instance.ClientBlackboard;
		// The blackboard's MissionName is compared with each mission's MissionId.
		var mission = Singleton<MissionManager>.Instance.multiplayerMissions.Find(m => m.MissionId == clientBlackboard.MissionName);
		if (mission)
		{
			if (mission != m_currentMission)
			{
				// The previous highlight is cleared before the new mission's button becomes a
				// selected sticky toggle.
				if (m_currentMission)
				{
					var elem = missionList.FindElement<GUIElement_HubNetLobbyMission>(m => m.Mission == m_currentMission);
					elem.button.IsSelected = false;
					elem.button.toggleMode = GUIButton.ToggleMode.None;
				}

				m_currentMission = mission;
				if (m_currentMission)
				{
					var elem = missionList.FindElement<GUIElement_HubNetLobbyMission>(m => m.Mission == m_currentMission);
					elem.button.IsSelected = true;
					elem.button.toggleMode = GUIButton.ToggleMode.StickyToggle;
				}
			}
		}
		else if (m_isHost)
		{
			mission = m_lastMission;
			if (!mission || (!mission.Unlocked && !Singleton<NetClient>.Instance.UnlockedMissions.Contains(mission.name)))
			{
				mission = null;
			}
			if (!mission)
			{
				mission = Singleton<MissionManager>.Instance.multiplayerMissions.Find(m =>
					Singleton<NetClient>.Instance.UnlockedMissions.Contains(m.MissionId));
				if (!mission)
				{
					mission = Singleton<MissionManager>.Instance.multiplayerMissions[0];
				}
			}
			clientBlackboard.SetMission(mission.name);
		}
	}

	private void ShowSpeechBubble(int playerUID, string speechText, string speechParameter)
	{
		var elem = playerList.FindElement<GUIElement_HubNetLobbyPlayer>(p => p.PlayerUID == playerUID);
		// Nothing is shown when no slot has that uid.
		if (elem)
		{
			elem.GetComponent<GUISpeechBubble>().ShowSpeech(speechText, speechParameter);
		}
	}

	//
	// Lobby
	//
	private void InitialiseServerLobby()
	{
		// Returns the server blackboard to the lobby screen state, drops players who disconnected,
		// and turns powerups on.
		var serverBlackboard = Singleton<NetServer>.Instance.ServerBlackboard;
		serverBlackboard.SetScreenState(BlackboardScreenState.Lobby);
		serverBlackboard.RemoveDisconnectedPlayers();

		var enablePowerup = true;
		serverBlackboard.SetEnablePowerups(enablePowerup);
	}

	/// <summary>
	/// Host only, once per lobby frame, and inert once m_startingGame is set. Entering Countdown
	/// starts the timer. Leaving Countdown while the timer runs resets the count to 0 and returns
	/// to the lobby state.
	/// </summary>
	private void UpdateServerLobby()
	{
		var serverBlackboard = Singleton<NetServer>.Instance.ServerBlackboard;
		if (!m_startingGame)
		{
			var playerCount = 0;
			foreach (var player in serverBlackboard.Players)
			{
				if (player.connectionState == BlackboardPlayer.ConnectionState.Connected)
				{
					++playerCount;
				}
			}

			if (serverBlackboard.ScreenState == BlackboardScreenState.Countdown)
			{
				if (!m_countdownActive)
				{
					// Start the countdown
					m_countdownActive = true;
					m_countdownStartTime = Time.time;
				}
			}
			else if (m_countdownActive)
			{
				// Countdown got cancelled - switch back to lobby state
				m_countdownActive = false;
				serverBlackboard.SetCountdown(0);
				serverBlackboard.SetScreenState(BlackboardScreenState.Lobby);
			}

			if (m_countdownActive)
			{
				// This allows us to accurately count down to 0 (e.g. if the last call
				// to this method was 0.9999 seconds, it should still set 0 rather than 1)
				var timeRemaining = Mathf.Max(0, Mathf.CeilToInt(countdownDuration - (Time.time - m_countdownStartTime)));
				serverBlackboard.SetCountdown(timeRemaining);

				// If we have finished the countdown, start the game!
				if (timeRemaining == 0)
				{
					// Looks the mission up by name, the same field UpdateMission writes through
					// SetMission.
					var mission = Singleton<MissionManager>.Instance.multiplayerMissions.Find(m => m.name == serverBlackboard.MissionName);
					serverBlackboard.PrepareForNewGame(mission);
					serverBlackboard.SetScreenState(BlackboardScreenState.Loading);
					serverBlackboard.SetAllPlayerStates(BlackboardPlayer.State.Loading);
					serverBlackboard.RemoveDisconnectedPlayers();
					m_startingGame = true;
				}
			}
		}
	}

	private void UpdateClientLobby()
	{
		var clientBlackboard = Singleton<NetClient>.Instance.ClientBlackboard;
		// A match starts only when the client blackboard says it is in game, no transition is
		// playing and no mission is loading. The played-games counter goes up only once
		// StartMultiplayerMission has started the match.
		if (!IsTransitioning && clientBlackboard.IsInGame &&
			!Singleton<MissionManager>.Instance.IsLoadingMission)
		{
			// If StartMultiplayerMission fails, the state stays Lobby and the start is tried again
			// on the next frame.
			if (Singleton<MissionManager>.Instance.StartMultiplayerMission(clientBlackboard.MissionName))
			{
				// Track the number of games players.
				int gameCount = PlayerPrefs.GetInt(MultiplayerGamesPlayedPrefsKey, 0);
				PlayerPrefs.SetInt(MultiplayerGamesPlayedPrefsKey, gameCount + 1);

				m_stateMachine.SetState(State.Playing);
			}
		}
		else
		{
			// The Go button is enabled only while all three checks pass; otherwise
			// OnGoButtonClicked explains which one failed.
			if (IsMissionUnlocked() && HasEnoughMultiplayerPlayers() && AreAllMultiplayerPlayersReady())
			{
				goButton.IsDisabled = false;
				goButtonMessageTransition.Hide();
			}
			else
			{
				goButton.IsDisabled = true;
			}
			// Clamped at 0, so idle time does not build up credit for later pokes.
			m_pokeSpamTimer = Mathf.Max(0, m_pokeSpamTimer - Time.deltaTime);
			if (m_isPokeMuted && m_pokeSpamTimer <= 0)
			{
				m_isPokeMuted = false;
			}
		}
	}
	private void OnServerClicked(GUIButton button)
	{
		if (!CanEnterMultiplayerGame())
		{
			return;
		}
		// The clicked element is found by its button. Its server is looked up again by address,
		// and the click is ignored if discovery has since dropped that server.
		var elem = serverList.FindElement<GUIElement_HubNetLobbyServer>(s => s.button == button);
		var server = Singleton<NetDiscovery>.Instance.ServerList.Find(s => s.Address == elem.Address);
		if (server == null)
		{
			return;
		}
		m_lastGameCode = server.GameCode;
		Singleton<NetClient>.Instance.Connect(server.Address, server.CommType);
	}
	private void OnMissionClicked(GUIButton button)
	{
		var elem = missionList.FindElement<GUIElement_HubNetLobbyMission>(m => m.button == button);
		var clientBlackboard = Singleton<NetClient>.Instance.ClientBlackboard;
		// Only writes the choice to the blackboard; UpdateMission moves the highlight when the
		// update comes back.
		clientBlackboard.SetMission(elem.Mission.MissionId);
	}
	private void OnPlayerClicked(GUIButton button)
	{
		if (m_stateMachine.State != State.Lobby)
		{
			return;
		}
		// Pokes are blocked during the countdown, while muted, and when not connected.
		if (Singleton<NetClient>.Instance.ClientBlackboard.ScreenState != BlackboardScreenState.Countdown && !m_isPokeMuted && Singleton<NetClient>.Instance.IsConnected)
		{
			var elem = playerList.FindElement<GUIElement_HubNetLobbyPlayer>(p => p.button == button);
			if (elem)
			{
				// The speech line depends on whether the clicked slot is the local player; the
				// clicked name is sent as the speech parameter.
				var speechText = elem.IsLocalPlayer ? speechOnPokeSelf.ServerGetSpeechLine() :
					speechOnPokePlayer.ServerGetSpeechLine();

				Singleton<NetClient>.Instance.ClientBlackboard.SendSpeech(0,
					speechText,
					elem.nameLabel.text);

				// Cancel bored speech if speaking
				if (speechOnBored.IsSpeaking)
				{
					// A bored line that is already playing is cancelled and started again.
					speechOnBored.CancelSpeak();

					speechOnBored.Speak();
				}

				// Each poke adds one to the spam timer; reaching the limit speaks a spam comment
				// and mutes further pokes.
				if (++m_pokeSpamTimer >= pokeSpamLimit)
				{
					spamMessageBag.Speak();
					m_isPokeMuted = true;
				}
			}
		}
	}
	private bool IsMissionUnlocked()
	{
		var missionName = Singleton<NetClient>.Instance.ClientBlackboard.MissionName;
		return Singleton<NetClient>.Instance.UnlockedMissions.Contains(missionName);
	}

	private bool HasEnoughMultiplayerPlayers()
	{
		if (!Singleton<NetClient>.Instance)
		{
			return false;
		}
		// Counts every blackboard player whatever their connection state; at least two are needed.
		return (Singleton<NetClient>.Instance.ClientBlackboard.Players.Count > 1);
	}

	private bool AreAllMultiplayerPlayersReady()
	{
		if (!Singleton<NetClient>.Instance)
		{
			return false;
		}
		// Players whose connection is Lost do not block the start; an empty list passes.
		return Singleton<NetClient>.Instance.ClientBlackboard.Players.TrueForAll(p =>
			p.connectionState == BlackboardPlayer.ConnectionState.Lost ||
			p.state == BlackboardPlayer.State.Ready);
	}
	private void OnGoButtonClicked(GUIButton button)
	{
		if (m_stateMachine.State != State.Lobby)
		{
			return;
		}

		var clientBlackboard = Singleton<NetClient>.Instance.ClientBlackboard;
		// During the countdown the Go button acts as cancel. In the lobby it either shows the
		// first failing reason, in the order locked, not enough players, not ready, or requests
		// the start.
		if (clientBlackboard.ScreenState == BlackboardScreenState.Countdown)
		{
			Singleton<NetClient>.Instance.ClientBlackboard.CancelStartGame();
		}
		else if (clientBlackboard.ScreenState == BlackboardScreenState.Lobby)
		{
			if (IsMissionUnlocked() == false)
			{
				goButtonMessageTransition.Show();
				// The locked message is filled in with the translated display name of the current
				// mission's requirement item.
				GUIUtils.SetTerm(goButtonMessageLabel, goButtonMessageMissionLockedText, GUIUtils.GetTermTranslation(m_currentMission.requirements.item.displayName));
			}
			else if (HasEnoughMultiplayerPlayers() == false)
			{
				goButtonMessageTransition.Show();
				GUIUtils.SetTerm(goButtonMessageLabel, goButtonMessageNeedPlayersText);
			}
			else if (AreAllMultiplayerPlayersReady() == false)
			{
				goButtonMessageTransition.Show();
				GUIUtils.SetTerm(goButtonMessageLabel, goButtonMessagePlayersNotReadyText);
			}
			else
			{
				// Selecting the button hides it while the start request is pending.
				button.IsSelected = true;
				Singleton<NetClient>.Instance.ClientBlackboard.RequestStartGame();
			}
		}
	}

	//
	// State machine
	//
	private void OnStateEntered(State state)
	{
		switch (state)
		{
			case State.Discovering:
				GUITransitionUtils.ShowAll(mainTransitions);
				discoveryTransition.Show();
				// Discovery is started again on every entry to Discovering.
				Singleton<NetDiscovery>.Instance.Init();
				break;

			case State.EnteringGameCode:
				gameCodeTransition.Show();

				// Select the game code input by default, unless the user is typing somewhere else
				if (gameCodeInput.text == string.Empty)
				{
					UICamera.selectedObject = gameCodeInput.gameObject;
				}
				break;

			case State.ShowingHelp:
				GUITransitionUtils.ShowAll(helpTransitions);
				UpdateWifiHelpStatus();
				break;

			case State.Connecting:
				m_hasCommentedOnConnectionDelay = false;
				discoveryTransition.Hide();
				connectingTransition.Show();
				break;

			// Builds the mission list once, on the first entry, and reuses it after that. Every
			// element is reset to unlocked, unselected and non-toggling. Lobby transitions are
			// activated here but shown only in Lobby.
			case State.LoadingLobby:
				m_lobbyMissionFrameWait = 0;
				if (missionList.ElementCount == 0)
				{
					foreach (var mission in Singleton<MissionManager>.Instance.multiplayerMissions)
					{
						var elem = missionList.AddElement<GUIElement_HubNetLobbyMission>();
						elem.Mission = mission;
						elem.button.Clicked += OnMissionClicked;
						elem.button.navigation.down = goButton.gameObject;
					}
					missionList.UpdateElementPositions();
				}
				for (int i = 0; i < missionList.ElementCount; ++i)
				{
					var elem = missionList.GetElementAt<GUIElement_HubNetLobbyMission>(i);
					elem.IsLocked = false;
					elem.UpdateName();
					elem.button.IsSelected = false;
					elem.button.toggleMode = GUIButton.ToggleMode.None;
				}

				GUITransitionUtils.SetActiveAll(lobbyTransitions, true);
				break;

			case State.Lobby:
				GUITransitionUtils.ShowAll(lobbyTransitions);
				discoveryTransition.Hide();

				// The slots are cleared so that the immediate blackboard update below rebuilds
				// them, placeholders included.
				playerList.ClearElements();

				m_pokeSpamTimer = 0;
				m_isPokeMuted = false;
				m_countdownActive = false;
				// Starting at -1 means the initial -1 countdown from the blackboard update plays
				// no cancel sound or speech.
				m_lastCountdown = -1;
				m_startingGame = false;

				goButton.IsSelected = false;	//Having this set to false will make the Go/Ready button permanently visible
				goButtonMessageTransition.Hide();

				m_isHost = Singleton<NetServer>.Instance.IsHosting;

				//Pull up stuff from the server.
				if (m_isHost)
				{
					InitialiseServerLobby();
					commTypeSprite.spriteName = GetCommTypeSpriteName(Singleton<NetServer>.Instance.FirstCommType);
				}
				//Pull stuff from the client
				else
				{
					commTypeSprite.spriteName = GetCommTypeSpriteName(Singleton<NetClient>.Instance.CommType);
				}

				gameCodeLabel.text = Singleton<NetClient>.Instance.GameCode;

				m_currentMission = null;
				// Runs the blackboard update at once, so players, mission and countdown are filled
				// in before the next network update arrives.
				OnClientBlackboardUpdated(Singleton<NetClient>.Instance.ClientBlackboard);

				// Marks the local player Ready on arrival; AreAllMultiplayerPlayersReady relies on
				// these states.
				Singleton<NetClient>.Instance.ClientBlackboard.SetPlayerState(BlackboardPlayer.State.Ready);

				// Comments
				if (Singleton<NetClient>.Instance.ClientBlackboard.Players.Count > 1)
				{
					speechOnJoin.Speak();
				}
				speechOnBored.Speak();

				Singleton<NetDiscovery>.Instance.Shutdown();
				break;

			case State.Error:
				errorTransition.Show();
				break;
		}
	}

	private void OnStateExited(State state, State nextState)
	{
		switch (state)
		{
			case State.Discovering:
				playerName.StopEditing();
				overlayTransition.Hide();
				overlayButton.IsDisabled = true;
				GUITransitionUtils.HideAll(mainTransitions);

				// Discovery stays running only when the next state is Connecting; entering Lobby
				// shuts it down.
				if (nextState != State.Connecting)
				{
					Singleton<NetDiscovery>.Instance.Shutdown();
				}
				break;

			case State.EnteringGameCode:
				gameCodeTransition.Hide();
				break;

			case State.ShowingHelp:
				GUITransitionUtils.HideAll(helpTransitions);
				break;
			case State.Connecting:
				// Hides any connection delay comment that the commentator is still showing.
				GUIPiece.Get<GUIPiece_Commentator>().Hide();
				connectingTransition.Hide();
				break;

			case State.Lobby:
				GUITransitionUtils.HideAll(lobbyTransitions);
				discoveryTransition.Hide();
				missionTransition.Hide();
				break;

			case State.Error:
				errorTransition.Hide();
				break;
		}
	}

	private void OnStateUpdated(State state, float stateRealTime, float stateGameTime)
	{
		switch (state)
		{
			case State.Discovering:
				// The Discovering buttons follow network readiness every frame.
				var canEnterMultiplayerGame = CanEnterMultiplayerGame();
				hostButton.IsDisabled = !canEnterMultiplayerGame;
				enterGameCodeButton.IsDisabled = !canEnterMultiplayerGame;

				UpdateServerList();
				break;

			case State.Connecting:
				if (!m_hasCommentedOnConnectionDelay && stateRealTime > connectingDelayCommentTime)
				{
					connectingDelayMessageBag.Speak();
					m_hasCommentedOnConnectionDelay = true;
				}
				break;

			case State.LoadingLobby:
				// The counter is incremented before the check, so updates 1 to 3 wait and update 4
				// enters Lobby.
				if (++m_lobbyMissionFrameWait > 3)
				{
					m_stateMachine.SetState(State.Lobby);
				}
				break;

			case State.Lobby:
				if (m_isHost)
				{
					// On the host, the server countdown is advanced before the client lobby reads
					// the blackboard in the same frame.
					UpdateServerLobby();
				}
				UpdateClientLobby();
				break;
		}
	}

	//
	// Back button handling
	//
	public override bool OnBack()
	{
		// Returns true when the back press was handled. Discovering first stops name editing and
		// otherwise pops the screen. Lobby cancels all lobby speech and tears down both client and
		// server. LoadingLobby is not handled and returns false.
		switch (m_stateMachine.State)
		{
			case State.Discovering:
				if (playerName.IsEditing)
				{
					playerName.StopEditing();
					return true;
				}
				return GUIScreenManager.PopScreen();

			case State.EnteringGameCode:
				m_stateMachine.SetState(State.Discovering);
				return true;

			case State.Connecting:
				CancelConnect();
				return true;

			case State.Lobby:
				speechOnJoin.CancelSpeak();
				speechOnBored.CancelSpeak();
				speechOnStartCountdown.CancelSpeak();
				speechOnCancelCountdown.CancelSpeak();
				speechOnCountdownStopped.CancelSpeak();
				Singleton<NetClient>.Instance.Disconnect();
				Singleton<NetServer>.Instance.Shutdown();
				m_stateMachine.SetState(State.Discovering);
				return true;

			case State.ShowingHelp:
			case State.Error:
				m_stateMachine.SetState(State.Discovering);
				return true;

			case State.Playing:
				return GUIScreenManager.PopScreen();
		}

		return false;
	}

	//
	// Overrides
	//
	public override void OnOpening()
	{
		base.OnOpening();
		AnalyticsManager.SendEvent("open_versus");

		GUIPiece.Get<GUIPiece_HubScreenTitle>().Show();
		GUIPiece.Get<GUIPiece_HubScreenTitle>().SetTitleText(titleText);

		netAddressList.ClearElements();

		// Paired with the removals in OnClosing, so the handlers are attached only while the
		// screen is open.
		Singleton<NetClient>.Instance.Connecting += OnClientConnecting;
		Singleton<NetClient>.Instance.Ready += OnClientReady;
		Singleton<NetClient>.Instance.Disconnected += OnClientDisconnected;
		Singleton<NetClient>.Instance.BlackboardUpdated += OnClientBlackboardUpdated;
		Singleton<NetClient>.Instance.BlackboardMessageReceived += OnClientBlackboardMessageReceived;

		wifiSsidLabel.text = string.Empty;

		// A client that is already connected skips discovery and goes straight to loading the
		// lobby.
		if (Singleton<NetClient>.Instance.IsConnected)
		{
			m_stateMachine.SetState(State.LoadingLobby, true);
		}
		else
		{
			m_stateMachine.SetState(State.Discovering, true);
		}
	}
	public override void OnOpened()
	{
		base.OnOpened();
		// Invalidates the title panel after the screen opens.
		GUIPiece.Get<GUIPiece_HubScreenTitle>().GetComponent<UIPanel>().Invalidate(true);
	}
	public override void OnClosing()
	{
		base.OnClosing();
		GUIPiece.Get<GUIPiece_HubScreenTitle>().Hide();

		// Discovery is shut down on close; the client and server connections are left as they are.
		Singleton<NetDiscovery>.Instance.Shutdown();

		Singleton<NetClient>.Instance.Connecting -= OnClientConnecting;
		Singleton<NetClient>.Instance.Ready -= OnClientReady;
		Singleton<NetClient>.Instance.Disconnected -= OnClientDisconnected;
		Singleton<NetClient>.Instance.BlackboardUpdated -= OnClientBlackboardUpdated;
		Singleton<NetClient>.Instance.BlackboardMessageReceived -= OnClientBlackboardMessageReceived;
	}
	public override void OnUpdate()
	{
		// All per-frame screen behaviour goes through the state machine's update handler.
		m_stateMachine.UpdateState();
	}
	protected override void Awake()
	{
		base.Awake();

		// State machine and button handlers are attached once, for the life of this component.
		m_stateMachine.StateEntered += OnStateEntered;
		m_stateMachine.StateExited += OnStateExited;
		m_stateMachine.StateUpdated += OnStateUpdated;

		hostButton.Clicked += OnHostButtonClicked;
		helpButton.Clicked += OnHelpButtonClicked;
		playerName.EditStarted += OnPlayerNameEditStarted;
		playerName.EditStopped += OnPlayerNameEditStopped;

		enterGameCodeButton.Clicked += OnEnterGameCodeButtonClicked;
		gameCodeEditButton.Clicked += OnGameCodeButtonClicked;
		gameCodeJoinButton.Clicked += OnGameCodeButtonClicked;
		gameCodeCancelButton.Clicked += OnGameCodeButtonClicked;

		helpShowWebsiteButton.Clicked += OnShowWebsiteButtonClicked;

		connectingCancelButton.Clicked += OnConnectingCancelClicked;
		goButton.Clicked += OnGoButtonClicked;
	}
}
