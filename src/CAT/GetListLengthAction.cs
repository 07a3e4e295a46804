/*
 * Counts the elements of any list a value reference resolves to, through the non-generic IList
 * view, and stores that count in another referenced value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    [CATDescription("Gets the length of the list pointed to by targetList and saves it in storeIn.",
        "targetList: The list to get the length of (can be any list type)",
        "storeIn: The value to save the list length into.")]
    [CATegory("Action/Values/Lists")]
    public class GetListLengthAction : CATInstantAction
    {
        [Tooltip("The list to get the length of (can be any list type)")]
        public ValueReference targetList;

        [Tooltip("The value to save the list length into.")]
        public ValueReference storeIn;

        protected override void DoAction(CATContext context)
        {
            IList list = targetList.GetValue(context).GetGenericValue(context) as IList;

            // The element count is what gets stored; e.g. a list of three items stores 3, and an
            // empty list stores 0.
            storeIn.SetValue(context, list.Count);
        }
        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            results.AddRange(ValidateField("targetList"));
            results.AddRange(ValidateField("storeIn"));
            return results;
        }
    }
}
