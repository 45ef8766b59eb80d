/*
 * Shows AdColony video ads for named zones. Each zone name is mapped to the SDK's zone id through
 * the config returned by CurrentAppConfig. Awake registers the video-finished handler and
 * configures the SDK with every configured zone id. A show attempt ends in HandleShowAdFinished,
 * either from the SDK's finish event or at once when no video could start.
 */
using System;
using UnityEngine;

public class AdManager_AdColony : AdManager 
{
	public AppConfig appStore;
	public AppConfig googlePlay;
	public AppConfig amazon;
	public AppConfig undefined;

	public override string Id
	{
		get
		{
			return "ac";
		}
	}

	/// <summary>
	/// Always returns googlePlay, so zone lookups and SDK configuration read only that entry.
	/// </summary>
	AppConfig CurrentAppConfig
	{
		get
		{
			return googlePlay;
		}
	}

	/// <summary>
	/// Linear search by zoneName that returns the first match, or null when nothing matches;
	/// callers treat null as no ad available.
	/// </summary>
	ZoneConfig GetZoneConfig( string zoneName )
	{
		ZoneConfig[] zoneConfigs = CurrentAppConfig.zones;
		for( int index = 0; index < zoneConfigs.Length; ++index )
		{
			if( zoneName == zoneConfigs[index].zoneName )
			{
				return zoneConfigs[index];
			}
		}

		return null;
	}

	#region AdManager

	protected override bool CanShowAdForZone(string zoneId)
	{
		ZoneConfig zoneConfig = GetZoneConfig( zoneId );
		if( zoneConfig != null )
		{
			return AdColony.IsVideoAvailable( zoneConfig.apiZoneId );
		}
		else
		{
			return false;
		}
	}

	protected override void DoShowAdForZone(string zoneId)
	{
		bool didStart = false;
		ZoneConfig zoneConfig = GetZoneConfig( zoneId );
		if( zoneConfig != null )
		{
			if( AdColony.IsVideoAvailable( zoneConfig.apiZoneId ) )
			{
				didStart = true;
				AdColony.ShowVideoAd( zoneConfig.apiZoneId );
			}
		}

		if( !didStart )
		{
			HandleShowAdFinished( false );
		}
	}

	// Event Handlers
	void OnVideoFinished( bool wasShown )
	{
		HandleShowAdFinished( wasShown );
	}

	// Monobehaviour

	protected override void Awake()
	{
		base.Awake();

		string store = "google";
		AdColony.OnVideoFinished += OnVideoFinished;

		AppConfig appConfig = CurrentAppConfig;

		string[] zoneIds = new string[appConfig.zones.Length];
		for( int index = 0; index < appConfig.zones.Length; ++index )
		{
			zoneIds[index] = appConfig.zones[index].apiZoneId;
		}

		// The first argument is a comma-separated option string; for example, version 1.2 produces
		// "version:1.2,store:google".
		AdColony.Configure( String.Format( "version:{0},store:{1}", AppInfo.Version, store ), appConfig.appId, zoneIds );
	}

	#endregion

	#region Config classes

	[System.Serializable]
	public class ZoneConfig
	{
		public string zoneName;
		public string apiZoneId;
	}

	[System.Serializable]
	public class AppConfig
	{
		public string appId;
		public ZoneConfig[] zones;
	}

	#endregion
}
