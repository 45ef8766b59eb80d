using System;
using I2.Loc;

/// <summary>
/// The game's side of the localisation: changing the language, and telling the game about it.
/// </summary>
public static class LocManager
{
	public static event Action LanguageChanged;

	public static void SetLanguage(string language)
	{
		if (LocalizationManager.CurrentLanguage == language)
			return;

		LocalizationManager.CurrentLanguage = language;

		if (LanguageChanged != null)
		{
			LanguageChanged();
		}
	}
}
