/*
 * Sets the angle on whichever camera type is active on a CATCamera, saving the old value first.
 * With revertOnStop off, the action is instant and stops itself inside Run without restoring
 * anything. With revertOnStop on, it stays running and Stop writes the saved angle back.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT
{
	[CATegory("Action/Camera")]
	[CATDescription("Sets the Camera Angle on a Camera Controller.",
		"target: Camera Controller object you want to set the Camera Angle of.",
		"angle: The new Camera Angle.",
		"revertOnStop: Should the previous Angle be reset when the Action stops?")]
	public class SetCameraAngleAction : CATAction
	{
		[Tooltip("Camera Controller object you want to set the Camera Angle of.")]
		public CATarget target ;

		[Tooltip("The new Camera angle.")]
		public Values.FloatValue angle ;

		[Tooltip("Should the previous Angle be reset when the Action stops?")]
		public bool revertOnStop ;

		CATCamera catCamera ;
		float originalAngle ;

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
				// The old angle is read before writing so Stop can restore it. The value goes
				// through ActiveCameraType, so a camera type must already be set on the CATCamera.
				originalAngle = catCamera.ActiveCameraType.CameraAngle;
				catCamera.ActiveCameraType.CameraAngle = angle.GetValue(context);
			}

			if (!revertOnStop)
			{
				// This only ends the run, because the revert check in Stop requires revertOnStop.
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
				// Restores the angle saved at Run, when a camera was found.
				catCamera.ActiveCameraType.CameraAngle = originalAngle;
			}

			return base.Stop();
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> validation = base.Validate();

			validation.AddRange(ValidateField("target"));
			validation.AddRange(ValidateField("angle"));

			return validation;
		}
	}
}
