/*
 * Removes one PlayerPrefs key, whose name is read from a string value at run time. Validation
 * flags an empty literal name before the action is used.
 */
using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.CAT
{
    [CATegory("Action/Prefs")]
    [CATDescription(
        "Delete a specific value from Player Prefs.",
        "prefName: The value to delete."
    )]
    public class DeletePrefAction : CATInstantAction
    {
        [Tooltip("The value to delete.")]
        public StringValue prefName;

        protected override void DoAction(CATContext context)
        {
            PlayerPrefs.DeleteKey(prefName.GetValue(context));
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> errorsFromBase = base.Validate();

            errorsFromBase.AddRange(ValidateField(nameof(prefName)));

            // Only a literal name is checked for being empty; a referenced name is resolved from
            // the context when the action runs.
            if (!prefName.IsReference && prefName.value == string.Empty)
            {
                errorsFromBase.Add(ValidationResult.Error(this, nameof(prefName),
                    "No name is set, so this will not work."
                ));
            }

            return errorsFromBase;
        }
    }
}
