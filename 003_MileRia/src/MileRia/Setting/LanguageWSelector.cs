namespace MileRia.Setting
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Newtonsoft.Json;
    using ZenbeLio.Agg.Platform;
    using ZenbeLio.Localizations;

    /// <summary>
    /// The UI language: SetLanguage loads the language's translations for Localize() and raises
    /// LanguageChanged, on which every view re-labels itself.
    /// </summary>
    public class LanguageWSelector
    {
        public static LanguageWSelector Instance { get; } = new LanguageWSelector();

        public event Action LanguageChanged;

        /// <summary>
        /// Translations ship as StaticData/Translations/LANGUAGE.json (English text to the
        /// language's text); a language without a file shows the English text.
        /// </summary>
        public void SetLanguage(string language)
        {
            var path = Path.Combine(StaticData.RootPath, "Translations", language + ".json");
            TranslationMap.ActiveTranslationMap = File.Exists(path)
                ? new TranslationMap(JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)))
                : null;
            LanguageChanged?.Invoke();
        }
    }
}
