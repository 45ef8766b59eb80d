// Stand-in for I2 Localization's LocalizationManager. No language source ships, so a term
// translates to itself. The current language and its code are kept, in PlayerPrefs as I2 does.
using System;
using System.Collections.Generic;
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

		public static event Action OnLocalizeEvent;

		public static string CurrentLanguage
		{
			get { return PlayerPrefs.GetString(LanguageKey, "English"); }
			set
			{
				if (value == CurrentLanguage)
					return;
				PlayerPrefs.SetString(LanguageKey, value);
				if (OnLocalizeEvent != null)
					OnLocalizeEvent();
			}
		}

		public static string CurrentLanguageCode
		{
			get { return GetLanguageCode(CurrentLanguage); }
			set { CurrentLanguage = GetLanguageFromCode(value); }
		}

		public static List<string> GetAllLanguages()
		{
			var names = new List<string>();
			for (int i = 0; i < s_languages.GetLength(0); i++)
				names.Add(s_languages[i, 0]);
			return names;
		}

		public static string GetLanguageCode(string language)
		{
			for (int i = 0; i < s_languages.GetLength(0); i++)
			{
				if (s_languages[i, 0] == language)
					return s_languages[i, 1];
			}
			return string.Empty;
		}

		public static string GetLanguageFromCode(string code)
		{
			for (int i = 0; i < s_languages.GetLength(0); i++)
			{
				if (s_languages[i, 1] == code)
					return s_languages[i, 0];
			}
			return code;
		}

		public static string GetTermTranslation(string term)
		{
			return term;
		}

		public static string GetTranslation(string term)
		{
			return term;
		}
	}
}
