using System;
using UnityEngine;

/// <summary>
/// A value moved by dragging that keeps its momentum after release, slows down, optionally drifts
/// back to its default, stays inside its limit (when the limit has a size), and is read through a
/// filtered value. Runs on real time, so it works while the game is paused.
/// </summary>
[Serializable]
public class MomentumScalar
{
	public float defaultValue;
	public bool returnToDefault;
	public float returnToDefaultFilter = 5f;
	public FloatRange limit = new FloatRange(0f, 0f);
	public float friction = 5f;
	public float filter = 15f;

	private float m_value;
	private float m_filteredValue;
	private float m_speed;
	private float m_dragDelta;
	private bool m_isPressed;

	/// <summary>
	/// Setting it moves the value there directly.
	/// </summary>
	public float FilteredValue
	{
		get { return m_filteredValue; }
		set
		{
			m_value = value;
			m_filteredValue = value;
		}
	}

	public float Speed
	{
		get { return m_speed; }
	}

	public static implicit operator float(MomentumScalar scalar)
	{
		return scalar.m_filteredValue;
	}

	//--- Methods ---
	public void Reset()
	{
		Reset(defaultValue);
	}

	public void Reset(float value)
	{
		m_value = value;
		m_filteredValue = value;
		m_speed = 0f;
		m_dragDelta = 0f;
	}

	public void Drag(float delta)
	{
		m_value += delta;
		m_dragDelta += delta;
	}

	public void SetIsPressed(bool isPressed)
	{
		m_isPressed = isPressed;
	}

	public void Update()
	{
		float deltaTime = Time.unscaledDeltaTime;
		if (deltaTime <= 0f)
		{
			return;
		}

		if (m_isPressed)
		{
			m_speed = m_dragDelta / deltaTime;
		}
		else
		{
			m_value += m_speed * deltaTime;
			m_speed = Mathf.Lerp(m_speed, 0f, friction * deltaTime);
			if (returnToDefault)
			{
				m_value = Mathf.Lerp(m_value, defaultValue, returnToDefaultFilter * deltaTime);
			}
		}
		m_dragDelta = 0f;

		if (limit.max > limit.min)
		{
			m_value = Mathf.Clamp(m_value, limit.min, limit.max);
		}
		m_filteredValue = Mathf.Lerp(m_filteredValue, m_value, filter * deltaTime);
	}
}
