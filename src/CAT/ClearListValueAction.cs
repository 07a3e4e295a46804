/*
 * Empties, in place, whatever list a value reference resolves to, whatever its element type, by
 * handling it as a non-generic IList.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{

    [CATDescription("Clears the list pointed to by targetList.",
        "targetList: The list to be cleared (can be any type)")]
    [CATegory("Action/Values")]
    public class ClearListValueAction : CATInstantAction
    {
        [Tooltip("The list to be cleared (can be any type)")]
        public ValueReference targetList;

        protected override void DoAction(CATContext context)
        {
            // The as cast gives null for a value that is not a list, and that case does nothing
            // rather than raising an error.
            IList list = targetList.GetValue(context).GetGenericValue(context) as IList;
            if(list == null)
            {
                return;
            }

            list.Clear();
        }
        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            results.AddRange(ValidateField("targetList"));
            return results;
        }
    }
}
