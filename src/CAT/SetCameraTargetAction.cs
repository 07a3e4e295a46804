/*
 * Replaces the list of objects a CATCamera follows with a new list from a value. With revertOnStop
 * off, the action ends inside Run and the new list stays. With revertOnStop on, it keeps running
 * and Stop puts back the list that was there before.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT
{
	[CATegory("Action/Camera")]
	[CATDescription("Sets the Targets on a Camera Controller.",
		"target: Camera Controller object you want to set the Targets of.",
		"cameraTargets: The new Camera Targets.",
		"revertOnStop: Should the previous targets be restored when the Action stops?")]
	public class SetCameraTargetAction : CATAction
	{
		[Tooltip("Where the Camera can be found.")]
		public CATarget target ;

		[Tooltip("The new Camera Targets.")]
		public Values.GameObjectListValue cameraTargets ;

		[Tooltip("Should the previous targets be restored when the Action stops?")]
		public bool revertOnStop ;

		CATCamera catCamera ;
		List<GameObject> originalTargets ;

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
				// Keeps a reference to the existing list, not a copy, and Stop reassigns that same
				// list object.
				originalTargets = catCamera.CameraTargets;
				// Swaps in a different list rather than editing the current one, so the list saved
				// above is not changed by this call.
				catCamera.CameraTargets = cameraTargets.GetValue(context);
			}

			if (!revertOnStop)
			{
				// Ends an instant run here; Stop then leaves the new targets in place.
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
				catCamera.CameraTargets = originalTargets;
			}

			return base.Stop();
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> validation = base.Validate();

			validation.AddRange(ValidateField("target"));
			validation.AddRange(ValidateField("cameraTargets"));

			return validation;
		}
	}
}
