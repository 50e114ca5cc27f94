// Stand-in for the SmartLocalization package (no registry serves it): not its code. The strings of
// a language come from Resources/Localization/<language>.json (en, de), a flat {"key": "text"} object.
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace SmartLocalization
{
    public class LanguageManager
    {
        static LanguageManager instance;
        Dictionary<string, string> strings;

        public static LanguageManager Instance => instance ??= new LanguageManager();
        public string CurrentlyLoadedCulture { get; private set; } = "en";

        /// <summary>Loads the strings of another language (e.g. "de"); what a settings menu outside this part calls.</summary>
        public void ChangeLanguage(string languageCode)
        {
            CurrentlyLoadedCulture = languageCode;
            strings = null;
        }
        /// <summary>The text for the key in the current language, or null when there is none.</summary>
        public string GetTextValue(string key)
        {
            strings ??= Resources.Load<TextAsset>("Localization/" + CurrentlyLoadedCulture) is TextAsset asset
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(asset.text) : new Dictionary<string, string>();
            return strings.TryGetValue(key, out var text) ? text : null;
        }
    }
}
