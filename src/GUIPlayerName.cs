/*
 * Shows the local player's name and avatar and lets the player edit either one, saving changes
 * through SaveGameManager and raising the AvatarChanged and NameChanged events. Awake subscribes
 * to the two edit buttons, and OnEnable fills in the saved values. A single m_isEditing flag
 * covers both modes, so only one edit can be open at a time. Each Start method returns early while
 * that flag is set, so callers stop the current edit first. Each start and stop raises EditStarted
 * or EditStopped once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GUIPlayerName : MonoBehaviour
{
	[Header("Avatar")]
	public UISprite avatarSprite;
	public GUIButton avatarEditButton;
	public GUITransition avatarEditTransition;
	public UIGrid avatarGrid;
	public GUIElement_HubPlayerAvatar avatarPrefab;

	[Header("Name")]
	public UIInput nameInput;
	public GUIButton nameEditButton;
	public GUITransition recentNamesTransition;
	public UIWidget recentNamesBackground;
	public int recentNamesBaseHeight = 200;
	public GUIElementList recentNamesList;
	public int recentNamesMaxCount = 4;

	public Action EditStarted;
	public Action EditStopped;

	public Action<Item> AvatarChanged;
	public Action<string> NameChanged;

	private List<GUIElement_HubPlayerAvatar> m_avatars = new List<GUIElement_HubPlayerAvatar>();
	private bool m_nameInputIsModified;
	private bool m_isEditing;

	public bool IsEditing { get { return m_isEditing; } }

	/// <summary>
	/// Tells the active mode from the avatar button's selected state, because m_isEditing alone
	/// does not record which edit is open.
	/// </summary>
	public void StopEditing()
	{
		if (m_isEditing)
		{
			if (avatarEditButton.IsSelected)
			{
				StopEditingAvatar();
			}
			else
			{
				StopEditingName();
			}
		}
	}

	#region Name Methods

	public void OnNameInputSelected()
	{
		StartEditingName();
	}

	public void OnNameInputDeselected()
	{
		StopEditingName();
	}

	public void OnNameInputModified()
	{
		m_nameInputIsModified = true;

		// Surrogate pairs are removed as the player types, and the value is reassigned only when
		// stripping actually changed it.
		string stripped = StringUtils.StripUnicodeSurrogates(nameInput.value);
		if (stripped != nameInput.value)
		{
			nameInput.value = stripped;
		}
	}

	public void OnNameInputSubmitted()
	{
		StopEditingName();
	}

	private void OnAvatarEditClicked(GUIButton button)
	{
		if (button.IsSelected)
		{
			// Any open name edit is closed and committed first; otherwise StartEditingAvatar would
			// return early on the shared flag.
			if (m_isEditing)
			{
				StopEditingName();
			}
			StartEditingAvatar();
		}
		else
		{
			StopEditingAvatar();
		}
	}

	private void OnAvatarClicked(GUIButton button)
	{
		GUIElement_HubPlayerAvatar avatarElement = m_avatars.Find(a => a.button == button);
		// Picking the avatar already in use changes nothing and leaves the grid open.
		if (avatarElement.Avatar != SaveGameManager.LocalPlayerAvatar)
		{
			SaveGameManager.LocalPlayerAvatar = avatarElement.Avatar;

			avatarSprite.spriteName = avatarElement.Avatar.iconName;
			if (AvatarChanged != null) { AvatarChanged(avatarElement.Avatar); }

			StopEditingAvatar();
		}
	}

	private void OnNameEditClicked(GUIButton button)
	{
		if (button.IsSelected)
		{
			// StopEditing may close either mode, which clears the flag so StartEditingName can
			// proceed.
			if (m_isEditing)
			{
				StopEditing();
			}
			StartEditingName();
		}
		else
		{
			StopEditingName();
		}
	}

	private void StartEditingAvatar()
	{
		if (m_isEditing) return;

		m_isEditing = true;

		if (nameEditButton.IsSelected)
		{
			// A typed but uncommitted name is saved before switching away, so it is not lost.
			if (m_nameInputIsModified)
			{
				SetNewPlayerName(nameInput.value);
			}
			nameEditButton.IsSelected = false;
			recentNamesTransition.Hide();
		}

		// rebuild our avatar list
		var itemSet = ItemManager.Instance.GetItemSet("avatar");
		foreach (var avatarItem in itemSet.items)
		{
			// Skips items that are neither available nor unlocked. Existing grid elements are
			// reused by matching item, so reopening never adds duplicate children or click
			// handlers.
			if (!avatarItem.IsAvailable && !avatarItem.Unlocked) continue;

			GUIElement_HubPlayerAvatar avatarElement = m_avatars.Find(a => a.Avatar == avatarItem);
			if (!avatarElement)
			{
				var go = NGUITools.AddChild(avatarGrid.gameObject, avatarPrefab.gameObject);
				avatarElement = go.GetComponent<GUIElement_HubPlayerAvatar>();

				m_avatars.Add(avatarElement);

				// listen to clicked event
				avatarElement.button.Clicked += OnAvatarClicked;
			}
			avatarElement.Setup(avatarItem);
		}

		avatarGrid.Reposition();

		avatarEditTransition.Show();

		Item currentAvatar = SaveGameManager.LocalPlayerAvatar;
		GUIElement_HubPlayerAvatar initialChoice = m_avatars.Find(a => a.Avatar == currentAvatar);
		if (!initialChoice)
		{
			// If the saved avatar has no element, the first grid entry gets focus instead; this
			// assumes at least one avatar passed the filter.
			initialChoice = m_avatars[0];
		}
		UICamera.selectedObject = initialChoice.gameObject;

		if (EditStarted != null) { EditStarted(); }
	}

	public void StopEditingAvatar()
	{
		if (m_isEditing)
		{
			m_isEditing = false;

			avatarEditButton.IsSelected = false;
			avatarEditTransition.Hide();

			UICamera.selectedObject = avatarEditButton.gameObject;

			if (EditStopped != null) { EditStopped(); }
		}
	}

	private void StartEditingName()
	{
		if (m_isEditing) return;

		m_isEditing = true;

		if (avatarEditButton.IsSelected)
		{
			avatarEditButton.IsSelected = false;
			avatarEditTransition.Hide();
		}

		// This is read before the button is forced to selected. It is true only when a click on
		// the edit button already selected it, not when focus landed on the input.
		bool showingList = nameEditButton.IsSelected;
		nameEditButton.IsSelected = true;
		m_nameInputIsModified = false;

		// only show the list if editing was started from the edit button and we have some
		if (showingList && SaveGameManager.RecentPlayerNames.Count > 1 && UICamera.currentScheme != UICamera.ControlScheme.Controller)
		{
			recentNamesList.ClearElements();

			var currentName = SaveGameManager.LocalPlayerName;

			foreach (var name in SaveGameManager.RecentPlayerNames)
			{
				if (name != currentName)
				{
					var listElement = recentNamesList.AddElement<GUIElement_RecentPlayer>();
					listElement.nameLabel.text = name;
					listElement.button.Clicked = OnRecentPlayerNameClicked;

					// The cap counts added elements; for example, with recentNamesMaxCount 4, the
					// fourth added name ends the loop.
					if (recentNamesList.ElementCount >= recentNamesMaxCount)
					{
						break;
					}
				}
			}

			recentNamesList.UpdateElementPositions();
			recentNamesBackground.height = recentNamesBaseHeight - (int)recentNamesList.AccumulatedSizeOffset.y;

			// show list
			recentNamesTransition.Show();

			var firstElement = recentNamesList.GetElementAt<GUIElement_RecentPlayer>(0);
			UICamera.selectedObject = firstElement.gameObject;
		}
		else
		{
			nameInput.isSelected = true;
		}

		if (EditStarted != null) { EditStarted(); }
	}

	private void StopEditingName()
	{
		if (m_isEditing)
		{
			m_isEditing = false;

			nameInput.isSelected = false;
			if (m_nameInputIsModified)
			{
				SetNewPlayerName(nameInput.value);
			}
			nameEditButton.IsSelected = false;
			recentNamesTransition.Hide();

			UICamera.selectedObject = nameEditButton.gameObject;

			if (EditStopped != null) { EditStopped(); }
		}
	}

	private void OnRecentPlayerNameClicked(GUIButton button)
	{
		if (recentNamesTransition.IsShowing)
		{
			// Clearing the flag stops StopEditingName from saving the input text a second time,
			// which would repeat the recent-name entry and the NameChanged event.
			m_nameInputIsModified = false;

			var listElement = recentNamesList.FindElement<GUIElement_RecentPlayer>(e => e.button == button);

			SetNewPlayerName(listElement.nameLabel.text);

			StopEditingName();
		}
	}

	/// <summary>
	/// Updates the recent list and the saved name, then mirrors the name into the input so the
	/// display matches what was stored.
	/// </summary>
	private void SetNewPlayerName(string newPlayerName)
	{
		SaveGameManager.AddRecentPlayerName(newPlayerName);
		SaveGameManager.LocalPlayerName = newPlayerName;

		nameInput.value = newPlayerName;

		if (NameChanged != null) { NameChanged(newPlayerName); }
	}

	#endregion

	private void OnEnable()
	{
		// Skipped while the managers are not ready, leaving the widgets unchanged.
		if (SaveGameManager.IsInstantiated && ItemManager.Instance != null)
		{
			nameInput.value = SaveGameManager.LocalPlayerName;
			avatarSprite.spriteName = SaveGameManager.LocalPlayerAvatar.iconName;
		}
	}

	private void Awake()
	{
		avatarEditButton.Clicked += OnAvatarEditClicked;

		nameEditButton.Clicked += OnNameEditClicked;
	}
}
