/*
 * Gives a camera first-person behaviour. Run caches the camera, context and CATCamera, registers
 * itself as the active camera type, seeds the target list and subscribes Tilt to OnCameraTilt
 * events. Each LateUpdate places the camera at the first target plus a rotated offset and head
 * bob, then rotates it from the accumulated tilt and the target's yaw and roll. Stop unsubscribes
 * and clears the active camera type if it is still this one.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT
{
	[CATegory("Action/Camera")]
	[CATDescription("Adds First Person Camera behaviour.",
		"target: Camera object you want to set the behaviour of.",
		"cameraTarget: The object to follow in First Person view.",
		"panSpeed: How fast the Camera will Pan.",
		"tiltSpeed: How fast the Camera will Tilt.",
		"invertYAxis: Inverts the tilt angle when set to true.",
		"bobAmount: How much Head Bob to apply while moving.",
		"positionOffset: Vector that offsets the local position of the Camera relative to the Camera Target",
		"minPosition: The minimum X, Y, and Z position to allow.",
		"maxPosition: The maximum X, Y, and Z position to allow.",
		"restrictX: Restrict the X position to the minimum and maximum.",
		"restrictY: Restrict the Y position to the minimum and maximum.",
		"restrictZ: Restrict the Z position to the minimum and maximum.")]
	public class FirstPersonCamera : CameraTypeAction
	{
		[Tooltip("The object to follow in First Person view.")]
		public CATarget initialCameraTarget = new CATarget(CATargetType.Player);

		[Tooltip("Inverts the tilt angle when set to true.")]
		public Values.BoolValue invertYAxis;

		[Tooltip("How much Head Bob to apply while moving.")]
		public Values.FloatValue bobAmount;

		public override bool IsContinuous => true;

		/// <summary>
		/// Keeps the tilt between straight down and straight up.
		/// </summary>
		const float minTilt = -90.0f;
		const float maxTilt = 90.0f;

		float tiltAngle = 0.0f;
		float xRot;

		float bobValue = 0;

		Vector3 bobOffset = Vector3.zero;

		/// <summary>
		/// Last seen target position, used to detect horizontal movement of a CharacterController
		/// target.
		/// </summary>
		Vector3 lastPosition;

		/// <summary>
		/// Reads and writes bobAmount directly, so SetCameraBobAction changes the live bob amount
		/// that LateUpdate applies.
		/// </summary>
		public override float CameraBob
		{
			get
			{
				return bobAmount.GetValue(cachedContext);
			}
			set
			{
				bobAmount.SetValue(cachedContext, value);
			}
		}

		public override Deferred Run(CATContext context)
		{
			if (IsRunning)
			{
				return base.Run(context);
			}

			Deferred result = base.Run(context);

			GameObject cameraObject = target.First(context);
			cameraRef = cameraObject.GetComponent<Camera>();
			cachedContext = context;
			catCamera = context.owner.GetComponent<CATCamera>();
			catCamera.SetActiveCameraType(this);
			// A fresh list replaces any earlier one, so targets set before this run are dropped.
			catCamera.CameraTargets = new List<GameObject>();
			catCamera.CameraTargets.AddRange(initialCameraTarget.GetTargets(context));

			// Store initial position.
			lastPosition = catCamera.CameraTargets[0].transform.position;

			subscriptions = new List<EventSubscription>();

			subscriptions.Add(catCamera.Subscribe("OnCameraTilt", Tilt));

			return result;
		}

		public override bool Stop()
		{
			if (!IsRunning)
			{
				return false;
			}

			foreach (EventSubscription subscription in subscriptions)
			{
				subscription.Unsubscribe();
			}

			// Clears the active type only if no other camera type has replaced this one since it
			// ran.
			if (catCamera != null && catCamera.ActiveCameraType == this)
			{
				catCamera.SetActiveCameraType(null);
			}

			subscriptions.Clear();

			return base.Stop();
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> validation = base.Validate();

			validation.AddRange(ValidateField("target"));
			validation.AddRange(ValidateField("initialCameraTarget"));
			validation.AddRange(ValidateField("panSpeed"));
			validation.AddRange(ValidateField("tiltSpeed"));
			validation.AddRange(ValidateField("bobAmount"));
			validation.AddRange(ValidateField("positionOffset"));

			return validation;
		}

		void LateUpdate()
		{
			if (!IsRunning)
			{
				return;
			}

			if (catCamera.CameraTargets == null)
			{
				return;
			}

			// Only the first target drives the view; any further targets in the list are not used
			// here.
			CharacterController controller = catCamera.CameraTargets[0].GetComponent<CharacterController>();
			bool canBob = false;

			if (controller != null)
			{
				// Only X and Z are compared, so vertical movement alone does not start the bob.
				if (controller.transform.position.x != lastPosition.x || controller.transform.position.z != lastPosition.z)
				{
					canBob = true;
				}

				lastPosition = controller.transform.position;
			}
			else
			{
				// Without a CharacterController, the target's Rigidbody speed decides instead,
				// against a threshold of 1 unit per second.
				if (catCamera.CameraTargets[0].GetComponent<Rigidbody>().velocity.magnitude > 1.0f)
				{
					canBob = true;
				}
			}

			if (canBob)
			{
				// The phase advances only while moving, and bobOffset keeps its last value when
				// movement stops. For example, after about 1.57 s of movement the sine is near 1,
				// so the offset is a full bobAmount upward.
				bobValue += Time.deltaTime;
				bobOffset = new Vector3(0, Mathf.Sin(bobValue) * bobAmount.GetValue(cachedContext), 0);
			}

			// Move Camera to show what the Player will see.
			cameraRef.transform.position = catCamera.CameraTargets[0].transform.position + cameraRef.transform.rotation * positionOffset.GetValue(cachedContext) + bobOffset;

			// Set angle for tilt
			xRot = tiltAngle;
			// Unless the axis is inverted, tilt is negated, because a positive X rotation in Unity
			// pitches the view down.
			if (!invertYAxis.GetValue(cachedContext))
			{
				xRot = -tiltAngle;
			}
			// Pitch comes from the tilt, while yaw and roll come from the first target, so turning
			// the target turns the view.
			cameraRef.transform.rotation = Quaternion.Euler(xRot, catCamera.CameraTargets[0].transform.rotation.eulerAngles.y, catCamera.CameraTargets[0].transform.rotation.eulerAngles.z);
		}

		void Tilt(CATEvent evt)
		{
			// The event data must be a boxed float, or the unboxing cast throws.
			float newTilt = (float)evt.data;
			// Each event adds data times tiltSpeed, then clamps. For example, angle 80 with data 5
			// and tiltSpeed 3 gives 95, which is clamped to 90.
			tiltAngle = Mathf.Clamp(tiltAngle + newTilt * tiltSpeed.GetValue(cachedContext), minTilt, maxTilt);
		}
	}
}
