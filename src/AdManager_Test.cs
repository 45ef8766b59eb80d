/*
 * Simulates an ad provider, with inspector fields controlling availability, durations, errors and
 * the rewards an offer grants. Show requests start coroutines that wait testShow…Duration and then
 * 100 more frames before reporting the finish. A finished offer schedules its rewards after
 * testRewardDelay, and they wait in a pending list until collected through HasRewards and
 * DoGetRewards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AdManager_Test : AdManager
{
	[Serializable]
	public class TestReward
	{
		public string id;
		public int amount;
	}

	public string testId = "ua";
	public bool testCanShowVideo = true;
	public List<string> excludedZoneIds = new List<string>();
	public bool testShowVideoError;
	public float testShowVideoDuration = 3f;

	public bool testCanShowOffer = true;
	public float testShowOfferDuration = 3f;
	public float testRewardDelay = 0.25f;
	public TestReward[] testRewards;

	List<TestReward> m_pendingTestRewards = new List<TestReward>();

	public override string Id
	{
		get
		{
			return testId;
		}
	}

	#region AdManager

	protected override bool CanShowAdForZone(string zoneId)
	{
		// A zone is available only when video is enabled and the zone's id is not listed in
		// excludedZoneIds.
		return testCanShowVideo && !excludedZoneIds.Contains(zoneId);
	}

	protected override void  DoShowAdForZone(string zoneId)
	{
		StartCoroutine( RunShowVideo() );
	}

	protected override bool CanShowOfferForZone(string zoneId)
	{
		return testCanShowOffer;
	}

	protected override void DoShowOfferForZone(string zoneId)
	{
		StartCoroutine( RunShowOffer() );
	}

	protected override bool HasRewards()
	{
		return m_pendingTestRewards.Count > 0;
	}

	protected override void DoGetRewards( ref List<Reward> rewards )
	{
		foreach( TestReward testReward in m_pendingTestRewards )
		{
			Reward reward = Singleton<GiftManager>.Instance.FindReward( testReward.id, testReward.amount );
			if( reward == null )
			{
				continue;
			}
			rewards.Add( reward );
		}
		// Clearing the list means each pending batch is reported once, and rewards that FindReward
		// could not resolve are dropped with it.
		m_pendingTestRewards.Clear();
	}

	#endregion

	IEnumerator RunShowVideo()
	{
		yield return new WaitForRealtimeSeconds(testShowVideoDuration);
		// Some extra waiting, to allow the finish sequence to be checked, similar to actual platform behaviour.
		for( int i = 0; i < 100; ++i )
		{
			yield return null;
		}
		HandleShowAdFinished( !testShowVideoError );
	}

	IEnumerator RunShowOffer()
	{
		yield return new WaitForRealtimeSeconds(testShowOfferDuration);
		// Some extra waiting, to allow the finish sequence to be checked, similar to actual platform behaviour.
		for( int i = 0; i < 100; ++i )
		{
			yield return null;
		}
		if( testRewards.Length > 0 )
		{
			// Invoke finds the method by its name string, so renaming ReceiveRewards breaks this
			// call. The rewards arrive after HandleShowOfferFinished below has already run.
			Invoke( "ReceiveRewards", testRewardDelay );
		}
		HandleShowOfferFinished();
	}

	void ReceiveRewards()
	{
		m_pendingTestRewards.AddRange( testRewards );
	}
}
