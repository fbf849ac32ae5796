// Plain stand-in for the host application's Localize() string extension.
namespace ZenbeLio.Localizations
{
	public static class LocalizedString
	{
		public static string Localize(this string englishString)
		{
			return TranslationMap.ActiveTranslationMap?.Translate(englishString) ?? englishString;
		}
	}
}
