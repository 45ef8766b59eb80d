/*
 * Shows an ad offer for a zone and then closes itself. ShowForZone stores the zone id and
 * transitions to this screen, and OnOpened passes that id to AdManager.ShowOffer. When the offer
 * finishes, a countdown runs in unscaled time. While it runs, pending ad rewards go to the gift
 * screen, and at zero the screen pops. OnBack returns false.
 */
using UnityEngine;

public class GUIScreen_HubOffer : GUIScreen
{
	[Header("Offer")]
	public float offerFinishedCloseDelay = 0.5f;

	private string m_zoneId;
	private float m_offerFinishedCloseTimer;

	public override bool UpdateCameraTarget(float deltaTime, float elapsedTime, CameraTarget initialTarget, ref CameraTarget currentTarget)
	{
		return GUIScreen.Get<GUIScreen_HubShop>().UpdateCameraTarget(deltaTime, elapsedTime, initialTarget, ref currentTarget);
	}

	public void ShowForZone(string zoneId)
	{
		m_zoneId = zoneId;
		GUIScreen.Get<GUIScreen_HubScreenTransition>().TransitionTo(this, "shop", false, false);
	}

	public override bool OnBack()
	{
		return false;
	}

	public override void OnOpening()
	{
		base.OnOpening();
		// Clears any countdown left from an earlier opening, so the screen cannot pop before the
		// new offer finishes.
		m_offerFinishedCloseTimer = 0.0f;
	}

	public override void OnOpened()
	{
		base.OnOpened();
		AdManager.ShowOffer(m_zoneId, OnShowOfferFinished);
	}

	public override void OnUpdate()
	{
		base.OnUpdate();

		if (m_offerFinishedCloseTimer > 0.0f)
		{
			m_offerFinishedCloseTimer -= Time.unscaledDeltaTime;

			if (m_offerFinishedCloseTimer <= 0.0f)
			{
				GUIScreenManager.PopScreen();
			}
			else if (AdManager.HasPendingRewards())
			{
				GUIScreen.Get<GUIScreen_HubGift>().ShowPendingAdRewards(true);
			}
		}
	}

	private void OnShowOfferFinished()
	{
		m_offerFinishedCloseTimer = offerFinishedCloseDelay;
	}
}
