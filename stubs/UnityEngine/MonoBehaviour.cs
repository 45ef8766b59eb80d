// Stand-in for Unity's MonoBehaviour and ScriptableObject: script messages found by reflection on any access
// level, coroutines, Invoke.
using System;
using System.Collections;

namespace UnityEngine
{
	/// <summary>
	/// Unity's MonoBehaviour also has StopCoroutine, InvokeRepeating and IsInvoking, which this
	/// stub lacks.
	/// </summary>
	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool m_started;
		[NonSerialized] internal bool m_startQueued;

		internal override void EngineAwake() { Messages.Call(this, "Awake"); }

		internal override void EngineEnable()
		{
			Messages.Call(this, "OnEnable");
			if (!m_started && !m_startQueued)
			{
				m_startQueued = true;
				Engine.QueueStart(this);
			}
		}

		internal override void EngineDisable() { Messages.Call(this, "OnDisable"); }
		internal override void EngineDestroy() { Messages.Call(this, "OnDestroy"); }

		//---------------------------------------------------------------------
		// Coroutines
		//---------------------------------------------------------------------
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return Engine.StartCoroutine(this, routine);
		}

		public Coroutine StartCoroutine(string methodName, object value)
		{
			IEnumerator routine = Messages.CallForResult(this, methodName, value) as IEnumerator;
			if (routine == null)
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			return Engine.StartCoroutine(this, routine);
		}

		public void StopAllCoroutines() { Engine.StopCoroutines(this); }

		//---------------------------------------------------------------------
		// Invoke
		//---------------------------------------------------------------------
		public void Invoke(string methodName, float time) { Engine.AddInvoke(this, methodName, time); }

		public void CancelInvoke() { Engine.CancelInvokes(this, null); }
		public void CancelInvoke(string methodName) { Engine.CancelInvokes(this, methodName); }
	}

	//-------------------------------------------------------------------------
	public class ScriptableObject : Object
	{
		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			so.name = string.Empty;
			Serialization.ApplyDefaults(so);
			so.EngineCreated();
			return so;
		}

		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)CreateInstance(typeof(T));
		}

		public ScriptableObject()
		{
			Engine.RegisterAsset(this);
		}

		internal void EngineCreated()
		{
			Messages.Call(this, "Awake");
			Messages.Call(this, "OnEnable");
		}

		internal void EngineDestroyed()
		{
			Messages.Call(this, "OnDisable");
			Messages.Call(this, "OnDestroy");
		}
	}
}
