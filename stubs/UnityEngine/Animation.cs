// Stand-in for Unity's Animator, ParticleSystem and the legacy ParticleEmitter: values are kept, nothing moves
// or draws.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Any parameter name is accepted and stored. An unset one reads as false or 0, whereas Unity
	/// warns about a parameter its controller lacks.
	/// </summary>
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
		public bool enableEmission { get; set; }

		public void Play(bool withChildren) { }
		public void Stop(bool withChildren) { }
		public void Clear(bool withChildren) { }
	}

	public sealed class ParticleEmitter : Component
	{
		private bool m_emit = true;

		public bool emit { get { return m_emit; } set { m_emit = value; } }

		public void ClearParticles() { }
	}
}
