/*
 * Serializable localization data. LocalePair ties a locale id to a Locale asset, and
 * LocalizationPair ties a localization id to its text. Locale is a ScriptableObject that holds a
 * list of LocalizationPair entries.
 */
using UnityEngine;

namespace EldeVia.Localization
{
    [System.Serializable]
    public struct LocalePair
    {
        [SerializeField]
        public string localeID;
        [SerializeField]
        public Locale locale;
    }

    [System.Serializable]
    public struct LocalizationPair
    {
        [SerializeField]
        public string locID;
        [SerializeField]
        public string locString;
    }
}

namespace EldeVia.Localization
{
    /// <summary>
    /// The strings of one locale, by localization id.
    /// </summary>
    public class Locale : ScriptableObject
    {
        /// <summary>
        /// A plain List keeps its entries in order and does not itself reject two entries with the
        /// same locID.
        /// </summary>
        public System.Collections.Generic.List<LocalizationPair> strings;
    }
}
