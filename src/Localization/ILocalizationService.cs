/*
 * Localization service contract: getting and setting the current locale string, looking up strings
 * by id, and a debug-log flag.
 */
using EldeVia.CAT;

namespace EldeVia.Localization
{
    public interface ILocalizationService : IService, ICATEventManager
    {
        void SetLocale(string loc);
        string GetLocale();
        string GetLocalizedString(string id);
        bool GetShowDebugLogs();
    }
}
