/*
 * Succeeds when PlayerPrefs holds a key whose name is the resolved prefName; Validate reports an
 * error when a literal name is empty.
 */
using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.CAT
{
	[CATegory("Condition/Prefs"),
	CATDescription(
		"Check if a specific value from Player Prefs exists.",
		"prefName: The value to check.")]
	public class HasPrefCondition : CATCondition
	{
		[Tooltip("The value to check.")]
		public StringValue prefName;

		protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
		{
			return Deferred.Succeed(PlayerPrefs.HasKey(prefName.GetValue(context)));
		}

		public override List<ValidationResult> Validate()
		{
			var results = base.Validate();
			results.AddRange(ValidateField("prefName"));
			// A referenced name can only be known when DoCheck resolves it, so only a literal name
			// is tested here.
			if (!prefName.IsReference && prefName.value == string.Empty)
			{
				results.Add(ValidationResult.Error(this, "prefName",
					"No name is set, so this will not work."));
			}
			return results;
		}
	}
}
