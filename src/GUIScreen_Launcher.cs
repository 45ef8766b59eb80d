using UnityEngine;
using System.Collections;

public class GUIScreen_Launcher : GUIScreen
{
	/// <summary>
	/// Applied in Awake as the target frame rate.
	/// </summary>
	public const int DefaultFramesPerSecond = 60;
	/// <summary>
	/// One physics step every 1/30 s, about 0.0333 s.
	/// </summary>
	public const float DefaultFixedTimeStep = 1.0f / 30.0f;

	// Effects and audio
	public GUITransition[] transitions;

	// Objects
	public LauncherScene scene;
	public GameObject logo;

	// Vars
	public float logoDisableTime = 1.8f;
	/// <summary>
	/// Seconds of real time allowed for login, accounts and save download before carrying on.
	/// </summary>
	public float onlineLoginMaxDelay = 10.0f;

	public override bool ShouldLookAtUICamera { get { return true; } }

	//----------------------------------------------------------------
	private void DisableLogo()
	{
		logo.SetActive(false);
	}

	//----------------------------------------------------------------

	//----------------------------------------------------------------
	// GUIScreen Overriden Functions
	//----------------------------------------------------------------
	//----------------------------------------------------------------
	public override void OnOpening()
	{
		base.OnOpening();

		this.StartCoroutine(Process());
	}

	//----------------------------------------------------------------
	public override void OnClosing()
	{
		base.OnClosing();

	}

	//----------------------------------------------------------------
	public override void OnClosed()
	{
		base.OnClosed();
	}

	//----------------------------------------------------------------
	IEnumerator Process()
	{
		// wait a few frames before kicking off the game intro
		// this should fix up any timing issues that might occur regarding the intro and NGUI setup
		yield return new WaitForFrames(3);

		// Initialise the online manager as soon as convenient
		OnlineManager.Instance.Init();

		scene.StartAnimating();

		// Only show the logo for a brief duration
		Invoke("DisableLogo", logoDisableTime);

		// The logo timer runs alongside this wait, so the logo can vanish before or after the
		// intro ends.
		while (!scene.IsDone)
		{
			yield return null;
		}

		scene.gameObject.SetActive(false);

		// Allow online processes a maximum duration in which to complete
		float loginStartTime = Time.realtimeSinceStartup;
		// The wait is measured in real time, so a scaled or paused timeScale cannot stretch or
		// shorten it; when it runs out the game data is loaded whether or not login finished.
		while (Time.realtimeSinceStartup - loginStartTime < onlineLoginMaxDelay)
		{
			yield return null;

			// Wait for registration, authentication and magic link... if it fails, the user may still be able to 
			// operate offline.
			if (OnlineManager.Instance.IsLoggingIn ||
			    OnlineManager.Instance.LastLoginError == OnlineClient.Result.InProgress)
			{
				continue;
			}

			// Login has stopped without success, so there is nothing further to wait for and the
			// launcher carries on offline.
			if (!OnlineManager.Instance.IsLoggedIn)
			{
				// if we're not logged in, but we the internet was accessible, something went wrong.
				// We should just bail out and allow the user to play on the climb locally.
				break;
			}

			// Wait for account management to complete
			bool isAccountProcessing = false;
			// Every account is checked so that any one still processing holds the launcher back
			// until the time limit.
			foreach (var account in OnlineAccount.Instances)
			{
				if (account.IsProcessing)
				{
					isAccountProcessing = true;
				}
			}

			if (isAccountProcessing)
			{
				continue;
			}

			// Wait for downloading any save data, handling conflicts, etc.
			var downloadSaveGameTask = OnlineManager.Instance.FindTask<OnlineTask_DownloadSaveGame>();
			if (downloadSaveGameTask != null)
			{
				// A download task that has hit an id conflict is not waited on here; the launcher
				// moves on and leaves the conflict in place.
				if (!downloadSaveGameTask.HasIdConflict)
				{
					// Still downloading, so don't proceed yet.
					continue;
				}
			}

			// Everything is complete, let's continue.
			break;
		}

		// Load data
		Singleton<RankManager>.Instance.Load();
		// Ranks load before items and missions, and costs are refreshed after items load and
		// before the product list is requested.
		ItemManager.Instance.Load(false);
		ItemManager.Instance.RefreshCurrentCosts();
		ItemManager.Instance.LoadProductList();
		Singleton<MissionManager>.Instance.Load();

		// Transition to the title
		GUIScreenManager.SetScreen<GUIScreen_TitleLoad>();

		// Drawing and audio are enabled only after the title screen has been set.
		MainCamera.Instance.IsDrawingEnabled = true;
		MainCamera.Instance.IsAudioListenerEnabled = true;
	}

	//----------------------------------------------------------------
	//----------------------------------------------------------------
	// MonoBehaviour Overriden Functions
	//----------------------------------------------------------------
	//----------------------------------------------------------------
	protected override void Awake()
	{
		// Call base class first
		base.Awake();

		// Make sure the timeScale is 1
		Time.timeScale = 1.0f;
		// Frame rate and fixed step are set here so every later screen starts from the same
		// timing: 60 frames per second and 30 physics steps per second.
		Application.targetFrameRate = DefaultFramesPerSecond;
		Time.fixedDeltaTime = DefaultFixedTimeStep;
	}

	//-------------------------[ Conditional Methods ]----------------------------
	//------------------------------------------------------------------------
	[System.Diagnostics.Conditional("LOCAL_DEBUG")]
	private static void LocalLog(string format, params object[] args)
	{
	}
}
