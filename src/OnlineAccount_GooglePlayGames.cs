/*
 * Google Play Games account driven by the PlayGameServices plugin and its GPGManager events.
 * Sign-in succeeds through OnAuthenticationSucceeded, which reads the local player, refreshes the
 * identity token if the Android accounts permission is already granted, loads quests and reports
 * success to the base class. A missing token is requested through MitaTra.AndroidPermission, whose
 * grant refreshes the token before the base continues linking. Quest events keep an open-quest
 * count and turn claimed milestone rewards into saved pending rewards. A persisted auto-link flag
 * triggers silent sign-in one second after Awake.
 */
using System;
using System.Collections.Generic;

using Prime31;
using UnityEngine;

public class OnlineAccount_GooglePlayGames : OnlineAccount
{
  public string iOSClientId;
  public string webUrl = "https://play.google.com/store/apps/details?id=com.example.game";
  private string m_accountId = string.Empty;
  private string m_accountName = string.Empty;
  private string m_verifyIdentityToken = string.Empty;
  private bool m_isRequestingPermission;
  /// <summary>
  /// Last quest list from the service; null until loaded and reset at sign-out, so lookups must
  /// check for null.
  /// </summary>
  private List<GPGQuest> m_quests;
  private int m_numberOfOpenQuests;
  private Dictionary<string, string> m_extraUserData = new Dictionary<string, string>();

  public override string VerifyIdentityToken { get { return m_verifyIdentityToken; } }

  public override string AccountName { get { return m_accountName; } }
  public override string AccountId { get { return m_accountId; } }

  public override Dictionary<string, string> ExtraUserData { get { return m_extraUserData; } }

  public override bool ShouldShowOnTitle { get { return true; } }
  public override bool CanShowQuests { get { return true; } }
  public override int NumberOfOpenQuests { get { return m_numberOfOpenQuests; } }

  protected override void DoAuthenticate()
  {
    // An existing session skips the sign-in UI and reports success directly with an empty user id.
    if ( PlayGameServices.isSignedIn() )
    {
      OnAuthenticationSucceeded( string.Empty );
      return;
    }

    PlayGameServices.authenticate();
  }

  /// <summary>
  /// Clears quest state before HandleDeauthenticate resets the base flags; runs synchronously, with
  /// no wait for a sign-out event.
  /// </summary>
  protected override void DoDeauthenticate()
  {
    if ( PlayGameServices.isSignedIn() )
      PlayGameServices.signOut();

    m_quests = null;
    m_numberOfOpenQuests = 0;

    HandleDeauthenticate();
  }

  /// <summary>
  /// The grant or denial arrives later through OnAndroidPermissionGranted or
  /// OnAndroidPermissionDenied, which finish the base token request.
  /// </summary>
  protected override void DoRequestIdentityToken()
  {
    m_isRequestingPermission = true;
    MitaTra.AndroidPermission.Request( MitaTra.AndroidPermission.GET_ACCOUNTS );
  }

  protected override void DoSetAchievementProgress( OnlineAchievement achievement, int value, int total )
  {
  }

  protected override void DoUnlockAchievement( OnlineAchievement achievement )
  {
    PlayGameServices.unlockAchievement( achievement.Id, true );
  }

  protected override void DoShowAchievements()
  {
    PlayGameServices.showAchievements();
  }

  protected override void DoSubmitHighScore( OnlineAccountLeaderboard leaderboard, int score )
  {
    PlayGameServices.submitScore( leaderboard.leaderboardId, score, string.Empty );
  }

  /// <summary>
  /// When signed out, showing leaderboards starts a Link instead, which authenticates first.
  /// </summary>
  protected override void DoShowLeaderboards()
  {
    if ( PlayGameServices.isSignedIn() ) PlayGameServices.showLeaderboards();
    else Link();
  }

  protected override void DoShowLeaderboard( OnlineAccountLeaderboard leaderboard )
  {
    if ( PlayGameServices.isSignedIn() ) PlayGameServices.showLeaderboard( leaderboard.leaderboardId );
    else Link();
  }

  protected override void DoIncrementStatistic( OnlineStatistic statistic, int amount )
  {
    PlayGameServices.incrementEvent( statistic.Id, amount );
  }

  protected override void DoShowQuests()
  {
    PlayGameServices.showQuestList();
  }

