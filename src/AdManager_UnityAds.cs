/*
 * Shows Unity Ads videos for named zones, translating each name to an API placement through the
 * zones array. A request either passes the placement to Advertisement.Show, whose result callback
 * OnShowComplete reports the outcome, or reports failure at once when the zone is unknown or not
 * ready.
 */
using System;
using UnityEngine;
using UnityEngine.Advertisements;

public class AdManager_UnityAds : AdManager 
{
	public ZoneConfig[] zones;
	ShowOptions m_showOptions;

	public override string Id
	{
		get
		{
			return "ua";
		}
	}

	ZoneConfig GetZoneConfig( string zoneName )
	{
		for( int index = 0; index < zones.Length; ++index )
		{
			if( zoneName == zones[index].zoneName )
			{
				return zones[index];
			}
		}
		return null;
	}

	#region AdManager

	protected override bool CanShowAdForZone(string zoneId)
	{
		ZoneConfig zoneConfig = GetZoneConfig( zoneId );
		if( zoneConfig == null )
		{
			return false;
		}
		if( Advertisement.IsReady( zoneConfig.apiZoneId ) )
		{
			return true;
		}
		return false;
	}

	protected override void DoShowAdForZone(string zoneId)
	{
		ZoneConfig zoneConfig = GetZoneConfig( zoneId );
		if( zoneConfig != null && Advertisement.IsReady( zoneConfig.apiZoneId ) )
		{
			Advertisement.Show( zoneConfig.apiZoneId, m_showOptions );
		}
		else
		{
			HandleShowAdFinished( false );
		}
	}

	// Event Handlers

	void OnShowComplete( ShowResult showResult )
	{
		HandleShowAdFinished( showResult == ShowResult.Finished );
	}

	// Monobehaviour 

	protected override void Awake()
	{
		base.Awake();

		// Built once in Awake so every Show call reuses the same callback. Only
		// ShowResult.Finished counts as shown, so a skipped or failed video reports false.
		m_showOptions = new ShowOptions()
		{
			resultCallback = OnShowComplete,
		};
	}

	#endregion

	#region Config classes

	[System.Serializable]
	public class ZoneConfig
	{
		public string zoneName;
		public string apiZoneId;
	}

	#endregion
}
