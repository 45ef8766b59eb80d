/*
 * Declares a Supersonic ad provider whose video and offer zones always report unavailable, and any
 * show request for either finishes at once through HandleShowAdFinished(false). CurrentAppConfig
 * resolves to the googlePlay entry, and Awake only runs the base setup.
 */
using System;
using UnityEngine;

public class AdManager_Supersonic : AdManager 
{
	public AppConfig appStore;
	public AppConfig googlePlay;
	public AppConfig amazon;
	public AppConfig undefined;

	bool m_isShowingVideo;
	bool m_wasVideoRewarded;

	public override string Id
	{
		get
		{
			return "ss";
		}
	}

	AppConfig CurrentAppConfig
	{
		get
		{
			return googlePlay;
		}
	}

	#region AdManager

	protected override bool CanShowAdForZone(string zoneId)
	{
		return false;
	}

	protected override void DoShowAdForZone(string zoneId)
	{
		HandleShowAdFinished( false );
	}

	protected override bool CanShowOfferForZone(string zoneId)
	{
		return false;
	}

	protected override void DoShowOfferForZone(string zoneId)
	{
		HandleShowAdFinished( false );
	}

	#endregion

	#region MonoBehaviour

	protected override void Awake()
	{
		base.Awake();

	}
	#endregion

	#region Config classes

	[System.Serializable]
	public class AppConfig
	{
		public string appKey;
	}

	#endregion

}
