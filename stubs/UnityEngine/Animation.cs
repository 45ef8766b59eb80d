// Stand-in for Unity's Animator, ParticleSystem and the legacy ParticleEmitter: values are kept, nothing moves
// or draws.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Animator : Behaviour
	{
		[NonSerialized] private Dictionary<string, object> m_parameters = new Dictionary<string, object>();

		private T Get<T>(string name, T defaultValue)
		{
			object value;
			return m_parameters.TryGetValue(name, out value) && value is T ? (T)value : defaultValue;
		}

		public bool GetBool(string name) { return Get(name, false); }
		public void SetBool(string name, bool value) { m_parameters[name] = value; }
		public float GetFloat(string name) { return Get(name, 0f); }
		public void SetFloat(string name, float value) { m_parameters[name] = value; }
		public void SetInteger(string name, int value) { m_parameters[name] = value; }
	}

	//-------------------------------------------------------------------------
	public sealed class ParticleSystem : Component
	{
		private bool m_emissionEnabled = true;
		private bool m_playOnAwake = true;
		[NonSerialized] private bool m_playing;

		public bool enableEmission { get { return m_emissionEnabled; } set { m_emissionEnabled = value; } }
		public bool playOnAwake { get { return m_playOnAwake; } set { m_playOnAwake = value; } }
		public bool isPlaying { get { return m_playing; } }

		internal override void EngineEnable()
		{
			if (m_playOnAwake) { m_playing = true; }
		}

		internal override void EngineDisable() { m_playing = false; }

		public void Play() { Play(true); }
		public void Play(bool withChildren) { Each(withChildren, p => p.m_playing = true); }
		public void Stop() { Stop(true); }
		public void Stop(bool withChildren) { Each(withChildren, p => p.m_playing = false); }
		public void Clear() { }
		public void Clear(bool withChildren) { }

		private void Each(bool withChildren, Action<ParticleSystem> action)
		{
			if (!withChildren) { action(this); return; }
			foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true)) { action(p); }
		}
	}

	public sealed class ParticleEmitter : Component
	{
		private bool m_emit = true;

		public bool emit { get { return m_emit; } set { m_emit = value; } }

		public void ClearParticles() { }
	}
}
