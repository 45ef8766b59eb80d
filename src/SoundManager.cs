using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Plays one-shot sounds per group and the music; groups can be ducked by named requests, and the
/// lowest request wins.
/// </summary>
public class SoundManager : Singleton<SoundManager>
{
	public float musicVolume = 1f;

	/// <summary>
	/// Indexed by TransitionSoundType.
	/// </summary>
	public Sound[] transitionShowSounds;
	public Sound[] transitionHideSounds;

	private Dictionary<SoundGroup, AudioSource> m_sources = new Dictionary<SoundGroup, AudioSource>();
	private Dictionary<DuckGroup, Dictionary<string, float>> m_duckRequests = new Dictionary<DuckGroup, Dictionary<string, float>>();
	private AudioSource m_musicSource;
	private Sound m_currentMusic;
	private float m_musicVolumeScale = 1f;

	//--- Methods ---
	public void PlaySound(Sound sound, SoundGroup group)
	{
		if (!sound || !sound.clip)
		{
			return;
		}
		GetSource(group).PlayOneShot(sound.clip, sound.volume);
	}

	public void PlayRandomSound(Sound[] sounds, SoundGroup group)
	{
		if (sounds == null || sounds.Length == 0)
		{
			return;
		}
		PlaySound(sounds[Random.Range(0, sounds.Length)], group);
	}

	/// <summary>
	/// The same music keeps playing unless restart is set; no music leaves the current one on.
	/// </summary>
	public void PlayMusic(Sound music, bool restart = false)
	{
		if (!music)
		{
			return;
		}
		if (music == m_currentMusic && m_musicSource.isPlaying && !restart)
		{
			return;
		}
		m_currentMusic = music;
		m_musicSource.Stop();
		m_musicSource.clip = music.clip;
		m_musicSource.volume = music.volume * musicVolume * m_musicVolumeScale;
		m_musicSource.Play();
	}

	public void StopMusic()
	{
		m_currentMusic = null;
		m_musicSource.Stop();
	}

	public void SetMusicVolumeScale(float scale)
	{
		m_musicVolumeScale = scale;
		m_musicSource.volume = (m_currentMusic ? m_currentMusic.volume : 1f) * musicVolume * m_musicVolumeScale;
	}

	/// <summary>
	/// The game's music plays through no filter, so there is nothing to switch.
	/// </summary>
	public void SetMusicLowpass(string requester, bool on)
	{
	}

	/// <summary>
	/// A volume of 1 removes the request.
	/// </summary>
	public void DuckChannel(DuckGroup group, string requester, float volume)
	{
		Dictionary<string, float> requests;
		if (!m_duckRequests.TryGetValue(group, out requests))
		{
			requests = new Dictionary<string, float>();
			m_duckRequests[group] = requests;
		}

		if (volume >= 1f)
		{
			requests.Remove(requester);
		}
		else
		{
			requests[requester] = volume;
		}

		float groupVolume = 1f;
		foreach (float requestVolume in requests.Values)
		{
			groupVolume = Mathf.Min(groupVolume, requestVolume);
		}
		// DuckGroup values mirror SoundGroup's.
		GetSource((SoundGroup)group).volume = groupVolume;
	}

	public Sound GetTransitionShowSound(TransitionSoundType type)
	{
		return GetTransitionSound(transitionShowSounds, type);
	}

	public Sound GetTransitionHideSound(TransitionSoundType type)
	{
		return GetTransitionSound(transitionHideSounds, type);
	}

	private Sound GetTransitionSound(Sound[] sounds, TransitionSoundType type)
	{
		int index = (int)type;
		return (sounds != null && index >= 0 && index < sounds.Length) ? sounds[index] : null;
	}

	private AudioSource GetSource(SoundGroup group)
	{
		AudioSource source;
		if (!m_sources.TryGetValue(group, out source))
		{
			source = gameObject.AddComponent<AudioSource>();
			m_sources[group] = source;
		}
		return source;
	}

	//--- MonoBehaviour ---
	protected override void Awake()
	{
		base.Awake();

		m_musicSource = gameObject.AddComponent<AudioSource>();
		m_musicSource.loop = true;
	}
}
