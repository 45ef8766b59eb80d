using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A coin lying in a run; the player picks it up by touching it.
/// </summary>
public class Coin : MonoBehaviour
{
	public int value = 1;
	public float radius = 0.5f;
	public GameObject collectEffect;
	public Sound collectSound;

	private static List<Coin> s_activeCoins = new List<Coin>();

	public static List<Coin> ActiveCoins
	{
		get { return s_activeCoins; }
	}

	public void Collect()
	{
		Singleton<CollectableManager>.Instance.CollectCoins(value);

		if (collectEffect)
		{
			Pool.Spawn(collectEffect, transform.position, Quaternion.identity);
		}
		SoundManager.Instance.PlaySound(collectSound, SoundGroup.World);

		gameObject.SetActive(false);
	}

	//--- MonoBehaviour ---
	private void OnEnable()
	{
		s_activeCoins.Add(this);
	}

	private void OnDisable()
	{
		s_activeCoins.Remove(this);
	}
}
