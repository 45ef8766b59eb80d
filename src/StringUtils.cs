using System.Text;

public static class StringUtils
{
	/// <summary>
	/// Drops the characters outside the basic plane (emoji and the like), which the game's fonts
	/// can't show.
	/// </summary>
	public static string StripUnicodeSurrogates(string text)
	{
		if (string.IsNullOrEmpty(text))
			return text;

		StringBuilder stripped = new StringBuilder(text.Length);
		foreach (char c in text)
		{
			if (!char.IsSurrogate(c))
			{
				stripped.Append(c);
			}
		}
		return stripped.ToString();
	}
}
