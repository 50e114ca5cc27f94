// Stand-in for the SmartLocalization package (no registry serves it): not its code. The strings come
// from Resources/Localization/en.json, a flat {"key": "text"} object.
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
        /// <summary>The text for the key in the current language, or null when there is none.</summary>
        public string GetTextValue(string key)
        {
            strings ??= Resources.Load<TextAsset>("Localization/en") is TextAsset asset
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(asset.text) : new Dictionary<string, string>();
            return strings.TryGetValue(key, out var text) ? text : null;
        }
    }
}
