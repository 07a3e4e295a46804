/*
 * Polls a named input axis each frame while the action runs and forwards the reading to a
 * CATEventManager on the target object, as an event named after the chosen input type. Run
 * resolves the manager and the axis name once, when the action starts. Update then reads the axis
 * and decides whether to fire.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT
{
	[CATegory("Action/Input")]
	[CATDescription("Forwards input axis events to a camera or player controller.",
		"target: The object where the CATEventManager to be used for events can be found.",
		"inputAxisName: The name of the Input Axis to use.",
		"inputType: The type of Event to fire on Input.")]
	public class AxisInputAction : CATAction
	{
		[Tooltip("The object where the CATEventManager to be used for events can be found.")]
		public CATarget target ;

		[Tooltip("The name of the Input Axis to use.")]
		public Values.StringValue inputAxisName ;

		[Tooltip("The type of Event to fire on Input.")]
		public InputEventType inputType ;

		CATEventManager eventManager ;
		float input ;
		float lastInputValue ;
		string axis ;

		public override bool IsContinuous => true;

		/// <summary>
		/// A repeat call while already running just defers to the base and does not re-resolve the
		/// manager or the axis name.
		/// </summary>
		public override Deferred Run(CATContext context)
		{
			if (IsRunning)
			{
				return base.Run(context);
			}

			Deferred result = base.Run(context);

			GameObject eventPerformer = target.First(context);
			eventManager = eventPerformer.GetComponent<CATEventManager>();
			axis = inputAxisName.GetValue(context);

			return result;
		}

		void Update()
		{
			if (!IsRunning)
				return;

			input = InputWrapper.GetAxis(axis);

			// OnRun and OnJump fire only when the reading changes, so holding a steady value sends
			// nothing after the first change.
			if (inputType == InputEventType.OnRun || inputType == InputEventType.OnJump)
			{
				if (input != lastInputValue)
					eventManager.FireEvent(inputType.ToString(), input);
			}
			else
			{
				// Every other type fires on each frame the axis is off zero, and once more on the
				// frame it drops back. For example, readings of 0.5 and then 0 fire on both
				// frames, and a second 0 fires nothing.
				if (input != 0 || input != lastInputValue )
					eventManager.FireEvent(inputType.ToString(), input);
			}

			// Stored after firing so the next frame compares against this reading.
			lastInputValue = input;
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> validation = base.Validate();

			validation.AddRange(ValidateField("target"));
			validation.AddRange(ValidateField("inputAxisName"));

			if (inputAxisName != null && !inputAxisName.IsReference && string.IsNullOrEmpty(inputAxisName.value))
				validation.Add(ValidationResult.Warning(this, "inputAxisName", "Axis Name is not set, this script will do nothing."));

			return validation;
		}
	}
}
