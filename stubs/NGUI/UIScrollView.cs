// Stand-in for NGUI's UIScrollView: moves its content sideways under its panel's clip region.
// Moving the view shifts its transform and the panel's clipOffset the opposite way, so the clip
// region stays put on screen while the content slides. Momentum glides on and dies away; the
// content is then sprung back within the clip region. No touch drags it here.
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class UIScrollView : MonoBehaviour
{
	const float MomentumDampening = 9f;
	const float SpringStrength = 13f;

	/// <summary>The distance, in world units, still to glide.</summary>
	public Vector3 currentMomentum = Vector3.zero;

	UIPanel m_panel;
	Vector2 m_boundsMin;
	Vector2 m_boundsMax;
	bool m_springing;
	Vector3 m_springTarget;

	public UIPanel panel
	{
		get
		{
			if (!m_panel)
				m_panel = GetComponent<UIPanel>();
			return m_panel;
		}
	}

	public bool isDragging { get { return false; } }

	public void InvalidateBounds() {}

	public void ResetPosition()
	{
		SetDragAmount(0f, 0f, false);
	}

	/// <summary>0 puts the content's left at the clip region's left, 1 its right at the right.</summary>
	public void SetDragAmount(float x, float y, bool updateScrollbars)
	{
		if (!panel || !UpdateBounds())
			return;

		StopMoving();
		float xMin = m_boundsMin.x + x * ((m_boundsMax.x - m_boundsMin.x) - panel.width);
		MoveRelative(new Vector3((panel.clipOffset.x - panel.width * 0.5f) - xMin, 0f));
	}

	public void MoveRelative(Vector3 relative)
	{
		transform.localPosition += relative;
		if (panel)
		{
			Vector2 offset = panel.clipOffset;
			panel.clipOffset = new Vector2(offset.x - relative.x, offset.y - relative.y);
		}
	}

	/// <summary>Moves by a world-space offset.</summary>
	public void MoveAbsolute(Vector3 absolute)
	{
		Vector3 a = transform.InverseTransformPoint(absolute);
		Vector3 b = transform.InverseTransformPoint(Vector3.zero);
		MoveRelative(a - b);
	}

	/// <summary>Brings the content back within the clip region, at once or by a spring; true if it had strayed.</summary>
	public bool RestrictWithinBounds(bool instant)
	{
		if (!panel || !UpdateBounds())
			return false;

		float center = panel.clipOffset.x;
		Vector3 offset = new Vector3(Constrain(m_boundsMin.x, m_boundsMax.x, center - panel.width * 0.5f, center + panel.width * 0.5f), 0f);
		if (offset.sqrMagnitude < 0.0001f)
			return false;

		if (instant)
		{
			StopMoving();
			MoveRelative(offset);
		}
		else
		{
			currentMomentum = Vector3.zero;
			m_springTarget = transform.localPosition + offset;
			m_springing = true;
		}
		return true;
	}

	//---------------------------------------------------------------------------

	void LateUpdate()
	{
		float deltaTime = Time.unscaledDeltaTime;
		if (m_springing)
		{
			Vector3 remaining = m_springTarget - transform.localPosition;
			if (remaining.sqrMagnitude < 0.0001f)
			{
				MoveRelative(remaining);
				m_springing = false;
			}
			else
			{
				MoveRelative(remaining * (1f - Mathf.Exp(-SpringStrength * deltaTime)));
			}
		}
		else if (currentMomentum != Vector3.zero)
		{
			Vector3 step = currentMomentum * (1f - Mathf.Exp(-MomentumDampening * deltaTime));
			currentMomentum -= step;
			MoveAbsolute(step);
			if (currentMomentum.sqrMagnitude < 0.0001f)
			{
				currentMomentum = Vector3.zero;
				RestrictWithinBounds(false);
			}
		}
	}

	void StopMoving()
	{
		currentMomentum = Vector3.zero;
		m_springing = false;
	}

	// How far content [cMin, cMax] must move to sit within [aMin, aMax], or, when larger, to cover it.
	static float Constrain(float cMin, float cMax, float aMin, float aMax)
	{
		bool fits = (cMax - cMin) <= (aMax - aMin);
		if (fits ? cMin < aMin : cMin > aMin) return aMin - cMin;
		if (fits ? cMax > aMax : cMax < aMax) return aMax - cMax;
		return 0f;
	}

	// Measured afresh on each use, so content added since needs no invalidation.
	bool UpdateBounds()
	{
		return NGUITools.CalculateRelativeBounds(transform, out m_boundsMin, out m_boundsMax);
	}
}
