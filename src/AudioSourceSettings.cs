using UnityEngine;

/// <summary>
/// Shared settings for audio sources that components create for themselves.
/// </summary>
public class AudioSourceSettings : ScriptableObject
{
	public float volume = 1f;
	public bool loop;

	public AudioSource CreateSource(GameObject owner)
	{
		AudioSource source = owner.AddComponent<AudioSource>();
		source.volume = volume;
		source.loop = loop;
		return source;
	}
}