  /// <summary>
  /// Refreshing the token before the base handler matters: that handler calls Link, which only
  /// queues the link task when VerifyIdentityToken is non-empty.
  /// </summary>
  private void OnAndroidPermissionGranted( string permission )
  {
    // Permission events are shared, so results for other permissions are ignored.
    if ( permission != MitaTra.AndroidPermission.GET_ACCOUNTS ) return;

    LocalLog( "[OnlineAccounts.GPG] Got identity token permission" );

    RefreshAuthToken();
    HandleRequestIdentityTokenSucceeded();
  }

  private void OnAndroidPermissionDenied( string permission )
  {
    if ( permission != MitaTra.AndroidPermission.GET_ACCOUNTS ) return;

    LocalLog( "[OnlineAccounts.GPG] Did not get identity token permission" );

    HandleRequestIdentityTokenFailed( "User denied permission" );
  }

  /// <summary>
  /// Replaces the stored token with a fresh one; the timing only feeds a debug log when the call
  /// takes longer than 0.1.
  /// </summary>
  private void RefreshAuthToken()
  {
    var start = Time.realtimeSinceStartup;
    m_verifyIdentityToken = PlayGameServices.getAuthToken( null );
    var elapsed = Time.realtimeSinceStartup - start;
    if ( elapsed > 0.1 ) LocalLog( "GPG.getAuthToken {0:0.00000} ms", elapsed );
  }

  protected override void Awake()
  {
    base.Awake();

    MitaTra.AndroidPermission.Granted += OnAndroidPermissionGranted;
    MitaTra.AndroidPermission.Denied += OnAndroidPermissionDenied;

    GPGManager.authenticationSucceededEvent += OnAuthenticationSucceeded;
    GPGManager.authenticationFailedEvent += OnAuthenticationFailed;
    GPGManager.userSignedOutEvent += OnUserSignedOut;
    GPGManager.licenseCheckFailedEvent += OnLicenseCheckFailed;
    GPGManager.unlockAchievementSucceededEvent += OnUnlockAchievementSucceeded;
    GPGManager.unlockAchievementFailedEvent += OnUnlockAchievementFailed;
    GPGManager.submitScoreSucceededEvent += OnSubmitScoreSucceeded;
    GPGManager.submitScoreFailedEvent += OnSubmitScoreFailed;

    GPGManager.allQuestsLoadedEvent += OnAllQuestsLoaded;
    GPGManager.questListLauncherAcceptedQuestEvent += OnQuestAccepted;
    GPGManager.questCompletedEvent += OnQuestCompleted;
    GPGManager.questClaimedRewardsForQuestMilestoneEvent += OnClaimedRewardsForQuestMilestone;

    // Invoke finds the method by name, so renaming DelayedStartup silently stops the delayed
    // silent sign-in.
    Invoke( "DelayedStartup", 1f );
  }

  private void DelayedStartup()
  {
    if ( ShouldAutoLink )
      PlayGameServices.attemptSilentAuthentication();
  }

  /// <summary>
  /// Account id and name come from the local player info; a different non-empty userId from the
  /// event is only logged and not used.
  /// </summary>
  private void OnAuthenticationSucceeded( string userId )
  {
    var start = Time.realtimeSinceStartup;
    var playerData = PlayGameServices.getLocalPlayerInfo();
    var elapsed = Time.realtimeSinceStartup - start;
    if ( elapsed > 0.1 ) LocalLog( "GPG.getLocalPlayerInfo {0:0.00000} ms", elapsed );

    m_accountId = playerData.playerId;
    m_accountName = playerData.name;

    if ( m_accountId != userId && !string.IsNullOrEmpty( userId ) )
      LocalLog( "GPG.getLocalPlayerInfo.playerId failed, using userId instead" );

    // An empty player id fails authentication. Without the accounts permission the token stays as
    // it was, and Link may request it later.
    if ( !string.IsNullOrEmpty( m_accountId ) )
    {
      if ( MitaTra.AndroidPermission.IsGranted( MitaTra.AndroidPermission.GET_ACCOUNTS ) )
        RefreshAuthToken();

      PlayGameServices.loadAllQuests();
      HandleAuthenticateSucceeded();
    }
    else HandleAuthenticateFailed( "No player data" );
  }

  private void OnAuthenticationFailed( string error )
  {
    LocalLog( "[OnlineAccounts.GPG] authentication failed {0}", error );

    // The error is compared upper-cased, so "canceled" in any casing clears auto-link.
    if ( error.ToUpper() == "CANCELED" )
      ShouldAutoLink = false;

    HandleAuthenticateFailed( error );
  }

