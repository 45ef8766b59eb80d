using System.Collections.Generic;

using Prime31;
using UnityEngine;

public class OnlineAccount_Facebook : OnlineAccount
{
  public string appUrl = "fb://profile/000000000000000";
  public string webUrl = "http://www.facebook.com/examplegame";
  private string m_accountId = string.Empty;
  private string m_accountName = string.Empty;
  private List<string> m_friendIds = new List<string>();
  private Dictionary<string, string> m_extraUserData = new Dictionary<string, string>();

  private string AccessTokenKey { get { return "account_facebook_accesstoken"; } }

  public override string VerifyIdentityToken { get { return FacebookCombo.isSessionValid() ? FacebookCombo.getAccessToken() : null; } }

  public override string AccountName { get { return m_accountName; } }
  public override string AccountId { get { return m_accountId; } }

  public override List<string> FriendAccountIds { get { return m_friendIds; } }
  public override Dictionary<string, string> ExtraUserData { get { return m_extraUserData; } }

  public override bool ShouldShowOnTitle { get { return true; } }
  public override bool CanShowWebPage { get { return true; } }

  private string[] ReadPermissions = { "user_friends" };

  protected override void DoAuthenticate()
  {
#if LOCAL_DEBUG
    LocalLog( "DoAuthenticate" );
#endif
    FacebookAndroid.setSessionLoginBehavior( FacebookSessionLoginBehavior.SSO_And_FBApp );
    FacebookCombo.loginWithReadPermissions( ReadPermissions );
  }

  protected override void DoDeauthenticate()
  {
#if LOCAL_DEBUG
    LocalLog( "DoDeauthenticate" );
#endif
    FacebookCombo.logout();
    HandleDeauthenticate();
  }

  protected override void DoShowWebPage()
  {
    using ( var cls = new AndroidJavaClass( "com.altedor.shared.FacebookLink" ) )
      cls.CallStatic( "open", appUrl, webUrl );
  }

  protected override void Awake()
  {
    base.Awake();

    FacebookManager.sessionOpenedEvent += OnSessionOpened;
    FacebookManager.loginFailedEvent += OnLoginFailed;
    FacebookManager.graphRequestFailedEvent += OnReauthorizationFailed;
    FacebookCombo.init();
  }

  private void OnSessionOpened()
  {
    LocalLog( "[FacebookAccount] OnSessionOpened" );

    // We can store the access token now.
    PlayerPrefs.SetString( AccessTokenKey, FacebookCombo.getAccessToken() );

    // And download the profile with all its details.
    GetProfile();
  }

  private void OnLoginFailed( P31Error error )
  {
    LocalLog( "[FacebookAccount] OnLoginFailed: {0}", error.message );

    FacebookCombo.logout();
    HandleAuthenticateFailed( error.message );
  }

  private void OnReauthorizationFailed( P31Error error )
  {
    LocalLog( "[FacebookAccount] OnReauthorizationFailed: {0}", error.message );

    HandleDeauthenticate();
  }

  private void GetProfile()
  {
    Facebook.instance.getMe( OnGetProfileCompleted );
  }

  private void OnGetProfileCompleted( string error, FacebookMeResult result )
  {
    if ( !string.IsNullOrEmpty( error ) )
    {
      LocalLog( "[FacebookAccount] getMe error: {0}", error );
      HandleAuthenticateFailed( error );
      return;
    }

    LocalLog( "[FacebookAccount] getMe success: {0}", result.username );

    m_accountId = result.id;
    m_accountName = result.name;

    m_extraUserData["fb_gender"] = result.gender;
    m_extraUserData["fb_timezone"] = result.timezone.ToString();
    if ( result.location != null ) m_extraUserData["fb_location"] = result.location.name;
    if ( result.hometown != null ) m_extraUserData["fb_hometown"] = result.hometown.name;
    m_extraUserData["fb_locale"] = result.locale;
    m_extraUserData["fb_verified"] = result.verified.ToString();

    GetFriends();
  }

  private void GetFriends()
  {
    LocalLog( "[FacebookAccount] getMe success" );
    Facebook.instance.getFriends( OnGetFriendsCompleted );
  }

  private void OnGetFriendsCompleted( string error, FacebookFriendsResult result )
  {
    if ( !string.IsNullOrEmpty( error ) )
    {
      LocalLog( "[FacebookAccount] getFriends error: {0}", error );
      HandleAuthenticateFailed( error );
      return;
    }

    m_friendIds.Clear();
    foreach ( var facebookFriend in result.data )
      m_friendIds.Add( facebookFriend.id );

    HandleAuthenticateSucceeded();
  }

  [System.Diagnostics.Conditional( "LOCAL_DEBUG" )]
  private static void LocalLog( string format, params object[] args )
  {
  }
}
