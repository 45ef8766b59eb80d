// Stand-in for I2 Localization's LocalizationManager. No language source ships, so a term
// translates to itself. The current language and its code are kept, in PlayerPrefs as I2 does.
using UnityEngine;

namespace I2.Loc
{
	public static class LocalizationManager
	{
		const string LanguageKey = "I2 Language";

		static readonly string[,] s_languages =
		{
			{ "English", "en" }, { "French", "fr" }, { "German", "de" }, { "Spanish", "es" },
			{ "Italian", "it" }, { "Portuguese", "pt" }, { "Russian", "ru" }, { "Japanese", "ja" },
			{ "Korean", "ko" }, { "Chinese", "zh" }, { "Dutch", "nl" }, { "Turkish", "tr" },
		};

		public static string CurrentLanguage
		{
			get { return PlayerPrefs.GetString(LanguageKey, "English"); }
			set { PlayerPrefs.SetString(LanguageKey, value); }
		}

		public static string CurrentLanguageCode
		{
			get
			{
				string language = CurrentLanguage;
				for (int i = 0; i < s_languages.GetLength(0); i++)
				{
					if (s_languages[i, 0] == language)
						return s_languages[i, 1];
				}
				return string.Empty;
			}
		}

		public static string GetTermTranslation(string term)
		{
			return term;
		}
	}
}
