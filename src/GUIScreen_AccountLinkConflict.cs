using UnityEngine;

/// <summary>
/// Shown when an account being linked already belongs to another player: both players side by
/// side, and the player picks the one to keep. Picking this device's player moves the account
/// over (it is struck out on the other side); picking the other makes this device that player.
/// </summary>
public class GUIScreen_AccountLinkConflict : GUIScreen
{
	public GUILinkConflictPlayer currentPlayer;
	public GUILinkConflictPlayer conflictPlayer;

	private OnlineTask_LinkAccount Task
	{
		get { return OnlineManager.Instance.CurrentTask as OnlineTask_LinkAccount; }
	}

	public bool ShouldShow
	{
		get
		{
			OnlineTask_LinkAccount task = Task;
			return task != null && task.HasLinkConflict;
		}
	}

	private void OnPlayerButtonClicked(GUIButton button)
	{
		OnlineTask_LinkAccount task = Task;
		if (task != null)
		{
			task.ResolveLinkConflict(button == conflictPlayer.button);
		}
		GUIScreenManager.PopScreen();
	}

	//--- GUIScreen ---
	public override void OnOpening()
	{
		base.OnOpening();

		OnlineTask_LinkAccount task = Task;
		if (task != null && task.HasLinkConflict)
		{
			currentPlayer.Setup(task.CurrentPlayer, null);
			conflictPlayer.Setup(task.ConflictPlayer, task.Account);
		}
	}

	public override void OnUpdate()
	{
		base.OnUpdate();

		// The conflict went away (e.g. the task was aborted): nothing left to choose.
		if (!IsTransitioning && !ShouldShow)
		{
			GUIScreenManager.PopScreen();
		}
	}

	public override bool OnBack()
	{
		// A player has to be picked.
		return true;
	}

	protected override void Awake()
	{
		base.Awake();

		currentPlayer.button.Clicked += OnPlayerButtonClicked;
		conflictPlayer.button.Clicked += OnPlayerButtonClicked;
	}
}
