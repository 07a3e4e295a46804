/*
 * Tests physics actions that run when a state machine enters "On" and revert when it returns to
 * "Off", on 3D bodies, 2D bodies and world gravity. It also tests that a state machine turns
 * collisions, trigger contacts and mouse input into named events. Body builds a positioned object
 * with one component, and Act adds an action to "On" aimed at a named object. HeardTrigger fires
 * on its machine's event of the set name. Listener gives a machine one such trigger per event,
 * named "<machine> <event>", and those names are the lines the log is expected to show.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.Name;
using Xunit;

namespace EldeVia.Tests
{
	public class PhysicsTests
	{
		/// <summary>
		/// Creates a new GameObject at the given position and returns the component added to it.
		/// </summary>
		static T Body<T>(string name, Vector3 position) where T : Component
		{
			GameObject go = new GameObject(name);
			go.transform.position = position;
			return go.AddComponent<T>();
		}

		static T Act<T>(StateMachine lab, string name, string target) where T : CATAction
		{
			T action = Rig.Add<T>(lab, "On", name);
			// A Named target is found by object name, which is why the NameService is started.
			typeof(T).GetField("target").SetValue(action, new CATarget(CATargetType.Named, target));
			return action;
		}

		[Fact]
		public void PhysicsActionsChangeTheBodiesAndRevertWhenStopped()
		{
			Scene.Start(typeof(NameService));
			Rigidbody crate = Body<Rigidbody>("Crate", Vector3.zero);
			Rigidbody rock = Body<Rigidbody>("Rock", new Vector3(0f, 0f, 10f));
			rock.useGravity = false;
			Rigidbody box = Body<Rigidbody>("Box", new Vector3(0f, 0f, -10f));
			Rigidbody2D ball = Body<Rigidbody2D>("Ball", new Vector3(10f, 0f, 0f));
			BoxCollider wall = Body<BoxCollider>("Wall", new Vector3(0f, 0f, 20f));
			StateMachine lab = ConditionTriggerTests.Machine("Lab", "Off", "On");
			SetVelocityAction push = Act<SetVelocityAction>(lab, "Push", "Crate");
			push.newVelocity.value = new Vector3(1f, 0f, 0f);
			push.revertOnStop = true;
			SetAngularVelocityAction spin = Act<SetAngularVelocityAction>(lab, "Spin", "Crate");
			// An angular velocity of π/2 rad/s about y, held for one second, gives the 90 degree
			// yaw checked below.
			spin.newVelocity.value = new Vector3(0f, (float)System.Math.PI / 2f, 0f);
			spin.revertOnStop = true;
			EnableGravityAction weightless = Act<EnableGravityAction>(lab, "Weightless", "Crate");
			// With gravity off, the crate's y stays at 0 for the second, and the push of 1 unit/s
			// carries its x to 1.
			weightless.revertOnStop = true;
			ApplyForceAction kick = Act<ApplyForceAction>(lab, "Kick", "Rock");
			// The rock has the default mass of 1 and no gravity, so an impulse of 5 leaves exactly
			// the velocity (0,0,5) checked below.
			kick.forceAmount.value = new Vector3(0f, 0f, 5f);
			kick.forceMode = ForceMode.Impulse;
			ApplyTorqueAction twist = Act<ApplyTorqueAction>(lab, "Twist", "Rock");
			twist.torqueAmount.value = new Vector3(0f, 0f, 3f);
			// VelocityChange ignores mass and inertia, so a torque of 3 sets the angular velocity
			// to exactly (0,0,3).
			twist.forceMode = ForceMode.VelocityChange;
			SetKinematicAction hold = Act<SetKinematicAction>(lab, "Hold", "Box");
			hold.isKinematic.value = true;
			// While kinematic the box stays at y 0. Once reverted it falls freely, about 4.9 units
			// in one second, which passes the below -4 check.
			hold.revertOnStop = true;
			ApplyForceAction blow = Act<ApplyForceAction>(lab, "Blow", "Ball");
			blow.forceAmount.value = new Vector3(1f, 0f, 0f);
			// A continuous force of 1 on the default mass of 1 for one second builds an x velocity
			// of about 1.
			blow.continuous = true;
			SetRigidbody2DGravityScaleAction floaty = Act<SetRigidbody2DGravityScaleAction>(lab, "Floaty", "Ball");
			// While "On", the ball's y velocity is expected to stay above -0.5. After the revert,
			// a second of 2D gravity takes it below -9.
			floaty.revertOnStop = true;
			SetColliderEnabledAction open = Act<SetColliderEnabledAction>(lab, "Open", "Wall");
			open.revertOnStop = true;
			SetGameGravityAction moon = Rig.Add<SetGameGravityAction>(lab, "On", "Moon");
			moon.newGravity.value = new Vector3(0f, -1.6f, 0f);
			// Gravity is -1.6 while "On" and is expected back at -9.81 after "Off".
			moon.revertOnStop = true;

			StandIn.Step();
			lab.ChangeState("On", new CATContext(lab.gameObject));
			StandIn.RunSeconds(1f);
			Assert.Equal(1f, crate.transform.position.x, 1);
			Assert.Equal(0f, crate.transform.position.y, 2);
			Assert.Equal(90f, crate.transform.rotation.eulerAngles.y, 0);
			Assert.Equal(new Vector3(0f, 0f, 5f), rock.velocity);
			Assert.Equal(new Vector3(0f, 0f, 3f), rock.angularVelocity);
			Assert.Equal(0f, box.transform.position.y, 2);
			Assert.Equal(1f, ball.velocity.x, 1);
			Assert.True(ball.velocity.y > -0.5f);
			Assert.False(wall.enabled);
			Assert.Equal(new Vector3(0f, -1.6f, 0f), Physics.gravity);

			lab.ChangeState("Off", new CATContext(lab.gameObject));
			StandIn.RunSeconds(1f);
			Assert.True(crate.useGravity);
			// The revert leaves the crate with no x velocity and no spin, and with gravity back on
			// it falls below -4 within the second.
			Assert.Equal(0f, crate.velocity.x);
			Assert.Equal(Vector3.zero, crate.angularVelocity);
			Assert.True(crate.transform.position.y < -4f);
			Assert.False(box.isKinematic);
			Assert.True(box.transform.position.y < -4f);
			Assert.Equal(1f, ball.velocity.x, 1);
			Assert.True(ball.velocity.y < -9f);
			Assert.True(wall.enabled);
			Assert.Equal(-9.81f, Physics.gravity.y);
		}

		[Fact]
		public void GravityAndSpinOverATagHoldingA3DAndA2DBodyRevertEachBody()
		{
			Scene.Start(typeof(NameService));
			Rigidbody crate = Body<Rigidbody>("Crate", Vector3.zero);
			Rigidbody2D ball = Body<Rigidbody2D>("Ball", new Vector3(10f, 0f, 0f));
			// Both bodies share the "Floating" tag, so one Tagged target reaches a 3D and a 2D
			// body, and each action must change and revert both kinds.
			crate.gameObject.tag = ball.gameObject.tag = "Floating";
			StateMachine lab = ConditionTriggerTests.Machine("Lab", "Off", "On");
			EnableGravityAction weightless = Rig.Add<EnableGravityAction>(lab, "On", "Weightless");
			weightless.target = new CATarget(CATargetType.Tagged, "Floating");
			weightless.revertOnStop = true;
			SetAngularVelocityAction spin = Rig.Add<SetAngularVelocityAction>(lab, "On", "Spin");
			spin.target = weightless.target;
			spin.newVelocity.value = new Vector3(0f, 0f, 2f);
			spin.revertOnStop = true;

			StandIn.Step();
			lab.ChangeState("On", new CATContext(lab.gameObject));
			StandIn.Step();
			// For the 2D body, weightless shows as a gravityScale of 0, and the revert restores 1.
			Assert.Equal(0f, ball.gravityScale);
			lab.ChangeState("Off", new CATContext(lab.gameObject));
			StandIn.Step();
			Assert.Equal("Off", lab.CurrentStateName);
			Assert.True(crate.useGravity);
			Assert.Equal(1f, ball.gravityScale);
			// A Rigidbody2D has a scalar angular velocity, and the revert returns it to 0.
			Assert.Equal(0f, ball.angularVelocity);
		}

		/// <summary>A trigger that fires each time its machine tells of the event named heard.</summary>
		public class HeardTrigger : CATrigger
		{
			public string heard;
			EventSubscription subscription;

			public override Deferred StartListening(CATContext context, TriggerCallback callback)
			{
				Deferred listening = base.StartListening(context, callback);
				// Subscribes on the owner's StateMachine and keeps the subscription so
				// StopListening can remove it before the base stops.
				subscription = context.owner.GetComponent<StateMachine>().Subscribe(heard, evt => Fire());
				return listening;
			}

			public override void StopListening()
			{
				// StartListening must have run first, since subscription is only set there.
				subscription.Unsubscribe();
				base.StopListening();
			}
		}

		static StateMachine Listener(string name, Vector3 position, params string[] events)
		{
			StateMachine machine = ConditionTriggerTests.Machine(name, "Listen");
			machine.transform.position = position;
			foreach (string heard in events)
				Rig.OnTrigger<HeardTrigger>(machine, "Listen", name + " " + heard).heard = heard;
			return machine;
		}

		[Fact]
		public void AStateMachineTurnsContactsAndTheMouseIntoEventsThatTriggersRunOn()
		{
			Scene.Start(typeof(NameService));
			GameObject eye = new GameObject("Main Camera");
			eye.tag = "MainCamera";
			// The camera tagged MainCamera at z -10 looks toward the Door at the origin, which the
			// mouse events depend on.
			eye.transform.position = new Vector3(0f, 0f, -10f);
			eye.AddComponent<Camera>();
			Listener("Door", Vector3.zero, "OnCollisionEnter", "OnCollisionExit", "OnMouseEnter", "MouseDown", "MouseUp", "OnMouseExit")
				.gameObject.AddComponent<BoxCollider>();
			Listener("Gate", new Vector3(5f, 0f, 0f), "OnTriggerEnter", "OnTriggerExit")
				.gameObject.AddComponent<BoxCollider>().isTrigger = true;
			Rigidbody ball = Body<Rigidbody>("Ball", new Vector3(-3f, 0f, 0f));
			ball.gameObject.AddComponent<SphereCollider>();
			ball.useGravity = false;
			// The ball has radius 0.5 and the door's box spans -0.5 to 0.5 on x, so the ball comes
			// to rest against it at x -1.
			ball.velocity = new Vector3(5f, 0f, 0f);
			Rigidbody ghost = Body<Rigidbody>("Ghost", new Vector3(5f, 5f, 0f));
			ghost.gameObject.AddComponent<BoxCollider>();
			// The kinematic ghost is moved onto the Gate's trigger box and back, which gives the
			// Gate its trigger enter and exit.
			ghost.isKinematic = true;

			using (Recorder log = new Recorder())
			{
				StandIn.RunSeconds(1f);
				// The ball stops against the door.
				Assert.Equal(-1f, ball.transform.position.x, 2);
				ghost.transform.position = new Vector3(5f, 0f, 0f);
				StandIn.RunFrames(2);
				ghost.transform.position = new Vector3(5f, 5f, 0f);
				// Moving the ball back away from the door ends the contact, which gives
				// OnCollisionExit.
				ball.transform.position = new Vector3(-3f, 0f, 0f);
				StandIn.RunFrames(2);
				Assert.Equal(new[] { "Door OnCollisionEnter", "Gate OnTriggerEnter", "Door OnCollisionExit", "Gate OnTriggerExit" }, log.Lines);

				log.Lines.Clear();
				// Hovering, pressing, releasing and moving away is expected to give OnMouseEnter,
				// MouseDown, MouseUp and OnMouseExit, in that order.
				StandIn.SetMousePosition(new Vector3(960f, 540f, 0f));
				StandIn.Step();
				StandIn.SetMouseButton(0, true);
				StandIn.Step();
				StandIn.SetMouseButton(0, false);
				StandIn.Step();
				StandIn.SetMousePosition(Vector3.zero);
				StandIn.Step();
				Assert.Equal(new[] { "Door OnMouseEnter", "Door MouseDown", "Door MouseUp", "Door OnMouseExit" }, log.Lines);
			}
		}
	}
}
