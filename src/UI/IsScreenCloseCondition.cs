/*
 * Succeeds when the named screen is not among the UI service's open windows, the inverse of the
 * open check. With no UI service it reports true and treats the screen as closed. Validation flags
 * an empty literal screen name unless a reference target supplies it.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using Values = EldeVia.CAT.Values;

namespace EldeVia.UI
{
	[CATegory("Condition/UI")]
	public class IsScreenCloseCondition : CATCondition
	{
		[Tooltip("The name of the Screen to check if it's close.")]
		public Values.StringValue screenName;
		protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
		{
			IUIService uiService = Conductor.GetConductor().GetLocalServiceByInterface<IUIService>();
			if (uiService == null)
				return Deferred.Succeed(true);

			return Deferred.Succeed(!uiService.IsUIElementOpen(screenName.GetValue(context)));
		}

		public override List<ValidationResult> Validate()
		{
			var result = base.Validate();

			result.AddRange(ValidateField("screenName"));
			if (screenName.referenceTarget.type == CATargetType.None && string.IsNullOrEmpty(screenName.value))
				result.Add(ValidationResult.Error(this, "screenName", "Screen Name must not be empty."));

			return result;
		}
	}
}
