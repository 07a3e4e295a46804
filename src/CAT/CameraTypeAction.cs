/*
 * Base for camera behaviour actions, holding the shared speeds, position offset and clamping
 * bounds. It also holds the context, CATCamera and Camera that a subclass caches when it runs.
 * ClampPosition and TargetPosition both read cachedContext and catCamera, so they give results
 * only after a subclass has set those fields.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT
{
	public abstract class CameraTypeAction : CATAction
	{
		[Tooltip("Camera object you want to set the behaviour of.")]
		public CATarget target ;

		[Tooltip("How fast the Camera will Pan.")]
		public Values.FloatValue panSpeed = new Values.FloatValue(1);

		[Tooltip("How fast the Camera will Tilt.")]
		public Values.FloatValue tiltSpeed = new Values.FloatValue(1);

		[Tooltip("How fast the Camera will Zoom.")]
		public Values.FloatValue zoomSpeed = new Values.FloatValue(1);

		[Tooltip("How smooth the camera's movement will be (0-1).")]
		[Range(0, 1)]
		public float smoothing = 0.75f;

		[Tooltip("Vector that offsets the local position of the Camera relative to the Camera Target")]
		public Values.Vector3Value positionOffset;

		[Tooltip("The minimum X, Y, and Z position to allow.")]
		public Values.Vector3Value minPosition;

		[Tooltip("The maximum X, Y, and Z position to allow.")]
		public Values.Vector3Value maxPosition;

		[Tooltip("Restrict the X position to the minimum and maximum.")]
		public Values.BoolValue restrictX;

		[Tooltip("Restrict the Y position to the minimum and maximum.")]
		public Values.BoolValue restrictY;

		[Tooltip("Restrict the Z position to the minimum and maximum.")]
		public Values.BoolValue restrictZ;

		/// <summary>
		/// Holds the event subscriptions a subclass opens, so it can unsubscribe them when it
		/// stops.
		/// </summary>
		protected List<EventSubscription> subscriptions = new List<EventSubscription>();

		protected CATContext cachedContext;
		protected CATCamera catCamera;
		protected Camera cameraRef;

		/// <summary>
		/// These are virtual so a subclass can route them to its own values. The Set…Action classes
		/// read and write them through CATCamera.ActiveCameraType.
		/// </summary>
		public virtual float CameraDistance { get; set; }

		public virtual float CameraAngle { get; set; }

		public virtual float CameraBob { get; set; }

		/// <summary>
		/// Each axis is clamped only when its restrict flag is on. For example, input (5, -2, 0)
		/// with min (0,0,0), max (3,3,3) and only X restricted gives (3, -2, 0).
		/// </summary>
		protected Vector3 ClampPosition(Vector3 input)
		{
			bool restrictBoundsX = restrictX.GetValue(cachedContext);
			bool restrictBoundsY = restrictY.GetValue(cachedContext);
			bool restrictBoundsZ = restrictZ.GetValue(cachedContext);

			Vector3 minBounds = minPosition.GetValue(cachedContext);
			Vector3 maxBounds = maxPosition.GetValue(cachedContext);

			Vector3 result = new Vector3(input.x, input.y, input.z);

			if (restrictBoundsX && result.x < minBounds.x)
			{
				result.x = minBounds.x;
			}
			if (restrictBoundsX && result.x > maxBounds.x)
			{
				result.x = maxBounds.x;
			}

			if (restrictBoundsY && result.y < minBounds.y)
			{
				result.y = minBounds.y;
			}
			if (restrictBoundsY && result.y > maxBounds.y)
			{
				result.y = maxBounds.y;
			}

			if (restrictBoundsZ && result.z < minBounds.z)
			{
				result.z = minBounds.z;
			}
			if (restrictBoundsZ && result.z > maxBounds.z)
			{
				result.z = maxBounds.z;
			}

			return result;
		}

		protected Vector3 TargetPosition
		{
			get
			{
				// This is the average of all current camera targets plus the offset. It is worked
				// out again on every access, so a change of targets takes effect at once.
				return TransformUtil.AveragePosition(catCamera.CameraTargets) + positionOffset.GetValue(cachedContext);
			}
		}
	}
}
