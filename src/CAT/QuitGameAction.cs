/*
 * Calls Application.Quit as an instant action and has no settings of its own to validate. Unity
 * ignores Application.Quit while running in the editor.
 */
using System.Collections.Generic;
using UnityEngine;

// Makes the game quit instantly when called.

namespace EldeVia.CAT
{
    [CATegory("Action/Utility")]
    [CATDescription("Instantly quits the application.")]
    public class QuitGameAction : CATInstantAction
    {
        protected override void DoAction( CATContext context ) {
            Application.Quit();
        }

        public override List<ValidationResult> Validate() {
            return base.Validate();
        }
    }
}
