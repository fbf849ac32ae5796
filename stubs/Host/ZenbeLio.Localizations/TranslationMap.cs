// Plain stand-in for the host application's TranslationMap: a map from English text to the active language's text.
using System.Collections.Generic;

namespace ZenbeLio.Localizations
{
	public class TranslationMap
	{
		private readonly Dictionary<string, string> translations;

		public TranslationMap(Dictionary<string, string> translations)
		{
			this.translations = translations;
		}

		/// <summary>The language in use; null keeps every string as written.</summary>
		public static TranslationMap ActiveTranslationMap { get; set; }

		public string Translate(string englishString)
		{
			return translations.TryGetValue(englishString, out string translated) ? translated : englishString;
		}
	}
}
