// Stand-in for NGUI's UIScrollView: moves its content under its panel's clip region. Moving the
// view shifts its transform and the panel's clipOffset the opposite way, so the clip region stays
// put on screen while the content slides. Drags (through UIDragScrollView) move it and leave
// momentum, which glides on and dies away; the content is then sprung back within the clip region.
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class UIScrollView : MonoBehaviour
{
	public enum Movement
	{
		Horizontal,
		Vertical,
		Unrestricted,
	}

	public enum DragEffect
	{
		None,
		Momentum,
		MomentumAndSpring,
	}

	const float MomentumDampening = 9f;
	const float SpringStrength = 13f;

	public Movement movement = Movement.Horizontal;
	public DragEffect dragEffect = DragEffect.MomentumAndSpring;
	public bool restrictWithinPanel = true;
	public float momentumAmount = 35f;

	/// <summary>The distance, in world units, still to glide.</summary>
	public Vector3 currentMomentum = Vector3.zero;

	UIPanel m_panel;
	bool m_isDragging;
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

	public bool isDragging { get { return m_isDragging; } }

	bool CanMoveX { get { return movement != Movement.Vertical; } }
	bool CanMoveY { get { return movement != Movement.Horizontal; } }

	public void InvalidateBounds() {}

	public void ResetPosition()
	{
		SetDragAmount(0f, 0f, false);
	}

	/// <summary>0,0 puts the content's top left at the clip region's top left, 1,1 its bottom right at the bottom right.</summary>
	public void SetDragAmount(float x, float y, bool updateScrollbars)
	{
		if (!panel || !UpdateBounds())
			return;

		StopMoving();
		Vector2 center = panel.ClipCenter;
		float halfW = panel.width * 0.5f;
		float halfH = panel.height * 0.5f;
		Vector3 shift = Vector3.zero;
		if (CanMoveX)
		{
			float xMin = m_boundsMin.x + x * ((m_boundsMax.x - m_boundsMin.x) - panel.width);
			shift.x = xMin - (center.x - halfW);
		}
		if (CanMoveY)
		{
			float yMax = m_boundsMax.y - y * ((m_boundsMax.y - m_boundsMin.y) - panel.height);
			shift.y = yMax - (center.y + halfH);
		}
		MoveRelative(-shift);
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

		Vector2 center = panel.ClipCenter;
		Vector3 offset = Vector3.zero;
		if (CanMoveX)
			offset.x = Constrain(m_boundsMin.x, m_boundsMax.x, center.x - panel.width * 0.5f, center.x + panel.width * 0.5f);
		if (CanMoveY)
			offset.y = Constrain(m_boundsMin.y, m_boundsMax.y, center.y - panel.height * 0.5f, center.y + panel.height * 0.5f);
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

	public void Press(bool pressed)
	{
		m_isDragging = pressed;
		if (pressed)
		{
			StopMoving();
		}
		else if (currentMomentum.sqrMagnitude < 0.0001f && restrictWithinPanel && dragEffect == DragEffect.MomentumAndSpring)
		{
			RestrictWithinBounds(false);
		}
	}

	/// <summary>A drag step, in the view's local units.</summary>
	public void Drag(Vector2 delta)
	{
		Vector3 relative = new Vector3(CanMoveX ? delta.x : 0f, CanMoveY ? delta.y : 0f);
		MoveRelative(relative);
		if (dragEffect != DragEffect.None)
			currentMomentum = (transform.TransformPoint(relative) - transform.TransformPoint(Vector3.zero)) * (momentumAmount * 0.01f);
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
		else if (!m_isDragging && currentMomentum != Vector3.zero)
		{
			Vector3 step = currentMomentum * (1f - Mathf.Exp(-MomentumDampening * deltaTime));
			currentMomentum -= step;
			MoveAbsolute(step);
			if (currentMomentum.sqrMagnitude < 0.0001f)
			{
				currentMomentum = Vector3.zero;
				if (restrictWithinPanel && dragEffect == DragEffect.MomentumAndSpring)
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
		return NGUITools.CalculateRelativeBounds(transform, transform, false, out m_boundsMin, out m_boundsMax);
	}
}
