/*
 * Clears every key stored in PlayerPrefs in one instant step, with no fields to configure.
 */
using UnityEngine;

namespace EldeVia.CAT
{
    [CATegory("Action/Prefs")]
    [CATDescription(
        "Delete all values from Player Prefs.",
        new string[] { }
    )]
    public class DeletePrefsAction : CATInstantAction
    {
        protected override void DoAction(CATContext context)
        {
            PlayerPrefs.DeleteAll();
        }
    }
}