  /// <summary>
  /// Clears the cached identity, then Unlink stops auto-linking and deauthenticates, which signs
  /// out and resets quest state if still authenticated.
  /// </summary>
  private void OnUserSignedOut()
  {
    LocalLog( "[OnlineAccounts.GPG] user signed out" );

    m_accountId = string.Empty;
    m_accountName = string.Empty;
    m_verifyIdentityToken = string.Empty;
    Unlink();
  }

  private void OnLicenseCheckFailed()
  {
    LocalLog( "[OnlineAccounts.GPG] license check failed" );
  }

  private void OnUnlockAchievementSucceeded( string achievementId, bool uselessBool )
  {
    LocalLog( "[OnlineAccounts.GPG] unlock achievement succeeded: {0}", achievementId );
  }

  private void OnUnlockAchievementFailed( string achievementId, string error )
  {
    LocalLog( "[OnlineAccounts.GPG] unlock achievement {0} failed with error {1}", achievementId, error );
  }

  private void OnSubmitScoreSucceeded( string leaderboardId, Dictionary<string, object> extraData )
  {
    LocalLog( "[OnlineAccounts.GPG] submit score succeeded: {0}", leaderboardId );
  }

  private void OnSubmitScoreFailed( string leaderboardId, string error )
  {
    LocalLog( "[OnlineAccounts.GPG] submit score for {0} failed with error {1}", leaderboardId, error );
  }

  private void OnAllQuestsLoaded( List<GPGQuest> quests )
  {
    LocalLog( "[OnlineAccounts.GPG] all quests loaded" );

    m_quests = quests;
    // E.g. five loaded quests with two in the Open state give NumberOfOpenQuests 2.
    m_numberOfOpenQuests = ListUtils.Count( m_quests, q => q.stateEnum == GPGQuestState.Open );
  }

  private void OnQuestAccepted( GPGQuest quest )
  {
    LocalLog( "[OnlineAccounts.GPG] on quest accepted: {0}, {1}", quest.questId, quest.name );

    // Reloading after acceptance refreshes m_quests and the open count through OnAllQuestsLoaded.
    PlayGameServices.showStateChangedPopup( quest.questId );
    PlayGameServices.loadAllQuests();
  }

  private void OnQuestCompleted( GPGQuest quest )
  {
    LocalLog( "[OnlineAccounts.GPG] on quest completed: {0}, {1}", quest.questId, quest.name );

    // Claiming the current milestone leads to OnClaimedRewardsForQuestMilestone, where the rewards
    // are recorded.
    PlayGameServices.claimQuestMilestone( quest.questId, quest.currentMilestone.questMilestoneId );
  }

  private void OnClaimedRewardsForQuestMilestone( GPGQuestMilestone questMilestone )
  {
    LocalLog( "[OnlineAccounts.GPG] claimed rewards for quest milestone: {0}", questMilestone );

    //{questId}-{questMilestoneId}-{n}: Coins: 123
    //{questId}-{questMilestoneId}-{n}: Gems: 123

    var index = 0;
    // Each reward key in the milestone's JSON gets its own transaction id, numbered by index in
    // key enumeration order.
    var transactionId = string.Empty;

    var questName = string.Empty;
    // Quests may not be loaded yet, or were cleared at sign-out; the rewards are still recorded,
    // without the quest's name.
    var quest = m_quests != null ? m_quests.Find( q => q.questId == questMilestone.questId ) : null;
    if ( quest != null ) questName = quest.name;
    else LocalLog( "  [ERROR] quest not found: {0}", questMilestone.questId );

    try
    {
      var rewards = MiniJsonExtensions.hashtableFromJson( questMilestone.rewardData );
      foreach ( string key in rewards.Keys )
      {
        var amount = HashtableUtils.GetInt( rewards, key, 1 );

        // E.g. quest "q7", milestone "m2" and the second key give "quest-q7-m2-1".
        transactionId = string.Format( "quest-{0}-{1}-{2}", questMilestone.questId, questMilestone.questMilestoneId, index );
        if ( !SaveGameManager.HasTransaction( transactionId ) && SaveGameManager.HasPendingReward( transactionId ) )
        {
          LocalLog( "  [ERROR] PENDING REWARD ALREADY EXISTS: {0}", transactionId );
        }

        // Saving after each reward keeps earlier rewards stored even if a later key throws.
        SaveGameManager.AddPendingReward( transactionId, key, amount, questName );
        SaveGameManager.Save();
        ++index;
      }
    }
    catch ( Exception e )
    {
      // Errors are only logged here; rewards added before the exception remain saved.
      LocalLog( "  [ERROR] exception while grabbing rewards: {0} ", e );
    }
  }
}
