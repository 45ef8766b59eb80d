/*
 * A ScriptableObject that holds, for each button look, a sprite name, a label theme and a tint
 * colour, plus shared scale factors and a content offset, and applies them to a GUIButton.
 * ApplyToButton works in four passes. It picks the sprite from the state, with focus taking
 * priority over disabled. It shifts the content by an offset scaled to the sprite's real size. It
 * scales the content, or the whole button, relative to its initial scale. It then tints the
 * content widgets and re-themes the content labels. Under touch control, the caller's focus flag
 * is replaced by whether the state is Selected.
 */
using UnityEngine;

public class GUIButtonTheme : ScriptableObject
{
	// Normal
	[Header("Normal")]
	public string normalSpriteName;
	public GUILabelTheme normalContentLabelTheme;
	
	// Pressed
	[Header("Pressed")]
	public string pressedSpriteName;
	public GUILabelTheme selectedContentLabelTheme;
	
	// Normal + Focused
	[Header("Normal + Focused")]
	public string normalFocusedSpriteName;
	public GUILabelTheme normalFocusedContentLabelTheme;
	
	// Pressed + Focused
	[Header("Pressed + Focused")]
	public string pressedFocusedSpriteName;
	
	// Normal + Disabled
	[Header("Normal + Disabled")]
	public string normalDisabledSpriteName;
	
	// Pressed + Disabled
	[Header("Pressed + Disabled")]
	public string pressedDisabledSpriteName;
	public GUILabelTheme normalDisabledContentLabelTheme;

	// Size and offset
	[Header("Size and offset")]
	public Vector2 defaultSpriteSize = new Vector2(512f, 512f);
	public Vector2 pressedContentOffset = new Vector2(0, -15);
	/// <summary>
	/// Both scales multiply button.InitialLocalScale, and when both stay at 1 the scaling pass is
	/// skipped entirely.
	/// </summary>
	public float pressedScale = 1f;
	public float selectedScale = 1f;
	
	public Color normalContentTintColour = Color.white;

	// Selected
	[Header("Selected")]
	public Color selectedContentTintColour = Color.white;
	public Color normalFocusedContentTintColour = Color.white;
	public Color normalDisabledContentTintColour = Color.white;
	
	public void ApplyToButton(GUIButton button, GUIButton.State state, bool isDisabled, bool isFocused)
	{
		if (UICamera.currentScheme == UICamera.ControlScheme.Touch)
		{
			// Touch input has no hover-style focus, so the passed flag is overwritten and a button
			// counts as focused only while Selected.
			isFocused = (state == GUIButton.State.Selected);
		}
		
		if (button.sprite)
		{
			switch (state)
			{
				case GUIButton.State.Normal:
				{
					// Focus is tested before disabled, so a focused disabled button shows the
					// normal-focused sprite.
					button.sprite.spriteName = (isFocused ? normalFocusedSpriteName : (isDisabled ? normalDisabledSpriteName : normalSpriteName));
					break;
				}
				
				case GUIButton.State.Pressed:
				{
					button.sprite.spriteName = (isFocused ? pressedFocusedSpriteName : (isDisabled ? pressedDisabledSpriteName : pressedSpriteName));
					break;
				}
				
				case GUIButton.State.Selected:
				{
					// Selected has no disabled variant and reuses the pressed sprite names.
					button.sprite.spriteName = (isFocused ? pressedFocusedSpriteName : pressedSpriteName);
					break;
				}
			}
			
			if (button.content)
			{
				// Every non-Normal state shifts the content by the scaled pressed offset; Normal
				// puts it back at its local origin.
				button.content.localPosition = (state == GUIButton.State.Normal ? Vector3.zero : CalculatePressedContentOffset(button.sprite));
			}
		}
		
		// With both factors at 1 this pass never writes localScale, so any scale set elsewhere is
		// left alone.
		if (pressedScale != 1f || selectedScale != 1f)
		{
			// The content transform is scaled when there is one; otherwise the whole button is.
			Transform scaleTarget = button.content ? button.content : button.transform;
			
			switch (state)
			{
				case GUIButton.State.Normal:
				{
					scaleTarget.localScale = button.InitialLocalScale;
					break;
				}
				
				case GUIButton.State.Pressed:
				{
					scaleTarget.localScale = button.InitialLocalScale * pressedScale;
					break;
				}
				
				case GUIButton.State.Selected:
				{
					scaleTarget.localScale = button.InitialLocalScale * selectedScale;
					break;
				}
			}
		}
		
		if (button.contentTintWidgets.Length > 0)
		{
			Color color = Color.white;
			// Selected is checked first, so it overrides focus and disabled; the label theme pass
			// below uses the same order.
			if (state == GUIButton.State.Selected)
			{
				color = selectedContentTintColour;
			}
			else if (isFocused)
			{
				color = normalFocusedContentTintColour;
			}
			else if (isDisabled)
			{
				color = normalDisabledContentTintColour;
			}
			else
			{
				color = normalContentTintColour;
			}
			
			foreach (UIWidget widget in button.contentTintWidgets)
			{
				widget.color = color;
			}
		}
		
		if (button.contentLabels.Length > 0)
		{
			GUILabelTheme theme = null;
			if (state == GUIButton.State.Selected)
			{
				theme = selectedContentLabelTheme;
			}
			else if (isFocused)
			{
				theme = normalFocusedContentLabelTheme;
			}
			else if (isDisabled)
			{
				theme = normalDisabledContentLabelTheme;
			}
			else
			{
				theme = normalContentLabelTheme;
			}
			
			foreach (UILabel label in button.contentLabels)
			{
				UILabelExtension.ApplyTheme(label, theme);
			}
		}
	}
	
	public Vector3 CalculatePressedContentOffset(UISprite sprite)
	{
		// Scales the offset per axis by actual/default size; e.g. a 256x128 sprite with default
		// 512x512 and offset (0,-15) gives (0, 128/512*-15) = (0, -3.75).
		return new Vector3(sprite.width / defaultSpriteSize.x * pressedContentOffset.x, sprite.height / defaultSpriteSize.y * pressedContentOffset.y);
	}
}
