/*
 * Fires the chosen input event, carrying a float value, on the CATEventManager of each object
 * resolved from target, skipping objects that lack one. The event name is the InputEventType
 * member's name string, which is what ControllerAnimationAction subscribes to.
 */
using UnityEngine;
using System.Collections.Generic;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	[CATDescription("Sends an event to a camera or player controller.", "target: The object where the CATEventManager to be used for events can be found.", "inputValue: The input value to send.", "inputType: The type of Event to fire.")]
	[CATegory("Action/Utility")]
	public class ControllerEventAction : CATInstantAction
	{
		[Tooltip("The controller to use.")]
		public CATarget target;
		[Tooltip("The input value to send.")]
		public FloatValue inputValue;
		[Tooltip("The type of Event to fire.")]
		public InputEventType inputType;

		protected override void DoAction(CATContext context)
		{
			target.WithTargets(context, delegate(GameObject obj) {
				CATEventManager controller = obj.GetComponent<CATEventManager>();
				if (controller == null) {
					return;
				}
				// The value is read from the context again for each target.
				controller.FireEvent(inputType.ToString(), inputValue.GetValue(context));
			});
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> results = base.Validate();

			results.AddRange(ValidateField("target"));
			results.AddRange(ValidateField("inputValue"));

			return results;
		}
	}
}
