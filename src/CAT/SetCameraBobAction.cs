/*
 * Sets the head-bob amount on whichever camera type is active on a CATCamera, keeping the previous
 * amount. When revertOnStop is off, Run stops the action at once and the new amount stays. When it
 * is on, the action keeps running until Stop puts the old amount back.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT
{
	[CATegory("Action/Camera")]
	[CATDescription("Sets the amount of Bob on a Camera Controller.",
		"target: Camera Controller object you want to set the amount of Bob on.",
		"bobAmount: The new amount of Bob.",
		"revertOnStop: Should the previous Bob amount be reset when the Action stops?")]
	public class SetCameraBobAction : CATAction
	{
		[Tooltip("Camera Controller object you want to set the amount of Bob on.")]
		public CATarget target ;

		[Tooltip("The new amount of Bob.")]
		public Values.FloatValue bobAmount ;

		[Tooltip("Should the previous Bob amount be reset when the Action stops?")]
		public bool revertOnStop ;

		CATCamera catCamera ;
		float originalBob ;

		public override bool IsContinuous => revertOnStop;
		public override bool IsInstant => !revertOnStop;

		public override Deferred Run(CATContext context)
		{
			if (IsRunning)
			{
				return base.Run(context);
			}

			Deferred result = base.Run(context);

			GameObject cameraObject = target.First(context);
			catCamera = cameraObject.GetComponent<CATCamera>();

			if (catCamera != null)
			{
				// Saved before the write so Stop can restore it. For FirstPersonCamera, this reads
				// and writes its bobAmount value directly.
				originalBob = catCamera.ActiveCameraType.CameraBob;
				catCamera.ActiveCameraType.CameraBob = bobAmount.GetValue(context);
			}

			if (!revertOnStop)
			{
				// Ends the run right away; Stop then skips the restore because revertOnStop is
				// false.
				Stop();
			}

			return result;
		}

		public override bool Stop()
		{
			if (!IsRunning)
			{
				return false;
			}

			if (revertOnStop && catCamera != null)
			{
				catCamera.ActiveCameraType.CameraBob = originalBob;
			}

			return base.Stop();
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> validation = base.Validate();

			validation.AddRange(ValidateField("target"));
			validation.AddRange(ValidateField("bobAmount"));

			return validation;
		}
	}
}
