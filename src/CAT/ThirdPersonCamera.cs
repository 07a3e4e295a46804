/*
 * Drives a camera that orbits the CATCamera's targets at a tilt, pan and zoom changed by input
 * events. Run caches the context, makes this the owner CATCamera's active camera type, loads its
 * targets and subscribes Pan, Tilt and Zoom; Stop removes the subscriptions and releases the
 * active type only if it still points here. Each LateUpdate places a helper dolly object at the
 * targets plus offset, turns it, backs it away by the zoom distance, then eases the real camera
 * toward the dolly and copies its rotation. The dolly is created on the first Run and reused
 * afterwards.
 */
using UnityEngine;
using System.Collections.Generic;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    [CATDescription("Adds Third Person Camera behaviour.", "target: Camera object you want to set the behaviour of.", "cameraTargets: The objects that should be in the Camera's view.", "panSpeed: How fast the Camera will Pan.", "tiltSpeed: How fast the Camera will Tilt.", "zoomSpeed: How fast the Camera will Zoom.", "smoothing: How smooth the camera's movement will be (0-1).", "minDistance: The closest distance that the Camera will zoom toward the targets.", "maxDistance: The farthest distance that the Camera will zoom away from the targets.", "zoomlevel: how far between min/max distance the Camera will follow (0-1)", "minTiltAngle: The smallest angle that the Camera will tilt.", "maxTiltAngle: The largest angle that the Camera will tilt.", "tiltAngle: The current tilt angle that the camera will use.", "panWithTargets: Should the pan angle follow the target's direction?", "raycastObjects: Should the camera avoid clipping inside of other objects?", "raycastPadding: The padding to give to the result of the raycast so as not to end up inside objects.", "positionOffset: Vector that offsets the local position of the Camera relative to the Camera Target", "minPosition: The minimum X, Y, and Z position to allow.", "maxPosition: The maximum X, Y, and Z position to allow.", "restrictX: Restrict the X position to the minimum and maximum.", "restrictY: Restrict the Y position to the minimum and maximum.", "restrictZ: Restrict the Z position to the minimum and maximum.")]
	[CATegory("Action/Camera")]
	public class ThirdPersonCamera : CameraTypeAction
	{
		[Tooltip("The objects that should be in the Camera's view.")]
		public CATarget initialCameraTargets;
		[Tooltip("The closest distance that the Camera will zoom toward the targets.")]
		public FloatValue minDistance = new FloatValue(1);
		[Tooltip("The farthest distance that the Camera will zoom away from the targets.")]
		public FloatValue maxDistance = new FloatValue(10);
		[Range(0,1)]
		[Tooltip("how far between min/max distance the Camera will follow (0-1)")]
		public float zoomLevel = 0.5f;
		[Tooltip("The smallest angle that the Camera will tilt.")]
		public FloatValue minTiltAngle = new FloatValue(0f);
		[Tooltip("The largest angle that the Camera will tilt.")]
		public FloatValue maxTiltAngle = new FloatValue(60);
		[Tooltip("The current tilt angle that the camera will use.")]
		public FloatValue tiltAngle = new FloatValue(30);
		[Tooltip("Should the pan angle follow the target's direction?")]
		public BoolValue panWithTargets;
		[Tooltip("The minimum velocity magnitude that the target must be travelling before panning. Ignored if panWithTargets = false.")]
		public FloatValue panWithTargetsThreshold = new FloatValue(0f);
		[Tooltip("The speed at which the camera will pan with targets. Ignored if panWithTargets = false.")]
		public FloatValue panWithTargetsSpeed = new FloatValue(1);
		[Tooltip("Should the camera avoid clipping inside of other objects?")]
		public BoolValue raycastObjects = new BoolValue(true);
		[Tooltip("The padding to give to the result of the raycast so as not to end up inside objects.")]
		public FloatValue raycastPadding = new FloatValue(1);

		// Added to the target position each frame before the dolly backs away along its forward
		// axis.
		public Vector3Value offset;

		GameObject dolly;
		// Yaw in degrees accumulated from pan events; nothing clamps it.
		float panAngle;
		// Last yaw of the targets' average rotation, held while the first target moves slower than
		// the threshold so the camera does not swing when it is idle.
		float previousTargetAngle;

		public override bool IsContinuous
		{
			get { return true;}
		}

		// This exposes zoomLevel rather than a distance; the setter clamps to 0..1, where 1 is
		// closest (minDistance) and 0 is farthest.
		public override float CameraDistance
		{
			get { return zoomLevel; }
			set { zoomLevel = Mathf.Clamp01(value); }
		}

		// The setter clamps to the tilt limits read through cachedContext, so it needs Run to have
		// set that context first.
		public override float CameraAngle
		{
			get { return tiltAngle.GetValue(cachedContext); }
			set { tiltAngle.SetValue(cachedContext, Mathf.Clamp(value, minTiltAngle.GetValue(cachedContext), maxTiltAngle.GetValue(cachedContext))); }
		}

		public override Deferred Run(CATContext context)
		{
			if (IsRunning) {
				return base.Run(context);
			}

			Deferred retVal = base.Run(context);

			// Set first because the property accessors, the event handlers and GetZoomDistance all
			// read it.
			cachedContext = context;
			GameObject cameraObject = target.First(context);
			cameraRef = cameraObject.GetComponent<Camera>();
			catCamera = context.owner.GetComponent<CATCamera>();
			catCamera.SetActiveCameraType(this);

			// These targets replace whatever the CATCamera held before.
			catCamera.CameraTargets = initialCameraTargets.GetTargets(context);
			subscriptions = new List<EventSubscription>();
			subscriptions.Add(catCamera.Subscribe("OnCameraPan", Pan));
			subscriptions.Add(catCamera.Subscribe("OnCameraTilt", Tilt));
			subscriptions.Add(catCamera.Subscribe("OnCameraZoom", Zoom));

			if (dolly == null) {
				dolly = new GameObject("3rd Person Camera Dolly");
			}

			// Initial pose before the first LateUpdate: tilt, then back away from the targets by
			// the zoom distance and clamp; LateUpdate overwrites both every frame.
			dolly.transform.Rotate(dolly.transform.right, tiltAngle.GetValue(context));
			dolly.transform.position = ClampPosition(TargetPosition - dolly.transform.forward * GetZoomDistance());

			return retVal;
		}

		public override bool Stop()
		{
			// Stopping an action that is not running does nothing and returns false.
			if (!IsRunning) {
				return false;
			}

			foreach (EventSubscription sub in subscriptions) {
				sub.Unsubscribe();
			}
			
			// Releasing only when this is still active keeps a camera type that has since taken
			// over from being cleared.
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
			results.AddRange(ValidateField("panSpeed"));
			results.AddRange(ValidateField("tiltSpeed"));
			results.AddRange(ValidateField("zoomSpeed"));
			results.AddRange(ValidateField("minDistance"));
			results.AddRange(ValidateField("maxDistance"));
			// Only literal values can be compared here; referenced values are resolved only at run
			// time.
			if (!minDistance.IsReference && !maxDistance.IsReference && minDistance.value > maxDistance.value) {
				results.Add(ValidationResult.Error(this, "minDistance", "Min Distance should not be greater than Max Distance."));
				results.Add(ValidationResult.Error(this, "maxDistance", "Min Distance should not be greater than Max Distance."));
			}
			results.AddRange(ValidateField("minTiltAngle"));
			results.AddRange(ValidateField("maxTiltAngle"));
			if (!minTiltAngle.IsReference && !maxTiltAngle.IsReference && minTiltAngle.value > maxTiltAngle.value) {
				results.Add(ValidationResult.Error(this, "minTiltAngle", "Min Tilt Angle should not be greater than Max tilt Angle."));
				results.Add(ValidationResult.Error(this, "maxTiltAngle", "Min Tilt Angle should not be greater than Max tilt Angle."));
			}
			results.AddRange(ValidateField("panWithTargets"));

			return results;
		}

		// LateUpdate runs after every Update in the frame, so targets have already moved when the
		// camera follows.
		void LateUpdate()
		{
			if (!IsRunning) {
				return;
			}

			if (catCamera.CameraTargets == null) {
				return;
			}

			if (catCamera.CameraTargets.Count == 0) {
				return;
			}

			// The position is rebuilt from the targets each frame; the subtraction below then
			// backs the dolly away.
			dolly.transform.position = TargetPosition + offset.GetValue(cachedContext);
			if (panWithTargets.GetValue(cachedContext)) {
				bool followMovement = true;
				// Only the first target's velocity decides following, checked as NavMeshAgent,
				// then CharacterController, then Rigidbody. With none of them, followMovement
				// stays true, and with a threshold of 0 any speed passes.
				var agent = catCamera.CameraTargets[0].GetComponent<UnityEngine.AI.NavMeshAgent>();
				var controller = catCamera.CameraTargets[0].GetComponent<CharacterController>();
				var rb = catCamera.CameraTargets[0].GetComponent<Rigidbody>();
				// Check Navmesh movement
				if (agent != null) {
					followMovement = agent.velocity.magnitude >= panWithTargetsThreshold.GetValue(cachedContext);
				}
				// Check CharacterController movement
				else if (controller != null) {
					followMovement = controller.velocity.magnitude >= panWithTargetsThreshold.GetValue(cachedContext);
				}
				// Check rigidbody movement
				else if (rb != null) {
					followMovement = rb.velocity.magnitude >= panWithTargetsThreshold.GetValue(cachedContext);
				}
				if (followMovement) {
					previousTargetAngle = TransformUtil.AverageRotation(catCamera.CameraTargets).eulerAngles.y;
				}
				// The goal yaw is the followed yaw plus the user's pan. panWithTargetsSpeed is the
				// Lerp fraction, clamped to 0..1: 1 snaps each frame, 0.1 covers a tenth of the
				// remaining turn per frame.
				dolly.transform.rotation = Quaternion.Lerp(dolly.transform.rotation, Quaternion.Euler(tiltAngle.GetValue(cachedContext), previousTargetAngle + panAngle, 0), panWithTargetsSpeed.GetValue(cachedContext));
			} else {
				// Without following, the pan angle is an absolute yaw.
				dolly.transform.rotation = Quaternion.Euler(tiltAngle.GetValue(cachedContext), panAngle, 0);
			}

			dolly.transform.position -= dolly.transform.forward * GetZoomDistance();

			// Lerp from the dolly toward the old camera position: smoothing 0 snaps to the dolly,
			// 0.8 keeps 80 percent of the old position each frame. Clamping happens after
			// blending.
			cameraRef.transform.position = ClampPosition(Vector3.Lerp(dolly.transform.position, cameraRef.transform.position, smoothing));
			cameraRef.transform.rotation = dolly.transform.rotation;
		}

		float GetZoomDistance()
		{
			float min = minDistance.GetValue(cachedContext);
			// zoomLevel 0 gives maxDistance and 1 gives minDistance; with min 1, max 10 and zoom
			// 0.5 the result is 9 * 0.5 + 1 = 5.5.
			float retVal = (maxDistance.GetValue(cachedContext) - min) * (1 - zoomLevel) + min;

			if (raycastObjects.GetValue(cachedContext)) {
				Vector3 start = TargetPosition;
				RaycastHit hit;
				// The ray runs from the targets back along the camera's view, up to maxDistance;
				// only the nearest hit is examined, and a hit on a camera target keeps the full
				// distance.
				Physics.Raycast(start, -cameraRef.transform.forward, out hit, maxDistance.GetValue(cachedContext));
				if (hit.transform != null && !catCamera.CameraTargets.Contains(hit.transform.gameObject)) {
					// Hit at 4, near clip 0.3, padding 1 gives 2.7, which beats 5.5; a hit nearer
					// than clip plus padding gives a negative distance.
					return Mathf.Min(retVal, hit.distance - cameraRef.nearClipPlane - raycastPadding.GetValue(cachedContext));
				}

			}

			return retVal;
		}

		void Pan(CATEvent evt)
		{
			float input = (float)evt.data;
			// Input times panSpeed is added with no limit.
			panAngle += input * panSpeed.GetValue(cachedContext);
		}

		void Tilt(CATEvent evt)
		{
			float input = (float)evt.data;
			// Going through CameraAngle clamps the result to the tilt limits.
			CameraAngle += input * tiltSpeed.GetValue(cachedContext);
		}

		void Zoom(CATEvent evt)
		{
			float input = (float)evt.data;
			// Going through CameraDistance clamps to 0..1; positive input moves toward
			// minDistance.
			CameraDistance += input * zoomSpeed.GetValue(cachedContext);
		}
	}
}
