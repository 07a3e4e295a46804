/*
 * Keeps a camera either looking straight down on, or facing along +Z toward, the average position
 * of the CATCamera's targets, at a distance set by zoomLevel. Run resolves the camera, takes over
 * as the owner CATCamera's active camera type, loads targets and subscribes to zoom events; Stop
 * unsubscribes and releases the active type only if it still points here. Each Update builds a
 * goal position above or behind the targets, clamps it, and moves the camera part of the way there
 * by smoothing. Unlike ThirdPersonCamera there is no pan, tilt or raycast.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	[CATDescription("Adds 2D Camera behaviour.", "target: Camera object you want to set the behaviour of.", "cameraTargets: The objects that should be in the Camera's view.", "cameraView: Should the Camera be top down or side view?", "zoomSpeed: How fast the Camera will Zoom.", "smoothing: How smooth the camera's movement will be (0-1).", "minDistance: The closest distance that the Camera will zoom toward the targets.", "maxDistance: The farthest distance that the Camera will zoom away from the targets.", "zoomlevel: how far between min/max distance the Camera will follow (0-1)", "panWithTargets: Should the pan angle follow the target's direction?", "positionOffset: Vector that offsets the local position of the Camera relative to the Camera Target", "minPosition: The minimum X, Y, and Z position to allow.", "maxPosition: The maximum X, Y, and Z position to allow.", "restrictX: Restrict the X position to the minimum and maximum.", "restrictY: Restrict the Y position to the minimum and maximum.", "restrictZ: Restrict the Z position to the minimum and maximum.")]
	[CATegory("Action/Camera")]
	public class TwoDimensionCamera : CameraTypeAction
	{
		/// <summary>
		/// TopView offsets the camera on +Y and looks down; SideView offsets it on -Z and faces +Z.
		/// </summary>
		public enum CameraView2D {TopView, SideView};

		[Tooltip("The objects that should be in the Camera's view.")]
		public CATarget initialCameraTargets;
		[Tooltip("The closest distance that the Camera will zoom toward the targets.")]
		public FloatValue minDistance = new FloatValue(1);
		[Tooltip("The farthest distance that the Camera will zoom away from the targets.")]
		public FloatValue maxDistance = new FloatValue(10);
		[Range(0,1)]
		[Tooltip("how far between min/max distance the Camera will follow (0-1)")]
		public float zoomLevel = 0.5f;
		[Tooltip("Should the Camera be top down or side view?")]
		public CameraView2D cameraView;
		[Tooltip("Should the pan angle follow the target's direction?")]
		public BoolValue panWithTargets;

		/// <summary>
		/// Scratch values recomputed every Update; nothing else reads them.
		/// </summary>
		Vector3 averageTargetPosition;
		Vector3 targetCameraPosition;

		/// <summary>
		/// zoomLevel is clamped to 0..1, where 1 is closest (minDistance).
		/// </summary>
		public override float CameraDistance
		{
			get { return zoomLevel; }
			set { zoomLevel = Mathf.Clamp01(value); }
		}

		public override bool IsContinuous
		{
			get { return true; }
		}

		public override Deferred Run(CATContext context)
		{
			if (IsRunning) {
				return base.Run(context);
			}

			Deferred retVal = base.Run(context);

			GameObject cameraObject = target.First(context);
			cameraRef = cameraObject.GetComponent<Camera>();

			// Zoom and GetZoomDistance read this context, so it must be cached before any event
			// arrives.
			cachedContext = context;
			catCamera = context.owner.GetComponent<CATCamera>();
			catCamera.SetActiveCameraType(this);
			catCamera.CameraTargets = initialCameraTargets.GetTargets(context);

			subscriptions = new List<EventSubscription>();
			// Only zoom is subscribed; this camera has no pan or tilt input.
			subscriptions.Add(catCamera.Subscribe("OnCameraZoom", Zoom));

			return retVal;
		}

		public override bool Stop()
		{
			if (!IsRunning) {
				return false;
			}

			foreach (EventSubscription sub in subscriptions) {
				sub.Unsubscribe();
			}
			
			if (catCamera != null && catCamera.ActiveCameraType == this) {
				catCamera.SetActiveCameraType(null);
			}

			subscriptions.Clear();

			return base.Stop();
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> results = base.Validate();

			results.AddRange(ValidateField("target"));
			results.AddRange(ValidateField("initialCameraTargets"));
			results.AddRange(ValidateField("zoomSpeed"));
			results.AddRange(ValidateField("minDistance"));
			results.AddRange(ValidateField("maxDistance"));
			// Only literal values can be compared here; referenced values are resolved only at run
			// time.
			if (!minDistance.IsReference && !maxDistance.IsReference && minDistance.value > maxDistance.value) {
				results.Add(ValidationResult.Error(this, "minDistance", "Min Distance should not be greater than Max Distance."));
				results.Add(ValidationResult.Error(this, "maxDistance", "Min Distance should not be greater than Max Distance."));
			}

			return results;
		}

		void Update()
		{
			if (!IsRunning) {
				return;
			}

			// With no targets there is no position to follow, so the camera is left where it is.
			if (catCamera.CameraTargets == null) {
				return;
			}

			if (catCamera.CameraTargets.Count == 0) {
				return;
			}

			averageTargetPosition = TargetPosition;

			if (cameraView == CameraView2D.TopView) {
				targetCameraPosition = new Vector3(averageTargetPosition.x, averageTargetPosition.y + GetZoomDistance(), averageTargetPosition.z);
				if (panWithTargets.GetValue(cachedContext)) {
					// Pitch 90 looks straight down; following targets takes the yaw of their
					// average rotation.
					cameraRef.transform.rotation = Quaternion.Euler(90, TransformUtil.AverageRotation(catCamera.CameraTargets).eulerAngles.y, 0);
				} else {
					cameraRef.transform.rotation = Quaternion.Euler(90, 0, 0);
				}

			} else {
				// Identity rotation faces +Z, so stepping back along -Z keeps the targets in view.
				targetCameraPosition = new Vector3(averageTargetPosition.x, averageTargetPosition.y, averageTargetPosition.z - GetZoomDistance());
				cameraRef.transform.rotation = Quaternion.Euler(0, 0, 0);
			}

			targetCameraPosition = ClampPosition(targetCameraPosition);
			// The argument order is the reverse of ThirdPersonCamera: here smoothing 1 snaps and 0
			// never moves, and 0.2 covers a fifth of the remaining gap per frame.
			cameraRef.transform.position = Vector3.Lerp(cameraRef.transform.position, targetCameraPosition, smoothing);
		}

		void Zoom(CATEvent evt)
		{
			float input = (float)evt.data;
			CameraDistance += input * zoomSpeed.GetValue(cachedContext);
		}

		/// <summary>
		/// Same formula as ThirdPersonCamera without the raycast: min 2, max 12, zoom 0.25 gives 10
		/// * 0.75 + 2 = 9.5.
		/// </summary>
		float GetZoomDistance()
		{
			float min = minDistance.GetValue(cachedContext);
			return (maxDistance.GetValue(cachedContext) - min) * (1 - zoomLevel) + min;
		}
	}
}
