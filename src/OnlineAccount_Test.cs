/*
 * Stands in for a real online account so that sign-in, friends and quest display can be tried
 * without a service. Authentication waits a random delay inside authenticateDelay, then succeeds
 * or fails depending on testAuthorisationFailed. A PlayerPrefs flag per accountType records
 * success, so on the next Awake the account can sign itself in again. Achievement, leaderboard and
 * account-home calls are accepted and do nothing.
 */
using UnityEngine;
using System.Collections.Generic;


public class OnlineAccount_Test : OnlineAccount
{
    /// <summary>
    /// When true, every delayed authentication reports "Test fail" instead of succeeding.
    /// </summary>
    public bool testAuthorisationFailed;
    public bool canShowQuests;
    /// <summary>
    /// Seconds to wait before the fake result is reported; a random value in this range is picked
    /// on each attempt.
    /// </summary>
    public FloatRange authenticateDelay = new FloatRange(0.5f, 2);
    public bool allowManualAuthenticate = true;
    public bool autoReauthenticate = true;
    public List<string> fakeFriendIds = new List<string>();
    public bool shouldShowOnTitle = true;
    public bool canShowAccountHome = true;
    public int numberOfOpenQuests = 2;
    public string webPageUrl = string.Empty;

    private Dictionary<string, string> m_extraUserData = new Dictionary<string, string>();

    /// <summary>
    /// Each key ends in accountType, so several test accounts of different types keep separate
    /// stored state.
    /// </summary>
    public string WasAuthenticatedKey { get { return "account_test_authtenticated_" + accountType; } }
    public string PlayerIdKey { get { return "account_test_id_" + accountType; } }
    public string PlayerNameKey { get { return "account_test_name_" + accountType; } }

    public override string VerifyIdentityToken
    {
        get { return "fake_access_token"; }
    }

    public override string AccountName
    {
        // PlayerPrefs.GetString returns an empty string when the key was never set, so the name
        // and id are empty until stored.
        get { return PlayerPrefs.GetString(PlayerNameKey); }
    }

    public override string AccountId
    {
        get { return PlayerPrefs.GetString(PlayerIdKey); }
    }

    public override List<string> FriendAccountIds
    {
        get { return fakeFriendIds; }
    }

    public override Dictionary<string, string> ExtraUserData
    {
        get { return m_extraUserData; }
    }

    public override bool ShouldShowOnTitle
    {
        get { return shouldShowOnTitle; }
    }

    public override bool CanShowAccountHome
    {
        get { return canShowAccountHome; }
    }

    public override bool CanShowWebPage
    {
        get { return !string.IsNullOrEmpty(webPageUrl); }
    }

    public override bool CanShowQuests
    {
        get { return canShowQuests; }
    }

    public override int NumberOfOpenQuests
    {
        get { return numberOfOpenQuests; }
    }

    protected override void DoAuthenticate()
    {
        // An empty or unset stored id fails at once, without any delay.
        if (string.IsNullOrEmpty(AccountId))
        {
            HandleAuthenticateFailed("No account id");
            return;
        }

        // Cancelling first means repeated calls leave only one pending result, timed from the
        // latest call.
        CancelInvoke("DelayedAuthenticate");
        Invoke("DelayedAuthenticate", authenticateDelay.GetRandomValue());
    }

    protected override void DoDeauthenticate()
    {
        // Clearing the flag stops Awake from signing in again automatically on the next run.
        PlayerPrefs.DeleteKey(WasAuthenticatedKey);
        // A sign-in still waiting for its delay would otherwise complete after sign-out.
        CancelInvoke("DelayedAuthenticate");
        HandleDeauthenticate();
    }

    protected override void DoShowAccountHome()
    {
    }

    protected override void DoShowWebPage()
    {
        Application.OpenURL(webPageUrl);
    }

    protected override void DoSetAchievementProgress(OnlineAchievement achievement, int value, int total)
    {
    }

    protected override void DoUnlockAchievement(OnlineAchievement achievement)
    {
    }


    protected override void DoShowAchievements()
    {
    }

    protected override void DoSubmitHighScore(OnlineAccountLeaderboard leaderboard, int score)
    {
    }

    protected override void DoShowLeaderboards()
    {
    }

    protected override void DoShowLeaderboard(OnlineAccountLeaderboard leaderboard)
    {
    }

    private void DelayedAuthenticate()
    {
        // On success the flag is saved before the base class is told, so a restart will
        // re-authenticate.
        if (!testAuthorisationFailed)
        {
            PlayerPrefs.SetInt(WasAuthenticatedKey, 1);
            HandleAuthenticateSucceeded();
        }
        else
        {
            HandleAuthenticateFailed("Test fail");
        }
    }

    protected override void Awake()
    {
        base.Awake();
        // Gives ExtraUserData one entry, so code reading it always finds something.
        m_extraUserData["dummy"] = "1";
        // Runs only if an earlier session succeeded and the flag was not cleared by sign-out.
        if (autoReauthenticate && PlayerPrefs.HasKey(WasAuthenticatedKey))
            DoAuthenticate();
    }

}
