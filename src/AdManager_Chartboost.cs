using System;
using UnityEngine;

public class AdManager_Chartboost : AdManager 
{
	public ChartboostApp appStore;
	public ChartboostApp googlePlay;
	public ChartboostApp amazon;

	/// <summary>
	/// Guards FinaliseInterstitial, so HandleShowAdFinished runs at most once per interstitial.
	/// </summary>
	bool m_isShowingInterstitial;

	// On iOS, after pausing and resuming, we receive the DidCloseInterstitial callback even though we aren't showing the ad.
	// Presumably this is because the app is resumed prematurely (before the ad smoothly entirely finishes closing).
	bool m_hasResumedAfterPause;
	float m_resumeAfterPauseTime;
	/// <summary>
	/// After a resume, Update finalises as not shown once 3 real seconds pass, e.g. resumed at 10.0
	/// s, finalised at or after 13.0 s.
	/// </summary>
	const float WorkaroundResumeDelay = 3f;

	public override string Id
	{
		get
		{
			return "cb";
		}
	}

	#region AdManager

	protected override void CacheAdForZone(string zoneId)
	{
	}

	protected override bool CanShowAdForZone(string zoneId)
	{
		return false;
	}

	protected override void DoShowAdForZone(string zoneId)
	{
		FinaliseInterstitial( false );
	}

	#endregion

	#region Event handlers

	void DidFailToCacheInterstitial( string zoneId, string error )
	{
	}

	void DidFinishInterstitial( string zoneId, string reason )
	{
		// Any reason other than dismiss counts as shown.
		bool shown = ( reason != "dismiss" );
		FinaliseInterstitial( shown );
	}

	#endregion

	void OnApplicationPause( bool pause )
	{
		// Only a resume (pause false) during an interstitial starts the timer. Real time is used,
		// so timeScale does not stretch the delay.
		if( m_isShowingInterstitial && !pause )
		{
			m_hasResumedAfterPause = true;
			m_resumeAfterPauseTime = Time.realtimeSinceStartup;
		}
	}

	void WorkaroundFinaliseInterstitialAfterUnpause()
	{
		FinaliseInterstitial( false );
	}

	void FinaliseInterstitial( bool shown )
	{
		if( m_isShowingInterstitial ) // Check this, so we don't do a double callback.
		{
			m_isShowingInterstitial = false;
			HandleShowAdFinished( shown );
		}
	}

	#region MonoBehaviour

	protected override void Awake()
	{
		base.Awake();
	}

	void Update()
	{
		if( m_isShowingInterstitial && m_hasResumedAfterPause && Time.realtimeSinceStartup >= m_resumeAfterPauseTime + WorkaroundResumeDelay )
		{
			FinaliseInterstitial( false );
		}
	}
	#endregion

	#region Config classes

	[System.Serializable]
	public class ChartboostApp
	{
		public string id;
		public string signature;
	}

	#endregion
}
