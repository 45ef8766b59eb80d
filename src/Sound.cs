using UnityEngine;

/// <summary>
/// A sound asset: a clip and the volume it plays at.
/// </summary>
public class Sound : ScriptableObject
{
	public AudioClip clip;
	public float volume = 1f;
}
