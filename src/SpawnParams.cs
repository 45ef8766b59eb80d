using UnityEngine;

/// <summary>
/// What a terrain chunk spawns on itself: a row of count copies of the prefab, spacing apart
/// along x from offset.x, each offset.y above the ground, all with the given chance.
/// </summary>
public class SpawnParams : ScriptableObject
{
	public GameObject prefab;
	public float chance = 1f;
	public Vector2 offset = new Vector2(0f, 1f);
	public int count = 1;
	public float spacing = 2f;
}
