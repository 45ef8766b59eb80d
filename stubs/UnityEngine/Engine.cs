// Part of the Unity stand-in: the world (root objects, scripts, coroutines, invokes, pending destroys and
// scene loads) and the frame with Unity's order of calls. EngineLoop is its face to the host.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	internal static class Engine
	{
		private sealed class InvokeEntry
		{
			public MonoBehaviour owner;
			public string methodName;
			public double time;
		}

		private static readonly List<GameObject> s_roots = new List<GameObject>();
		private static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		private static readonly List<MonoBehaviour> s_startQueue = new List<MonoBehaviour>();
		private static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		private static readonly List<InvokeEntry> s_invokes = new List<InvokeEntry>();
		private static readonly List<Object> s_destroyQueue = new List<Object>();
		private static readonly List<KeyValuePair<Object, double>> s_delayedDestroys = new List<KeyValuePair<Object, double>>();
		private static readonly List<ScriptableObject> s_assets = new List<ScriptableObject>();
		private static readonly List<string> s_sceneLoads = new List<string>();
		private static readonly List<Action> s_endOfFrameWork = new List<Action>();
		private static int s_fixedStep;
		private static bool s_inEndOfFrame;
		private static string s_buildingScene;
		private static int s_sleeping;
		internal static string s_activeScene = string.Empty;
		internal static GameObject s_prefabHolder;

		//---------------------------------------------------------------------
		// Registry
		//---------------------------------------------------------------------
		internal static void AddRoot(GameObject go)
		{
			// An object made while a scene builder runs belongs to that scene, otherwise to the
			// active one; UnloadScene later picks roots by this name.
			if (go.m_scene == null) { go.m_scene = s_buildingScene ?? s_activeScene; }
			s_roots.Add(go);
		}

		internal static void RemoveRoot(GameObject go) { RemoveRef(s_roots, go); }

		internal static void RemoveRef<T>(List<T> list, T item) where T : class
		{
			int i = IndexOfRef(list, item);
			if (i >= 0) { list.RemoveAt(i); }
		}

		internal static int IndexOfRef<T>(List<T> list, T item) where T : class
		{
			for (int i = 0; i < list.Count; i++)
			{
				if (ReferenceEquals(list[i], item)) { return i; }
			}
			return -1;
		}

		internal static void Register(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if ((object)mb != null) { s_behaviours.Add(mb); }
			c.EngineRegister(true);
		}

		internal static void RegisterAsset(ScriptableObject so) { s_assets.Add(so); }

		internal static IEnumerable<GameObject> ActiveObjects()
		{
			Stack<GameObject> stack = new Stack<GameObject>();
			for (int i = s_roots.Count - 1; i >= 0; i--) { stack.Push(s_roots[i]); }
			while (stack.Count > 0)
			{
				GameObject go = stack.Pop();
				// Skipping an inactive or destroyed object before its children are pushed drops
				// its whole subtree. Only objects active in the hierarchy come out, depth first,
				// with roots and siblings in list order.
				if (!go.m_activeSelf || go.m_destroyed) { continue; }
				yield return go;
				List<Transform> children = go.m_transform.m_children;
				for (int i = children.Count - 1; i >= 0; i--) { stack.Push(children[i].m_gameObject); }
			}
		}

		internal static void FindObjects(Type type, List<Object> result)
		{
			if (typeof(GameObject).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type) || type == typeof(Object))
			{
				foreach (GameObject go in ActiveObjects())
				{
					if (type.IsInstanceOfType(go)) { result.Add(go); }
					foreach (Component c in go.m_components)
					{
						if (type.IsInstanceOfType(c) && !c.m_destroyed) { result.Add(c); }
					}
				}
			}
			// Asking for Object itself gets both scene objects and assets. A ScriptableObject type
			// gets only assets, and GameObject or Component types get none.
			if (!typeof(GameObject).IsAssignableFrom(type) && !typeof(Component).IsAssignableFrom(type))
			{
				foreach (ScriptableObject so in s_assets)
				{
					if (type.IsInstanceOfType(so) && !so.m_destroyed) { result.Add(so); }
				}
			}
		}

		// GameObject.Find: a name, or a path of names ("a/b/c"; "/a/b" starts at a root). Active objects only.
		internal static GameObject FindByPath(string path)
		{
			if (string.IsNullOrEmpty(path)) { return null; }
			bool fromRoot = path[0] == '/';
			string[] parts = (fromRoot ? path.Substring(1) : path).Split('/');
			foreach (GameObject go in ActiveObjects())
			{
				if (go.name != parts[0]) { continue; }
				// With a leading slash the first name must be a root; without one it may be any
				// active object. If the rest of the path fails under one match, the search goes on
				// to the next.
				if (fromRoot && (object)go.m_transform.m_parent != null) { continue; }
				GameObject found = Descend(go, parts, 1);
				if ((object)found != null) { return found; }
			}
			return null;
		}

		private static GameObject Descend(GameObject go, string[] parts, int index)
		{
			if (index == parts.Length) { return go; }
			foreach (Transform child in go.m_transform.m_children)
			{
				GameObject c = child.m_gameObject;
				if (c.m_activeSelf && c.name == parts[index])
				{
					GameObject found = Descend(c, parts, index + 1);
					if ((object)found != null) { return found; }
				}
			}
			return null;
		}

		//---------------------------------------------------------------------
		// Lifecycle
		//---------------------------------------------------------------------
		// Brings a component's state in line with its object: Awake once active, OnEnable / OnDisable as it
		// goes live or not; an object that goes inactive loses its coroutines.
		internal static void RefreshComponent(Component c)
		{
			if (s_sleeping > 0 || c.m_destroyed || (object)c.m_gameObject == null) { return; }
			GameObject go = c.m_gameObject;
			if (go.m_destroyed) { return; }
			bool active = go.activeInHierarchy;
			if (active && !c.m_awakened)
			{
				c.m_awakened = true;
				c.EngineAwake();
				// Awake may destroy the component or deactivate its object, so activity is read
				// again before deciding on OnEnable.
				if (c.m_destroyed) { return; }
				active = go.activeInHierarchy;
			}
			bool live = active && c.m_awakened && c.EngineEnabled;
			if (live && !c.m_live)
			{
				c.m_live = true;
				c.EngineEnable();
			}
			else if (!live && c.m_live)
			{
				c.m_live = false;
				c.EngineDisable();
			}
			if (!go.activeInHierarchy && c is MonoBehaviour)
			{
				StopCoroutines((MonoBehaviour)c);
			}
		}

		// A child that is inactive itself can't have changed, unless the changes waited for a scene build (all).
		internal static void RefreshHierarchy(GameObject go, bool all = false)
		{
			if (go.m_destroyed) { return; }
			foreach (Component c in go.m_components.ToArray())
			{
				if ((object)c.m_gameObject == (object)go) { RefreshComponent(c); }
			}
			foreach (Transform child in go.m_transform.m_children.ToArray())
			{
				if (all || child.m_gameObject.m_activeSelf) { RefreshHierarchy(child.m_gameObject, all); }
			}
		}

		internal static void QueueStart(MonoBehaviour mb) { s_startQueue.Add(mb); }

		private static void RunStarts()
		{
			while (s_startQueue.Count > 0)
			{
				// Starts queued during this batch run in a fresh batch within the same call. A
				// script that is not live has its m_startQueued cleared and gets no Start now.
				MonoBehaviour[] batch = s_startQueue.ToArray();
				s_startQueue.Clear();
				foreach (MonoBehaviour mb in batch)
				{
					mb.m_startQueued = false;
					if (mb.m_destroyed || mb.m_started || !mb.m_live) { continue; }
					mb.m_started = true;
					Messages.Call(mb, "Start");
				}
			}
		}

		private static void CallAll(string message)
		{
			foreach (MonoBehaviour mb in s_behaviours.ToArray())
			{
				if (mb.m_live && mb.m_started && !mb.m_destroyed)
				{
					Messages.Call(mb, message);
				}
			}
		}

		// OnApplicationPause, OnApplicationFocus, OnApplicationQuit: every script on an active object.
		internal static void CallAllActive(string message, object arg)
		{
			foreach (MonoBehaviour mb in s_behaviours.ToArray())
			{
				if (mb.m_awakened && !mb.m_destroyed && mb.m_gameObject.activeInHierarchy)
				{
					if (arg == null) { Messages.Call(mb, message); }
					else { Messages.Call(mb, message, arg); }
				}
			}
		}

		//---------------------------------------------------------------------
		// The frame
		//---------------------------------------------------------------------
		internal static void Step()
		{
			Time.BeginFrame();
			Input.BeginFrame();
			for (int i = s_delayedDestroys.Count - 1; i >= 0; i--)
			{
				if (s_delayedDestroys[i].Value <= Time.s_time + 1e-6)
				{
					Object o = s_delayedDestroys[i].Key;
					s_delayedDestroys.RemoveAt(i);
					if (o) { QueueDestroy(o, 0f); }
				}
			}
			RunStarts();

			// Catch-up loop, with a fixed delta of 0.02 as an example. At time 1/60, 0 + 0.02 >
			// 0.0167, so no fixed step runs. At 2/60 ≈ 0.033 one step runs and fixedTime becomes
			// 0.02. The 1e-6 absorbs float error.
			while (Time.s_fixedTime + Time.s_fixedDeltaTime <= Time.s_time + 1e-6)
			{
				Time.s_fixedTime += Time.s_fixedDeltaTime;
				Time.s_inFixedStep = true;
				s_fixedStep++;
				RunStarts();
				CallAll("FixedUpdate");
				Physics2D.Simulate(Time.s_fixedDeltaTime);
				ResumeCoroutines(Coroutine.Wait.FixedUpdate);
				Time.s_inFixedStep = false;
			}

			RunStarts();
			CallAll("Update");
			RunInvokes();
			ResumeCoroutines(Coroutine.Wait.NextFrame);
			CallAll("LateUpdate");

			s_inEndOfFrame = true;
			ResumeCoroutines(Coroutine.Wait.EndOfFrame);
			s_inEndOfFrame = false;

			FlushDestroys();
			ProcessSceneLoads();
			FinishEndOfFrameWork();
		}

		// Work that must be finished before the next frame (web requests).
		internal static void AddEndOfFrameWork(Action work) { s_endOfFrameWork.Add(work); }

		private static void FinishEndOfFrameWork()
		{
			while (s_endOfFrameWork.Count > 0)
			{
				Action[] work = s_endOfFrameWork.ToArray();
				s_endOfFrameWork.Clear();
				foreach (Action a in work)
				{
					try { a(); }
					catch (Exception e) { Debug.LogException(e); }
				}
			}
		}

		//---------------------------------------------------------------------
		// Coroutines
		//---------------------------------------------------------------------
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null) { throw new ArgumentNullException("routine"); }
			if (owner.m_destroyed || (object)owner.m_gameObject == null || !owner.m_gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine();
			co.m_owner = owner;
			co.m_stack.Add(routine);
			s_coroutines.Add(co);
			Advance(co);
			return co;
		}

		// Runs the coroutine until it yields something to wait for, or ends.
		private static void Advance(Coroutine co)
		{
			while (!co.m_done)
			{
				if (co.m_owner.m_destroyed) { Finish(co); return; }
				IEnumerator top = co.m_stack[co.m_stack.Count - 1];
				bool moved;
				co.m_wait = Coroutine.Wait.None;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Finish(co);
					return;
				}
				// The coroutine was finished while its own step ran, for example by stopping its
				// owner's coroutines, so it is neither resumed nor made to wait.
				if (co.m_done) { return; }
				if (!moved)
				{
					co.m_stack.RemoveAt(co.m_stack.Count - 1);
					if (co.m_stack.Count == 0) { Finish(co); return; }
					continue;
				}
				object yielded = top.Current;
				co.m_waitOn = null;
				if (yielded is IEnumerator)
				{
					co.m_stack.Add((IEnumerator)yielded);
					continue;
				}
				if (yielded is Coroutine)
				{
					Coroutine other = (Coroutine)yielded;
					if (other.m_done) { continue; }
					co.m_wait = Coroutine.Wait.Coroutine;
					co.m_waitOn = other;
					if (other.m_waiters == null) { other.m_waiters = new List<Coroutine>(); }
					other.m_waiters.Add(co);
					return;
				}
				// Every plain wait resumes no earlier than the next frame. WaitForEndOfFrame
				// lowers this to the current frame unless the end-of-frame phase is already
				// running.
				co.m_resumeFrame = Time.s_frameCount + 1;
				if (yielded is WaitForSeconds)
				{
					co.m_wait = Coroutine.Wait.Seconds;
					co.m_resumeTime = Time.s_time + ((WaitForSeconds)yielded).m_Seconds;
				}
				else if (yielded is WaitForFixedUpdate)
				{
					co.m_wait = Coroutine.Wait.FixedUpdate;
					co.m_resumeFixedStep = s_fixedStep + 1;
				}
				else if (yielded is WaitForEndOfFrame)
				{
					co.m_wait = Coroutine.Wait.EndOfFrame;
					co.m_resumeFrame = s_inEndOfFrame ? Time.s_frameCount + 1 : Time.s_frameCount;
				}
				else if (yielded is AsyncOperation)
				{
					co.m_wait = Coroutine.Wait.Operation;
					co.m_waitOn = yielded;
				}
				else
				{
					co.m_wait = Coroutine.Wait.NextFrame;
				}
				return;
			}
		}

		private static void Finish(Coroutine co)
		{
			if (co.m_done) { return; }
			co.m_done = true;
			if (co.m_waiters == null) { return; }
			foreach (Coroutine waiter in co.m_waiters)
			{
				if (!waiter.m_done && waiter.m_wait == Coroutine.Wait.Coroutine && ReferenceEquals(waiter.m_waitOn, co))
				{
					// A waiter resumes at once, inside whatever phase finished this coroutine, and
					// only if it still waits on this one.
					Advance(waiter);
				}
			}
		}

		private static void ResumeCoroutines(Coroutine.Wait phase)
		{
			if (s_coroutines.Count == 0) { return; }
			foreach (Coroutine co in s_coroutines.ToArray())
			{
				if (co.m_done) { continue; }
				bool ready = false;
				switch (co.m_wait)
				{
					case Coroutine.Wait.NextFrame:
						ready = phase == Coroutine.Wait.NextFrame && Time.s_frameCount >= co.m_resumeFrame;
						break;
					case Coroutine.Wait.Seconds:
						ready = phase == Coroutine.Wait.NextFrame && Time.s_frameCount >= co.m_resumeFrame
							&& Time.s_time + 1e-5 >= co.m_resumeTime;
						break;
					case Coroutine.Wait.Operation:
						ready = phase == Coroutine.Wait.NextFrame && Time.s_frameCount >= co.m_resumeFrame
							&& ((AsyncOperation)co.m_waitOn).isDone;
						break;
					case Coroutine.Wait.FixedUpdate:
						ready = phase == Coroutine.Wait.FixedUpdate && s_fixedStep >= co.m_resumeFixedStep;
						break;
					case Coroutine.Wait.EndOfFrame:
						ready = phase == Coroutine.Wait.EndOfFrame && Time.s_frameCount >= co.m_resumeFrame;
						break;
				}
				if (ready) { Advance(co); }
			}
			s_coroutines.RemoveAll(c => c.m_done);
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine co in s_coroutines.ToArray())
			{
				if (!co.m_done && ReferenceEquals(co.m_owner, owner)) { Finish(co); }
			}
		}

		//---------------------------------------------------------------------
		// Invoke
		//---------------------------------------------------------------------
		internal static void AddInvoke(MonoBehaviour owner, string methodName, float time)
		{
			InvokeEntry e = new InvokeEntry();
			e.owner = owner;
			e.methodName = methodName;
			e.time = Time.s_time + time;
			s_invokes.Add(e);
		}

		internal static void CancelInvokes(MonoBehaviour owner, string methodName)
		{
			s_invokes.RemoveAll(e => ReferenceEquals(e.owner, owner) && (methodName == null || e.methodName == methodName));
		}

		private static void RunInvokes()
		{
			foreach (InvokeEntry e in s_invokes.ToArray())
			{
				if (!s_invokes.Contains(e)) { continue; }
				if (e.owner.m_destroyed) { s_invokes.Remove(e); continue; }
				if (Time.s_time + 1e-5 < e.time) { continue; }
				s_invokes.Remove(e);
				if (!Messages.Call(e.owner, e.methodName))
				{
					Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.methodName + " couldn't be called.");
				}
			}
		}

		//---------------------------------------------------------------------
		// Destroy
		//---------------------------------------------------------------------
		internal static void QueueDestroy(Object obj, float t)
		{
			if (t > 0f)
			{
				s_delayedDestroys.Add(new KeyValuePair<Object, double>(obj, Time.s_time + t));
				return;
			}
			if (obj.m_destroyPending) { return; }
			obj.m_destroyPending = true;
			s_destroyQueue.Add(obj);
		}

		internal static void FlushDestroys()
		{
			while (s_destroyQueue.Count > 0)
			{
				Object[] batch = s_destroyQueue.ToArray();
				s_destroyQueue.Clear();
				foreach (Object o in batch) { DestroyNow(o); }
			}
			s_behaviours.RemoveAll(b => b.m_destroyed);
			s_assets.RemoveAll(a => a.m_destroyed);
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.m_destroyed) { return; }
			if (obj is GameObject)
			{
				DestroyGameObject((GameObject)obj);
			}
			else if (obj is Transform)
			{
				obj.m_destroyPending = false;
				Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
			}
			else if (obj is Component)
			{
				Component c = (Component)obj;
				if (c.m_live) { c.m_live = false; c.EngineDisable(); }
				if (c.m_awakened && !c.m_destroyed) { c.EngineDestroy(); }
				if ((object)c.m_gameObject != null) { RemoveRef(c.m_gameObject.m_components, c); }
				MarkDestroyed(c);
			}
			else
			{
				obj.m_destroyed = true;
				if (obj is ScriptableObject) { ((ScriptableObject)obj).EngineDestroyed(); }
			}
		}

		private static void DestroyGameObject(GameObject go)
		{
			List<GameObject> tree = new List<GameObject>();
			CollectTree(go, tree);
			foreach (GameObject g in tree)
			{
				foreach (Component c in g.m_components.ToArray())
				{
					if (c.m_live) { c.m_live = false; c.EngineDisable(); }
				}
			}
			foreach (GameObject g in tree)
			{
				foreach (Component c in g.m_components.ToArray())
				{
					if (c.m_awakened && !c.m_destroyed) { c.EngineDestroy(); }
				}
			}
			Transform t = go.m_transform;
			// Only the top object is unlinked from its parent or the root list; its descendants
			// stay attached to it and are marked destroyed below.
			if ((object)t.m_parent != null) { RemoveRef(t.m_parent.m_children, t); }
			else { RemoveRoot(go); }
			foreach (GameObject g in tree)
			{
				foreach (Component c in g.m_components) { MarkDestroyed(c); }
				g.m_destroyed = true;
			}
		}

		private static void CollectTree(GameObject go, List<GameObject> tree)
		{
			tree.Add(go);
			foreach (Transform child in go.m_transform.m_children) { CollectTree(child.m_gameObject, tree); }
		}

		private static void MarkDestroyed(Component c)
		{
			if (c.m_destroyed) { return; }
			c.m_destroyed = true;
			c.EngineRegister(false);
			MonoBehaviour mb = c as MonoBehaviour;
			if ((object)mb != null)
			{
				StopCoroutines(mb);
				CancelInvokes(mb, null);
			}
		}

		//---------------------------------------------------------------------
		// Scenes
		//---------------------------------------------------------------------
		internal static void QueueSceneLoad(string name) { s_sceneLoads.Add(name); }

		private static void ProcessSceneLoads()
		{
			while (s_sceneLoads.Count > 0)
			{
				string name = s_sceneLoads[0];
				s_sceneLoads.RemoveAt(0);
				LoadScene(name, true);
			}
		}

		// As Unity loads a scene: the old one goes (unless additive), the host builds the new one's objects, and
		// only then do they wake (Awake, OnEnable), so that a script's Awake sees the scene as built.
		internal static void LoadScene(string name, bool additive)
		{
			if (EngineLoop.SceneBuilder == null)
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded: there is no scene builder.");
				return;
			}
			if (!additive)
			{
				foreach (GameObject root in s_roots.ToArray())
				{
					if (!root.m_dontDestroyOnLoad && !ReferenceEquals(root, s_prefabHolder)) { DestroyNow(root); }
				}
				FlushDestroys();
				s_activeScene = name;
			}
			string previous = s_buildingScene;
			s_buildingScene = name;
			s_sleeping++;
			try
			{
				EngineLoop.SceneBuilder(name);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			finally
			{
				s_buildingScene = previous;
				s_sleeping--;
			}
			// A load started from inside a scene builder leaves waking to the outermost load,
			// which then refreshes every root with all set.
			if (s_sleeping == 0)
			{
				foreach (GameObject root in s_roots.ToArray()) { RefreshHierarchy(root, true); }
			}
		}

		internal static void UnloadScene(string name)
		{
			foreach (GameObject root in s_roots.ToArray())
			{
				if (root.m_scene == name && !root.m_dontDestroyOnLoad) { DestroyNow(root); }
			}
		}

		//---------------------------------------------------------------------
		// A fresh world
		//---------------------------------------------------------------------
		internal static void Reset()
		{
			foreach (GameObject root in s_roots.ToArray()) { DestroyNow(root); }
			FlushDestroys();
			foreach (ScriptableObject so in s_assets.ToArray()) { DestroyNow(so); }
			// These are marked done without Finish, so coroutines waiting on them are not resumed.
			foreach (Coroutine co in s_coroutines) { co.m_done = true; }
			s_roots.Clear();
			s_behaviours.Clear();
			s_startQueue.Clear();
			s_coroutines.Clear();
			s_invokes.Clear();
			s_destroyQueue.Clear();
			s_delayedDestroys.Clear();
			s_assets.Clear();
			s_sceneLoads.Clear();
			s_endOfFrameWork.Clear();
			s_fixedStep = 0;
			s_inEndOfFrame = false;
			s_buildingScene = null;
			s_sleeping = 0;
			s_activeScene = string.Empty;
			s_prefabHolder = null;
		}
	}
}
