/*
 * Reads a PlayerPrefs entry by name and writes it into whatever value the store-in reference
 * resolves to, choosing the getter by that value's type. Float, int and string targets are read; a
 * target of any other type is left unchanged. Validation requires a name and a store-in target.
 */
using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.CAT
{
    [CATegory("Action/Prefs")]
    [CATDescription(
        "Retrieve a value from Player Prefs and save it to Store In.",
        "prefName: The value to retrieve.",
        "storeIn: The value to save it in."
    )]
    public class GetPrefAction : CATInstantAction
    {
        [Tooltip("The value to retrieve.")]
        public StringValue prefName;
        [Tooltip("The value to save it in.")]
        public ValueReference storeIn;

        protected override void DoAction(CATContext context)
        {
            // The target is resolved first so that its type decides whether the entry is read as a
            // float, an int or a string.
            ICATValue targetValue = storeIn.GetValue(context);

            // These are separate ifs, not else-ifs, so a value implementing more than one of these
            // interfaces is written once per matching type. A missing key gives the PlayerPrefs
            // default, 0 or an empty string.
            if (targetValue is ICATValue<float>)
            {
                targetValue.SetGenericValue(context, PlayerPrefs.GetFloat(prefName.GetValue(context)));
            }

            if (targetValue is ICATValue<int>)
            {
                targetValue.SetGenericValue(context, PlayerPrefs.GetInt(prefName.GetValue(context)));
            }

            if (targetValue is ICATValue<string>)
            {
                targetValue.SetGenericValue(context, PlayerPrefs.GetString(prefName.GetValue(context)));
            }
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> errorsFromBase = base.Validate();

            errorsFromBase.AddRange(ValidateField(nameof(prefName)));
            errorsFromBase.AddRange(ValidateField(nameof(storeIn)));

            if (!prefName.IsReference && prefName.value == string.Empty)
            {
                errorsFromBase.Add(ValidationResult.Error(this, nameof(prefName),
                    "No name is set, so this will not work."
                ));
            }

            if (storeIn.target.type == CATargetType.None)
            {
                errorsFromBase.Add(ValidationResult.Error(this, nameof(storeIn),
                    "No store in value set, so this will not work."
                ));
            }

            return errorsFromBase;
        }
    }
}
