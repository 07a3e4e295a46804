/*
 * A condition that passes when the area service reports the same area ID as the configured value.
 * A missing conductor or service gives a successful false result rather than a failure. Validation
 * rejects an empty literal ID.
 */
using UnityEngine;
using System.Collections.Generic;

using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.Areas
{
	[CATegory("Condition/Area")]
	[CATDescription("Check if the player is in a specific area.", "areaID: The ID of the area to check.")]
	public class InAreaCondition : CATCondition
	{
		public StringValue areaID;

		protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
		{
			Conductor conductor = Conductor.GetConductor();
			if (conductor == null) {
				return Deferred.Succeed(false);
			}

			IAreaService asvc = conductor.GetLocalServiceByInterface<IAreaService>();
			if (asvc == null) {
				return Deferred.Succeed(false);
			}

			// The ID is compared as an exact, case-sensitive string.
			return Deferred.Succeed(asvc.GetAreaID() == areaID.GetValue(context));
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> result = base.Validate();

			result.AddRange(ValidateField("areaID"));
			if (areaID.IsReference == false)
			{
				if (string.IsNullOrEmpty(areaID.value))
				{
					result.Add(ValidationResult.Error(this, "areaID", "areaID must not be empty."));
				}
			}

			return result;
		}
	}
}
