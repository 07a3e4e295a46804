/*
 * Writes a value into PlayerPrefs under a given name, calling the float, int or string setter that
 * matches the resolved value's type; other types write nothing. The change stays in memory until
 * PlayerPrefs saves, which the save action can force. Validation requires both a name and a value
 * target.
 */
using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.CAT
{
    [CATegory("Action/Prefs")]
    [CATDescription(
        "Save a specific value to Player Prefs.",
        "prefName: The name of the value to save it under.",
        "value: The value to save."
    )]
    public class SetPrefAction : CATInstantAction
    {
        [Tooltip("The name of the value to save it under.")]
        public StringValue prefName;
        [Tooltip("The value to save.")]
        public ValueReference value;

        protected override void DoAction(CATContext context)
        {
            ICATValue targetValue = value.GetValue(context);

            // The name is resolved inside each branch, so it is read only when a matching type is
            // found. As in the getter action, the branches are independent ifs.
            if (targetValue is ICATValue<float>)
            {
                PlayerPrefs.SetFloat(prefName.GetValue(context), (targetValue as ICATValue<float>).GetValue(context));
            }

            if (targetValue is ICATValue<int>)
            {
                PlayerPrefs.SetInt(prefName.GetValue(context), (targetValue as ICATValue<int>).GetValue(context));
            }

            if (targetValue is ICATValue<string>)
            {
                PlayerPrefs.SetString(prefName.GetValue(context), (targetValue as ICATValue<string>).GetValue(context));
            }
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> errorsFromBase = base.Validate();

            errorsFromBase.AddRange(ValidateField(nameof(prefName)));
            errorsFromBase.AddRange(ValidateField(nameof(value)));

            // As in the other prefs actions, only a literal empty name is flagged; a referenced
            // name is known only when the action runs.
            if (!prefName.IsReference && prefName.value == string.Empty)
            {
                errorsFromBase.Add(ValidationResult.Error(this, nameof(prefName),
                    "No name is set, so this will not work."
                ));
            }

            if (value.target.type == CATargetType.None)
            {
                errorsFromBase.Add(ValidationResult.Error(this, nameof(value),
                    "No value is set, so this will not work."
                ));
            }

            return errorsFromBase;
        }
    }
}
