/*
 * Translates an id by scanning the locale entries whose ID equals the current locale and returning
 * the first string stored for that id; with no match the id itself comes back.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;

namespace EldeVia.Localization
{
    /// <summary>
    /// Looks strings up by id in the current locale. An id that the locale lacks reads as itself.
    /// </summary>
    [CATegory("Services")]
    public class LocalizationService : ServiceBehaviour, ILocalizationService
    {
        public string defaultLocale;
        public List<LocalePair> locales;
        public bool showDebugLogs;

        private string currentLocale;

        public void Initialize(Conductor conductor)
        {
            // Only fills an empty locale, so a locale set through SetLocale before Initialize is
            // kept rather than reset to defaultLocale.
            if (string.IsNullOrEmpty(currentLocale))
                currentLocale = defaultLocale;
        }

        public Deferred Stop()
        {
            return Deferred.Succeed(true);
        }

        public void SetLocale(string loc)
        {
            currentLocale = loc;
        }

        public string GetLocale()
        {
            return currentLocale;
        }

        public string GetLocalizedString(string id)
        {
            for (int i = 0; i < locales.Count; i++)
            {
                // Entries for other locales or without locale data are skipped; several entries
                // with the same ID are searched in list order, so the earliest match wins.
                if (locales[i].localeID != currentLocale || locales[i].locale == null)
                    continue;
                List<LocalizationPair> strings = locales[i].locale.strings;
                for (int j = 0; j < strings.Count; j++)
                {
                    if (strings[j].locID == id)
                        return strings[j].locString;
                }
            }
            if (showDebugLogs)
                Debug.LogWarning("No string for id " + id + " in locale " + currentLocale, this);
            return id;
        }

        public bool GetShowDebugLogs()
        {
            return showDebugLogs;
        }
    }
}
