// Stand-in for Unity's coroutine types: what a coroutine may yield, and the handle StartCoroutine returns.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	// The engine's handle of a running coroutine: a stack of enumerators (nested IEnumerators run inside it).
	public sealed class Coroutine : YieldInstruction
	{
		internal enum Wait { None, NextFrame, Seconds, FixedUpdate, EndOfFrame, Coroutine, Operation }

		internal MonoBehaviour m_owner;
		internal readonly List<IEnumerator> m_stack = new List<IEnumerator>();
		internal Wait m_wait;
		internal int m_resumeFrame;
		internal int m_resumeFixedStep;
		internal double m_resumeTime;
		internal object m_waitOn;
		internal bool m_done;
		internal List<Coroutine> m_waiters;

		internal Coroutine() { }
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;

		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}

	// A scene load or unload; a load is done at the end of the frame.
	public class AsyncOperation : YieldInstruction
	{
		internal bool m_isDone;

		public bool isDone { get { return m_isDone; } }

		internal void Finish() { m_isDone = true; }
	}
}
