using UnityEngine;

/// <summary>
/// An effect whose particles can be stopped gracefully: emission stops at once and the object is
/// returned to the pool once the last particles have had time to fade.
/// </summary>
public class FXEmissionController : MonoBehaviour
{
	public float despawnDelay = 2f;

	public void DisableEmissionAndDespawn()
	{
		foreach (ParticleSystem particles in GetComponentsInChildren<ParticleSystem>())
		{
			particles.enableEmission = false;
		}
		Invoke("Despawn", despawnDelay);
	}

	private void Despawn()
	{
		Pool.Despawn(gameObject);
	}

	//--- MonoBehaviour ---
	private void OnEnable()
	{
		foreach (ParticleSystem particles in GetComponentsInChildren<ParticleSystem>())
		{
			particles.enableEmission = true;
		}
	}
}
