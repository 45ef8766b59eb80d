// Stand-in for GoKit's Go: starts tweens and drives them. Its object is made on first use and
// advances every running tween once a frame from Update, on unscaled time, since the game's
// screens animate while the game's time is stopped.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Go : MonoBehaviour
{
	static Go s_instance;

	List<AbstractGoTween> m_tweens = new List<AbstractGoTween>();

	static Go Instance
	{
		get
		{
			if (!s_instance)
			{
				var go = new GameObject("GoKit");
				DontDestroyOnLoad(go);
				s_instance = go.AddComponent<Go>();
			}
			return s_instance;
		}
	}

	public static GoTween to(object target, float duration, GoTweenConfig config)
	{
		var tween = new GoTween(target, duration, config);
		tween.play();
		return tween;
	}

	public static GoTween from(object target, float duration, GoTweenConfig config)
	{
		var tween = new GoTween(target, duration, config);
		tween.isFrom = true;
		tween.play();
		return tween;
	}

	public static void addTween(AbstractGoTween tween)
	{
		var tweens = Instance.m_tweens;
		if (!tweens.Contains(tween))
			tweens.Add(tween);
	}

	public static bool removeTween(AbstractGoTween tween)
	{
		if (!s_instance || !s_instance.m_tweens.Remove(tween))
			return false;
		tween.Kill();
		return true;
	}

	/// <summary>Stops every tween of the target where it is, without firing complete handlers.</summary>
	public static void killAllTweensWithTarget(object target)
	{
		if (!s_instance)
			return;
		var tweens = s_instance.m_tweens;
		for (int i = tweens.Count - 1; i >= 0; i--)
		{
			if (tweens[i].HasTarget(target))
			{
				tweens[i].Kill();
				tweens.RemoveAt(i);
			}
		}
	}

	//---------------------------------------------------------------------------

	void Update()
	{
		float deltaTime = Time.unscaledDeltaTime;
		var running = m_tweens.ToArray();
		foreach (var tween in running)
		{
			bool done;
			try
			{
				done = tween.Update(deltaTime);
			}
			catch (Exception e)
			{
				Debug.LogError("GoKit: tween dropped: " + e);
				done = true;
			}
			if (done)
				m_tweens.Remove(tween);
		}
	}
}
