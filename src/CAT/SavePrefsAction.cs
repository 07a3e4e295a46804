/*
 * Writes all pending PlayerPrefs changes to disk at once, as an instant action with no settings.
 */
using UnityEngine;

namespace EldeVia.CAT
{
    [CATegory("Action/Prefs")]
    [CATDescription(
        "Save all Player Prefs to disk immediately.",
        new string[] { }
    )]
    public class SavePrefsAction : CATInstantAction
    {
        protected override void DoAction(CATContext context)
        {
            PlayerPrefs.Save();
        }
    }
}
