using UnityEngine;

/// <summary>
/// Takes the hub from one screen to another behind the named hub background. The transition sits
/// on top of the stack until the screen it covers has closed, and then gives its place to the
/// target, so anything set on the target just after TransitionTo is there when it opens.
/// </summary>
public class GUIScreen_HubScreenTransition : GUIScreen
{
	public GUITransition blinkTransition;
	public float minDuration = 0.1f;

	private GUIScreen m_target;
	private bool m_resetStack;

	//--- Methods ---
	/// <summary>
	/// False when a transition is already under way. With resetStack the target goes straight over
	/// the hub and title, whatever the stack held.
	/// </summary>
	public bool TransitionTo(GUIScreen screen, string backgroundName, bool resetStack = false, bool withBlink = false)
	{
		if (GUIScreenManager.IsScreenInStack(this))
		{
			return false;
		}

		m_target = screen;
		m_resetStack = resetStack;

		GUIPiece.Get<GUIPiece_HubScreenBackground>().ShowForScreen(screen, backgroundName);
		if (withBlink && blinkTransition)
		{
			blinkTransition.SnapShow();
			blinkTransition.Hide();
		}

		GUIScreenManager.PushScreen(this);
		return true;
	}

	//--- GUIScreen ---
	public override bool OnBack()
	{
		// Nothing to go back to until the target is open.
		return true;
	}

	public override void OnUpdate()
	{
		base.OnUpdate();

		if (GUIScreenManager.IsBlocked || TimeSinceOpen < minDuration)
		{
			return;
		}

		if (m_resetStack)
		{
			GUIScreen_Title title = GUIScreen.Get<GUIScreen_Title>();
			if (title.enableWorldHub)
			{
				GUIScreenManager.SetScreens(m_target, GUIScreen.Get<GUIScreen_Hub>(), title);
			}
			else
			{
				GUIScreenManager.SetScreens(m_target, title);
			}
		}
		else
		{
			GUIScreenManager.PopAndPushScreen(m_target);
		}
	}
}
