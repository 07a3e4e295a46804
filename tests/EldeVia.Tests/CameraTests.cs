/*
 * Drives third-person, first-person and 2D cameras through a few frames and checks where each one
 * ends up, against positions worked out by hand from a target, a distance and a tilt. NewCamera
 * builds every camera the same way: a CATCamera whose only state holds the camera type. A director
 * state machine carries set-camera actions whose revertOnStop puts the camera back when the
 * director leaves their state. Near compares vectors with a small tolerance, so both positions and
 * Euler angles can be checked against those hand-worked values.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.Name;
using Xunit;

namespace EldeVia.Tests
{
	public class CameraTests
	{
		/// <summary>A camera object with a CATCamera whose one state, View, holds the camera type.</summary>
		static T NewCamera<T>(string name, out CATCamera catCamera) where T : CameraTypeAction
		{
			GameObject go = new GameObject(name);
			go.AddComponent<Camera>();
			GameObject view = new GameObject("View");
			view.AddComponent<State>();
			view.transform.SetParent(go.transform, false);
			catCamera = go.AddComponent<CATCamera>();
			// InitialState names the child State by its object name, so it must match the "View"
			// object made above.
			catCamera.InitialState.value = "View";
			// The camera type is placed under the View state and named after its own type, with
			// the CATCamera's object as its Owner target.
			T type = Scene.Child<T>(view, typeof(T).Name);
			type.target = new CATarget(CATargetType.Owner);
			return type;
		}

		/// <summary>
		/// Passes when the vectors are within 0.001 units of each other. Euler angles are checked
		/// through it too, so expected angles must be written in Unity's 0 to 360 form, as 350
		/// rather than -10.
		/// </summary>
		static void Near(Vector3 expected, Vector3 actual)
		{
			Assert.True((expected - actual).magnitude < 1e-3f, "expected " + expected + ", was " + actual);
		}

		[Fact]
		public void AThirdPersonCameraStaysBehindItsTargetAndTheSetActionsChangeItAndRevert()
		{
			Scene.Start(typeof(NameService));
			new GameObject("Hero").transform.position = new Vector3(10f, 0f, 0f);
			GameObject villain = new GameObject("Villain");
			villain.transform.position = new Vector3(-5f, 0f, 5f);
			CATCamera catCamera;
			ThirdPersonCamera third = NewCamera<ThirdPersonCamera>("Main Camera", out catCamera);
			third.initialCameraTargets = new CATarget(CATargetType.Named, "Hero");
			third.smoothing = 0f;
			// All three set actions sit in Close, so entering Close applies them and going back to
			// Wide stops them.
			StateMachine director = ConditionTriggerTests.Machine("Director", "Wide", "Close");
			// Matches the name passed to NewCamera, so the actions reach the camera built above.
			CATarget theCamera = new CATarget(CATargetType.Named, "Main Camera");
			SetCameraDistanceAction distance = Rig.Add<SetCameraDistanceAction>(director, "Close", "Closest");
			distance.target = theCamera;
			distance.distanceValue.value = 1f;
			distance.revertOnStop = true;
			SetCameraAngleAction angle = Rig.Add<SetCameraAngleAction>(director, "Close", "Steep");
			angle.target = theCamera;
			angle.angle.value = 90f;
			angle.revertOnStop = true;
			SetCameraTargetAction follow = Rig.Add<SetCameraTargetAction>(director, "Close", "On the villain");
			follow.target = theCamera;
			follow.cameraTargets.value = new List<GameObject> { villain };
			follow.revertOnStop = true;
			Transform cam = catCamera.transform;

			// Two frames give the camera its first placement before it is read.
			StandIn.RunFrames(2);
			// Tilted 30 degrees, half way between 1 and 10 units away: 5.5 back along its view.
			Near(new Vector3(10f, 2.75f, -4.7631f), cam.position);
			// A pure 30° pitch about X with no yaw, so the camera faces +Z toward the hero.
			Near(new Vector3(30f, 0f, 0f), cam.rotation.eulerAngles);

			director.ChangeState("Close", new CATContext(director.gameObject));
			StandIn.RunFrames(2);
			// The angle is held to the camera's 60 degrees at most; 1 unit from the villain.
			Near(new Vector3(-5f, 0.866f, 4.5f), cam.position);

			director.ChangeState("Wide", new CATContext(director.gameObject));
			StandIn.RunFrames(2);
			// With revertOnStop on all three actions, leaving Close restores the hero as target,
			// the 5.5 distance and the 30° tilt, so the first position returns exactly.
			Near(new Vector3(10f, 2.75f, -4.7631f), cam.position);
		}

		[Fact]
		public void AWallFartherBehindThanItsZoomLeavesAThirdPersonCameraAtItsZoom()
		{
			Scene.Start(typeof(NameService));
			new GameObject("Hero").transform.position = new Vector3(10f, 0f, 0f);
			CATCamera catCamera;
			ThirdPersonCamera third = NewCamera<ThirdPersonCamera>("Main Camera", out catCamera);
			third.initialCameraTargets = new CATarget(CATargetType.Named, "Hero");
			third.smoothing = 0f;
			// 8 units back along the view: within the 10 the ray reaches, beyond the 5.5 of the zoom.
			new GameObject("Wall", typeof(BoxCollider)).transform.position = new Vector3(10f, 4f, -6.9282f);

			StandIn.RunFrames(2);
			// Same position as with no wall, because the wall lies farther back than the zoom.
			Near(new Vector3(10f, 2.75f, -4.7631f), catCamera.transform.position);
		}

		[Fact]
		public void CameraActionsAimedAtAnObjectWithoutACameraLetTheirStateBeLeft()
		{
			Scene.Start(typeof(NameService));
			new GameObject("Prop");
			StateMachine director = ConditionTriggerTests.Machine("Director", "Wide", "Close");
			CATarget prop = new CATarget(CATargetType.Named, "Prop");
			SetCameraDistanceAction distance = Rig.Add<SetCameraDistanceAction>(director, "Close", "Distance");
			distance.target = prop;
			distance.revertOnStop = true;
			SetCameraAngleAction angle = Rig.Add<SetCameraAngleAction>(director, "Close", "Angle");
			angle.target = prop;
			angle.revertOnStop = true;
			SetCameraBobAction bob = Rig.Add<SetCameraBobAction>(director, "Close", "Bob");
			bob.target = prop;
			bob.revertOnStop = true;
			SetCameraTargetAction follow = Rig.Add<SetCameraTargetAction>(director, "Close", "Follow");
			follow.target = prop;
			follow.revertOnStop = true;

			// One step lets the machines start before the first state change.
			StandIn.Step();
			// Every action targets Prop, which has no camera. The test passes only if entering and
			// leaving Close goes through without throwing and the director really ends in Wide.
			director.ChangeState("Close", new CATContext(director.gameObject));
			StandIn.Step();
			director.ChangeState("Wide", new CATContext(director.gameObject));
			StandIn.Step();
			Assert.Equal("Wide", director.CurrentStateName);
		}

		[Fact]
		public void AFirstPersonCameraSitsAtItsTargetsEyesAndA2DCameraAtItsOffsetWithinItsLimits()
		{
			Scene.Start(typeof(NameService));
			GameObject hero = new GameObject("Hero");
			// The CharacterController is needed for the Move call further down that makes the hero
			// walk.
			hero.AddComponent<CharacterController>();
			hero.transform.position = new Vector3(3f, 2f, 0f);
			hero.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
			CATCamera eyes;
			FirstPersonCamera first = NewCamera<FirstPersonCamera>("Eyes", out eyes);
			first.initialCameraTarget = new CATarget(CATargetType.Named, "Hero");
			first.positionOffset.value = new Vector3(0f, 1.6f, 0f);
			CATCamera side;
			TwoDimensionCamera flat = NewCamera<TwoDimensionCamera>("Side", out side);
			flat.initialCameraTargets = new CATarget(CATargetType.Named, "Hero");
			flat.cameraView = TwoDimensionCamera.CameraView2D.SideView;
			flat.smoothing = 1f;
			flat.positionOffset.value = new Vector3(0f, 1f, 0f);
			flat.restrictX.value = true;
			// restrictX with a maximum x of 2 clamps the hero's x of 3 down to 2; y is the hero's
			// 2 plus the offset's 1.
			flat.maxPosition.value = new Vector3(2f, 0f, 0f);
			StateMachine director = ConditionTriggerTests.Machine("Director", "Calm", "Shaky");
			SetCameraBobAction bob = Rig.Add<SetCameraBobAction>(director, "Shaky", "Bob");
			bob.target = new CATarget(CATargetType.Named, "Eyes");
			bob.bobAmount.value = 0.5f;
			bob.revertOnStop = true;

			StandIn.RunFrames(2);
			// The hero's (3, 2, 0) plus the 1.6 eye offset gives y 3.6, and the view takes the
			// hero's 90° yaw.
			Near(new Vector3(3f, 3.6f, 0f), eyes.transform.position);
			Near(new Vector3(0f, 90f, 0f), eyes.transform.rotation.eulerAngles);
			// Side view: 5.5 units back along -Z, raised by the offset, x held at its maximum of 2.
			Near(new Vector3(2f, 3f, -5.5f), side.transform.position);

			// A tilt of 10 reads back as 350 about X, which is -10 written in the 0 to 360 form
			// Near needs.
			eyes.FireEvent("OnCameraTilt", 10f);
			StandIn.Step();
			Near(new Vector3(350f, 90f, 0f), eyes.transform.rotation.eulerAngles);

			director.ChangeState("Shaky", new CATContext(director.gameObject));
			StandIn.Step();
			Assert.Equal(0.5f, eyes.ActiveCameraType.CameraBob);
			// The eye height before the hero moves, so any rise afterwards comes from the bob
			// while walking.
			float still = eyes.transform.position.y;
			// Walking makes the view bob.
			hero.GetComponent<CharacterController>().Move(new Vector3(0f, 0f, 1f));
			StandIn.Step();
			Assert.True(eyes.transform.position.y > still);
			director.ChangeState("Calm", new CATContext(director.gameObject));
			StandIn.Step();
			// Leaving Shaky stops the bob action, and revertOnStop puts the bob back to 0.
			Assert.Equal(0f, eyes.ActiveCameraType.CameraBob);
		}
	}
}
