/*
 * Sets the distance on whichever camera type is active on a CATCamera, remembering the prior
 * distance. With revertOnStop off, Run stops the action itself and leaves the new distance in
 * place. With revertOnStop on, the action stays running and Stop restores the remembered distance.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT
{
	[CATegory("Action/Camera")]
	[CATDescription("Sets the Camera Distance on a Camera Controller.",
		"target: Camera Controller object you want to set the Camera Distance of.",
		"distanceValue: The new distance value (0-1)",
		"revertOnStop: Should the previous distance be reset when the Action stops?")]
	public class SetCameraDistanceAction : CATAction
	{
		[Tooltip("Where the Camera can be found.")]
		public CATarget target ;

		[Tooltip("The new distance value (0-1)")]
		public Values.FloatValue distanceValue ;

		[Tooltip("Should the previous distance be reset when the Action stops?")]
		public bool revertOnStop ;

		CATCamera catCamera ;
		float originalDistance ;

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
				// Taken before the new value is written, so Stop has the prior distance to
				// restore. The value is reached through ActiveCameraType, which must already be
				// set.
				originalDistance = catCamera.ActiveCameraType.CameraDistance;
				catCamera.ActiveCameraType.CameraDistance = distanceValue.GetValue(context);
			}

			if (!revertOnStop)
			{
				// Finishes the instant case inside Run; no restore happens because revertOnStop is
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
				catCamera.ActiveCameraType.CameraDistance = originalDistance;
			}

			return base.Stop();
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> validation = base.Validate();

			validation.AddRange(ValidateField("target"));
			validation.AddRange(ValidateField("distanceValue"));

			return validation;
		}
	}
}
