using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A power-up lying in a versus run; the player who touches it picks up one of the match's
/// power-ups, which the server then holds for that player.
/// </summary>
public class PowerupPickup : MonoBehaviour
{
	public float radius = 0.5f;

	private static List<PowerupPickup> s_activePickups = new List<PowerupPickup>();

	public static List<PowerupPickup> ActivePickups
	{
		get { return s_activePickups; }
	}

	/// <summary>
	/// Power-ups lie only in the run of a match that has them on.
	/// </summary>
	public static bool CanSpawn
	{
		get { return Mission.Instance && Mission.Instance.IsMultiplayer && Mission.Instance.EnablePowerups; }
	}

	public void PickUp()
	{
		Powerup[] powerups = Singleton<PowerupManager>.Instance.powerups;
		if (powerups.Length > 0)
		{
			Singleton<NetClient>.Instance.ClientBlackboard.PickUpPowerup(powerups[Random.Range(0, powerups.Length)].name);
		}

		gameObject.SetActive(false);
	}

	//--- MonoBehaviour ---
	private void OnEnable()
	{
		s_activePickups.Add(this);
	}

	private void OnDisable()
	{
		s_activePickups.Remove(this);
	}
}
