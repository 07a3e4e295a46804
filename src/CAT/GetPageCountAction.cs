/*
 * Reads the page count from the UI Layout Group Data Bind on the first target and writes it into
 * storeIn. If there is no target, or the object lacks that component, nothing is stored and
 * storeIn keeps its earlier value.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT
{
    [CATegory("Action/UI")]
    [CATDescription(
        "Gets the page count of a UI Layout Group Data Bind that is set to Paged mode.",

        "target: The UI Layout Group Data Bind to change the page of.",
        "storeIn: The value to store the answer in.")]
    public class GetPageCountAction : CATInstantAction
    {
        [Tooltip("The UI Layout Group Data Bind to change the page of.")]
        public CATarget target;

        [Tooltip("The value to store the answer in.")]
        public Values.ValueReference storeIn;

        protected override void DoAction(CATContext context)
        {
            // Only the first target is read, even when the target resolves to several objects.
            GameObject obj = target.First(context);
            if (obj == null)
            {
                return;
            }

            UILayoutGroupDataBind dataBind = obj.GetComponent<UILayoutGroupDataBind>();
            if (dataBind == null)
            {
                return;
            }

            storeIn.SetValue(context, dataBind.PageCount);
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            results.AddRange(ValidateField("target"));
            results.AddRange(ValidateField("storeIn"));
            return results;
        }
    }
}
