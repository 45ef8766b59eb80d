// Stand-in for Unity's audio: nothing is heard. A source "plays" for its clip's length (or until stopped, when
// looping), so isPlaying answers as it would.
using System;

namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		// No clip holds sound here.
		public float length { get { return 0f; } }
	}

	public sealed class AudioSource : Behaviour
	{
		private AudioClip m_clip;
		private float m_volume = 1f;
		private bool m_loop;
		[NonSerialized] private bool m_playing;
		[NonSerialized] private double m_startTime;

		public AudioClip clip { get { return m_clip; } set { m_clip = value; } }
		public float volume { get { return m_volume; } set { m_volume = Mathf.Clamp01(value); } }
		public bool loop { get { return m_loop; } set { m_loop = value; } }

		public bool isPlaying
		{
			get
			{
				if (!m_playing || (object)m_clip == null) { return false; }
				if (!m_loop && Time.s_unscaledTime - m_startTime >= m_clip.length) { m_playing = false; }
				return m_playing;
			}
		}

		internal override void EngineEnable()
		{
			if ((object)m_clip != null) { Play(); }
		}

		internal override void EngineDisable() { m_playing = false; }

		public void Play()
		{
			m_playing = true;
			m_startTime = Time.s_unscaledTime;
		}

		public void Stop() { m_playing = false; }
		public void PlayOneShot(AudioClip clip) { }
		public void PlayOneShot(AudioClip clip, float volumeScale) { }
	}

	public sealed class AudioListener : Behaviour
	{
	}
}
