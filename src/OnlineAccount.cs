/*
 * Base component for one external sign-in account. A link request first authenticates through the
 * subclass Do* hooks, may then ask for an identity token, and finally queues an OnlineManager link
 * task that attaches the account to the player. Subclasses report outcomes through the protected
 * Handle* methods, which clear the processing flag and continue the flow. Link intent and past
 * authentication persist in PlayerPrefs under per-object keys, so a later manager login can
 * relink. Cloned achievement and statistic children, plus finished missions, forward their updates
 * to the service hooks, and every live instance sits in a static registry.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public abstract class OnlineAccount : MonoBehaviour
{
  public string accountType;
  public string iconName;

  public string displayName;
  /// <summary>
  /// Template/id pairs configured in the inspector; Awake clones each template under this object,
  /// so the array must be non-null at Awake.
  /// </summary>
  public OnlineAchievementWithId[] achievements;
  public OnlineAccountLeaderboard[] leaderboards;
  public OnlineStatisticWithId[] statistics;

  /// <summary>
  /// Raised by the IsLinked setter only when the linked state actually flips, so repeated sets of
  /// the same value stay silent.
  /// </summary>
  public static Action<OnlineAccount> Linked;
  public static Action<OnlineAccount> Unlinked;

  private List<OnlineAchievement> m_achievementInstances = new List<OnlineAchievement>();
  private List<OnlineStatistic> m_statisticInstances = new List<OnlineStatistic>();

  /// <summary>
  /// Per-object PlayerPrefs keys built in Awake from the GameObject name, e.g. an object named
  /// "Acct" gives "was_auth_Acct" and "auto_link_Acct"; two accounts with the same name share these
  /// flags.
  /// </summary>
  private string m_wasAuthenticatedKey;
  private string m_shouldAutoLinkKey;

  private bool m_isProcessing;
  private bool m_isAuthenticated;
  private bool m_isLinked;
  private bool m_canRequestPermissions;
  private OnlineClient.Result m_lastResult;
  private string m_lastAuthFailReason;

  private static List<OnlineAccount> s_instances = new List<OnlineAccount>();
  public static List<OnlineAccount> Instances { get { return s_instances; } }

  public OnlineClient.Result LastResult { get { return m_lastResult; } }
  public string LastAuthFailReason { get { return m_lastAuthFailReason; } }

  public bool WasAuthenticated
  {
    // PlayerPrefs.GetInt returns 0 for a missing key, so both persisted flags read false until
    // first written.
    get { return PlayerPrefs.GetInt( m_wasAuthenticatedKey ) == 1; }
    set { PlayerPrefs.SetInt( m_wasAuthenticatedKey, value ? 1 : 0 ); }
  }

  public bool ShouldAutoLink
  {
    get { return PlayerPrefs.GetInt( m_shouldAutoLinkKey ) == 1; }
    set { PlayerPrefs.SetInt( m_shouldAutoLinkKey, value ? 1 : 0 ); }
  }

  public bool IsLinked
  {
    get { return m_isLinked; }
    private set
    {
      if ( value != m_isLinked )
      {
        m_isLinked = value;
        if ( value ) { if ( Linked != null ) Linked( this ); }
        else { if ( Unlinked != null ) Unlinked( this ); }
      }
    }
  }

  public bool IsProcessing
  {
    get
    {
      // Also counts as busy while a link task for this account is still queued in OnlineManager,
      // even after the auth callbacks have cleared m_isProcessing.
      return m_isProcessing || OnlineManager.Instance.FindTask<OnlineTask_LinkAccount>( t => t.Account == this ) != null;
    }
  }

  public bool HasError
  {
    // Since && binds tighter than ||, an error means: not processing, and either the last result
    // is neither OK nor InProgress, or an auth failure reason was recorded.
    get { return !m_isProcessing && (m_lastResult != OnlineClient.Result.OK && m_lastResult != OnlineClient.Result.InProgress || !string.IsNullOrEmpty( m_lastAuthFailReason )); }
  }

  public bool IsAuthenticated { get { return m_isAuthenticated; } }

  public virtual string VerifyIdentityToken { get { return string.Empty; } }
  public virtual string VerifyPublicKeyURL { get { return string.Empty; } }
  public virtual string VerifyTimestamp { get { return string.Empty; } }
  public virtual string VerifySalt { get { return string.Empty; } }

  public virtual string AccountName { get { return string.Empty; } }
  public virtual string AccountId { get { return string.Empty; } }

  public virtual List<string> FriendAccountIds { get { return new List<string>(); } }
  public virtual Dictionary<string, string> ExtraUserData { get { return new Dictionary<string, string>(); } }

  public virtual bool ShouldShowOnTitle { get { return false; } }
  public virtual bool CanShowAccountHome { get { return false; } }
  public virtual bool CanShowWebPage { get { return false; } }
  /// <summary>
  /// Reads the inspector arrays, so these are true whenever any achievement or leaderboard is
  /// configured, regardless of authentication.
  /// </summary>
  public virtual bool CanShowAchievements { get { return achievements.Length > 0; } }
  public virtual bool CanShowLeaderboards { get { return leaderboards.Length > 0; } }
  public virtual bool CanShowQuests { get { return false; } }
  public virtual int NumberOfOpenQuests { get { return 0; } }

  protected virtual void DoAuthenticate() {}
  protected virtual void DoDeauthenticate() {}

  /// <summary>
  /// Default token step succeeds only if the subclass already exposes a non-empty token; overriders
  /// must end by calling one of the two Handle* methods, otherwise m_isProcessing stays set.
  /// </summary>
  protected virtual void DoRequestIdentityToken()
  {
    if ( !string.IsNullOrEmpty( VerifyIdentityToken ) )
      HandleRequestIdentityTokenSucceeded();
    else
      HandleRequestIdentityTokenFailed( "Validation error" );
  }

  protected virtual void DoShowAccountHome() {}
  protected virtual void DoShowWebPage() {}

  protected virtual void DoSetAchievementProgress( OnlineAchievement achievement, int value, int total ) {}
  protected virtual void DoUnlockAchievement( OnlineAchievement achievement ) {}
  protected virtual void DoShowAchievements() {}

  protected virtual void DoSubmitHighScore( OnlineAccountLeaderboard leaderboard, int score ) {}
  protected virtual void DoShowLeaderboards() {}
  protected virtual void DoShowLeaderboard( OnlineAccountLeaderboard leaderboard ) {}

  protected virtual void DoIncrementStatistic( OnlineStatistic statistic, int amount ) {}

  protected virtual void DoShowQuests() {}

  /// <summary>
  /// Resetting to InProgress with an empty reason makes HasError false; ignored while processing so
  /// an in-flight result is not wiped.
  /// </summary>
  public void ClearError()
  {
    if ( !m_isProcessing )
    {
      m_lastResult = OnlineClient.Result.InProgress;
      m_lastAuthFailReason = string.Empty;
    }
  }

  /// <summary>
  /// Recorded intent is saved before any async work, so HandleAuthenticateSucceeded and
  /// HandleRequestIdentityTokenSucceeded can re-enter Link to finish. Flow: not authenticated goes
  /// to Authenticate; authenticated with a token queues a link task; authenticated without a token
  /// requests one only when canRequestPermissions is set, otherwise it stops quietly.
  /// </summary>
  public void Link( bool forceRelink = false, bool canRequestPermissions = false )
  {
    // forceRelink drops the linked state first, firing Unlinked if it was linked, so the early
    // return below does not skip the relink.
    if ( forceRelink ) IsLinked = false;
    if ( IsLinked ) return;

    ShouldAutoLink = true;
    m_canRequestPermissions = canRequestPermissions;

    if ( IsAuthenticated )
    {
      if ( !string.IsNullOrEmpty( VerifyIdentityToken ) )
      {
        // At most one link task per account is queued; a second request while one is pending is
        // only logged.
        if ( OnlineManager.Instance.FindTask<OnlineTask_LinkAccount>( t => t.Account == this ) == null )
        {
          LocalLog( "adding task to link player to account: {0}", this );

          m_lastResult = OnlineClient.Result.InProgress;
          m_lastAuthFailReason = string.Empty;
          OnlineManager.Instance.AddTask( new OnlineTask_LinkAccount( this ), OnLinkAccountTaskFinished );
        }
        else LocalLog( "  cancelled: already have task in queue" );
      }
      else if ( canRequestPermissions )
      {
        RequestIdentityToken();
      }
    }
    else Authenticate();
  }

  /// <summary>
  /// Clearing ShouldAutoLink before deauthenticating keeps the auth callbacks and OnLoggedIn from
  /// linking again; if not authenticated, Deauthenticate does nothing.
  /// </summary>
  public void Unlink()
  {
    ShouldAutoLink = false;
    IsLinked = false;
    m_lastResult = OnlineClient.Result.InProgress;
    m_lastAuthFailReason = string.Empty;
    Deauthenticate();
  }

  public void ShowAccountHome() { DoShowAccountHome(); }
  public void ShowWebPage() { DoShowWebPage(); }

  public void ShowAchievements() { DoShowAchievements(); }

  public void ShowLeaderboards() { DoShowLeaderboards(); }
  public void ShowQuests() { DoShowQuests(); }

  public bool CanShowLeaderboard( string missionId )
  {
    return ListUtils.Find( leaderboards, l => l.missionId == missionId ) != null;
  }

  public void ShowLeaderboard( string missionId )
  {
    var leaderboard = ListUtils.Find( leaderboards, l => l.missionId == missionId );
    if ( leaderboard != null ) DoShowLeaderboard( leaderboard );
  }

  /// <summary>
  /// Stores the task result for HasError; only an OK result carrying a player marks this account
  /// linked and merges it into the manager's player, whose empty name is then filled from
  /// AccountName.
  /// </summary>
  private void OnLinkAccountTaskFinished( OnlineTask task )
  {
    m_lastResult = task.LastResult;
    if ( task.LastResult == OnlineClient.Result.OK )
    {
      var taskLinkAccount = (OnlineTask_LinkAccount)task;
      if ( taskLinkAccount.ResultPlayer != null )
      {
        IsLinked = true;
        OnlineManager.Instance.UpdatePlayerAfterLinkingAccount( this, taskLinkAccount.ResultPlayer );
        if ( string.IsNullOrEmpty( OnlineManager.Instance.Player.name ) )
          OnlineManager.Instance.PlayerName = AccountName;
      }
      else LocalLog( "  link player task failed" );
    }
    else LocalLog( "  failed: {0}", task.LastResult );
  }

  private void OnAchievementChanged( OnlineAchievement achievement, int value, int total )
  {
    DoSetAchievementProgress( achievement, value, total );
  }

  /// <summary>
  /// The achievement is unloaded right after reporting the unlock to the service.
  /// </summary>
  private void OnAchievementUnlocked( OnlineAchievement achievement )
  {
    DoUnlockAchievement( achievement );
    achievement.Unload();
  }

  private void OnMissionFinished( Mission mission )
  {
    var leaderboard = ListUtils.Find( leaderboards, l => l.missionId == mission.MissionId );
    if ( leaderboard != null ) DoSubmitHighScore( leaderboard, mission.Score );
  }

  /// <summary>
  /// Submits the first entry of the locally saved board for this mission; an empty board submits
  /// nothing.
  /// </summary>
  private void UpdateLeaderboard( OnlineAccountLeaderboard leaderboard )
  {
    var highScores = SaveGameManager.GetLeaderboard( leaderboard.missionId );
    if ( highScores.EntryCount > 0 )
    {
      var entry = highScores.GetEntry( 0 );
      DoSubmitHighScore( leaderboard, entry.Score );
    }
  }

  private void OnStatisticIncremented( OnlineStatistic statistic, int amount )
  {
    DoIncrementStatistic( statistic, amount );
  }

  /// <summary>
  /// Sets the processing flag before the hook; the subclass clears it by calling
  /// HandleAuthenticateSucceeded or HandleAuthenticateFailed.
  /// </summary>
  private void Authenticate()
  {
    if ( !IsAuthenticated )
    {
      LocalLog( "authenticating player with account: {0}", this );

      m_isProcessing = true;
      DoAuthenticate();
    }
    else LocalLog( "  player already authenticated" );
  }

  private void Deauthenticate()
  {
    if ( IsAuthenticated )
    {
      LocalLog( "deauthenticating player from account: {0}", this );

      m_isProcessing = true;
      DoDeauthenticate();
    }
    else LocalLog( "  player not authenticated" );
  }

  /// <summary>
  /// Continues a pending link with the remembered permission choice, reloads the child achievements
  /// and statistics, and submits the score of a mission already stopped with a positive score.
  /// </summary>
  protected void HandleAuthenticateSucceeded()
  {
    LocalLog( "[{0}] handle authenticate succeeded", this );

    m_isProcessing = false;
    m_isAuthenticated = true;
    WasAuthenticated = true;

    if ( ShouldAutoLink )
      Link( true, m_canRequestPermissions );

    m_achievementInstances.ForEach( a => a.Load() );
    m_statisticInstances.ForEach( s => s.Load() );

    var mission = Mission.Instance;
    if ( mission && mission.IsStopped && mission.Score > 0 )
    {
      var leaderboard = ListUtils.Find( leaderboards, l => l.missionId == mission.MissionId );
      if ( leaderboard != null ) DoSubmitHighScore( leaderboard, mission.Score );
    }
  }

  /// <summary>
  /// Failure also clears the persisted auto-link flag, so OnLoggedIn will not retry linking this
  /// account.
  /// </summary>
  protected void HandleAuthenticateFailed( string reason )
  {
    LocalLog( "[{0}] handle authenticate failed: {1}", this, reason );

    m_isProcessing = false;
    m_isAuthenticated = false;
    WasAuthenticated = false;
    ShouldAutoLink = false;
    m_lastAuthFailReason = reason;
  }

  /// <summary>
  /// Back to the neutral InProgress state with no reason, so a deauth never shows as an error;
  /// ShouldAutoLink is left as it was.
  /// </summary>
  protected void HandleDeauthenticate()
  {
    LocalLog( "[{0}] handle deauthenticate", this );

    m_isProcessing = false;
    m_isAuthenticated = false;
    m_lastResult = OnlineClient.Result.InProgress;
    m_lastAuthFailReason = string.Empty;
    WasAuthenticated = false;

    m_achievementInstances.ForEach( a => a.Unload() );
    m_statisticInstances.ForEach( s => s.Unload() );
  }

  private void RequestIdentityToken()
  {
    m_isProcessing = true;
    DoRequestIdentityToken();
  }

  /// <summary>
  /// Relinks with canRequestPermissions false, so if the token is still empty the next Link stops
  /// instead of asking again.
  /// </summary>
  protected void HandleRequestIdentityTokenSucceeded()
  {
    LocalLog( "[{0}] handle request identify token succeeded", this );

    m_isProcessing = false;
    if ( ShouldAutoLink ) Link( true, false );
  }

  protected void HandleRequestIdentityTokenFailed( string reason )
  {
    LocalLog( "[{0}] handle request identify token failed: {1}", this, reason );

    m_isProcessing = false;
    ShouldAutoLink = false;
    m_lastAuthFailReason = reason;
  }

  protected virtual void Awake()
  {
    // Instances are added here and removed at destroy.
    s_instances.Add( this );

    // Keys depend on the GameObject name, so renaming the object in a scene loses the saved flags.
    m_wasAuthenticatedKey = "was_auth_" + name;
    m_shouldAutoLinkKey = "auto_link_" + name;

    foreach ( var a in achievements )
    {
      var achievement = TransformUtils.Instantiate( a.achievement, transform );
      // The clone takes the template's name instead of keeping the one the instantiation gave it.
      achievement.name = a.achievement.name;
      achievement.Id = a.id;
      achievement.Account = this;
      achievement.Changed += OnAchievementChanged;
      achievement.Unlocked += OnAchievementUnlocked;
      m_achievementInstances.Add( achievement );
    }

    foreach ( var s in statistics )
    {
      var statistic = TransformUtils.Instantiate( s.statistic, transform );
      statistic.name = s.statistic.name;
      statistic.Id = s.id;
      statistic.Account = this;
      statistic.Incremented += OnStatisticIncremented;
      m_statisticInstances.Add( statistic );
    }

    // Starting at InProgress keeps HasError false before any attempt.
    m_lastResult = OnlineClient.Result.InProgress;
  }

  /// <summary>
  /// Subscribes in Start rather than Awake, relying on OnlineManager.Instance being available by
  /// then; OnDestroy removes the same handlers.
  /// </summary>
  private void Start()
  {
    OnlineManager.Instance.LoggedIn += OnLoggedIn;
    OnlineManager.Instance.LoggedOut += OnLoggedOut;
    Mission.Finished += OnMissionFinished;
  }

  private void OnDestroy()
  {
    s_instances.Remove( this );
    OnlineManager.Instance.LoggedIn -= OnLoggedIn;
    OnlineManager.Instance.LoggedOut -= OnLoggedOut;
    Mission.Finished -= OnMissionFinished;
  }

  private void OnLoggedIn()
  {
    // Link without force, so an already linked account is left alone.
    if ( ShouldAutoLink )
      Link();
  }

  private void OnLoggedOut()
  {
    // Only drops the linked flag (raising Unlinked if set); authentication and ShouldAutoLink are
    // kept for the next login.
    IsLinked = false;
  }

  public override string ToString()
  {
    return accountType;
  }

  [System.Diagnostics.Conditional( "LOCAL_DEBUG" )]
  protected void LocalLog( string format, params object[] args )
  {
  }
}
