/*
 * Camera component that holds the objects the camera follows and the camera-type action currently
 * driving it, which the Set…Camera actions read and change.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT
{
	[CATegory("Cameras")]
	[RequireComponent(typeof(Camera))]
	public class CATCamera : StateMachine
	{
		protected CameraTypeAction activeCameraType;

		public List<GameObject> CameraTargets { get; set; }

		public CameraTypeAction ActiveCameraType => activeCameraType;

		public void SetActiveCameraType(CameraTypeAction action)
		{
			activeCameraType = action;
		}
	}
}
