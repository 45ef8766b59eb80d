/// <summary>
/// UILabel helpers.
/// </summary>
public static class UILabelExtension
{
	/// <summary>
	/// No theme leaves the label as it is.
	/// </summary>
	public static void ApplyTheme(this UILabel label, GUILabelTheme theme)
	{
		if (!theme)
		{
			return;
		}
		label.color = theme.color;
		label.effectStyle = theme.effectStyle;
		label.effectColor = theme.effectColor;
	}
}
