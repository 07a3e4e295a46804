/*
 * Succeeds when the UI service lists the named screen as open, matching on the window name
 * recorded when it was opened. With no UI service it reports false. Validation flags an empty
 * literal name unless the name comes from a reference target.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EldeVia.CAT;
using Values = EldeVia.CAT.Values;

namespace EldeVia.UI
{
	[CATegory("Condition/UI")]
	public class IsScreenOpenCondition : CATCondition
	{
		[Tooltip("The name of the Screen to check if it's open.")]
		public Values.StringValue screenName;
		protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
		{
			IUIService uiService = Conductor.GetConductor().GetLocalServiceByInterface<IUIService>();
			if (uiService == null)
				return Deferred.Succeed(false);

			return Deferred.Succeed(uiService.IsUIElementOpen(screenName.GetValue(context)));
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
