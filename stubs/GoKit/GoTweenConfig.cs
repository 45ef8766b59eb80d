// Stand-in for GoKit's GoTweenConfig: which members of the target a tween drives, and how.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Records each member name with its end value and relative flag, plus delay, ease and complete
/// handlers; setters return the same config so calls chain, and names meet the target only when the
/// tween first advances.
/// </summary>
public class GoTweenConfig
{
	internal List<GoTweenProperty> properties = new List<GoTweenProperty>();
	internal float delay;
	internal GoEaseType easeType = GoEaseType.Linear;
	internal Action<AbstractGoTween> onCompleteHandler;

	GoTweenConfig Add(string member, object value, bool isRelative)
	{
		properties.Add(new GoTweenProperty(member, value, isRelative));
		return this;
	}

	public GoTweenConfig floatProp(string propertyName, float endValue, bool isRelative = false) { return Add(propertyName, endValue, isRelative); }
	public GoTweenConfig intProp(string propertyName, int endValue, bool isRelative = false) { return Add(propertyName, endValue, isRelative); }
	public GoTweenConfig colorProp(string propertyName, Color endValue, bool isRelative = false) { return Add(propertyName, endValue, isRelative); }

	public GoTweenConfig position(Vector3 endValue, bool isRelative = false) { return Add("position", endValue, isRelative); }
	public GoTweenConfig localPosition(Vector3 endValue, bool isRelative = false) { return Add("localPosition", endValue, isRelative); }

	public GoTweenConfig scale(float endValue, bool isRelative = false) { return Add("localScale", Vector3.one * endValue, isRelative); }
	public GoTweenConfig scale(Vector3 endValue, bool isRelative = false) { return Add("localScale", endValue, isRelative); }

	// Euler angles are tweened as three numbers; quaternions are interpolated.
	public GoTweenConfig rotation(Vector3 endValue, bool isRelative = false) { return Add("eulerAngles", endValue, isRelative); }
	public GoTweenConfig rotation(Quaternion endValue, bool isRelative = false) { return Add("rotation", endValue, isRelative); }
	public GoTweenConfig localRotation(Vector3 endValue, bool isRelative = false) { return Add("localEulerAngles", endValue, isRelative); }
	public GoTweenConfig localRotation(Quaternion endValue, bool isRelative = false) { return Add("localRotation", endValue, isRelative); }

	public GoTweenConfig setDelay(float seconds)
	{
		delay = seconds;
		return this;
	}

	public GoTweenConfig setEaseType(GoEaseType type)
	{
		easeType = type;
		return this;
	}

	public GoTweenConfig onComplete(Action<AbstractGoTween> handler)
	{
		onCompleteHandler += handler;
		return this;
	}
}
