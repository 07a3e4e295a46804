using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.Name;
using Xunit;

namespace EldeVia.Tests
{
	public class JumpTests
	{
		/// <summary>A player with a Rigidbody standing on the ground, and a StateMachine whose JumpController
		/// takes the "Jump" axis through an AxisInputAction; what it fires goes into heard.</summary>
		static Rigidbody Player(int jumps, float holdTime, List<string> heard)
		{
			Scene.Start(typeof(NameService));
			GameObject ground = new GameObject("Ground");
			ground.tag = "Ground";
			ground.transform.position = new Vector3(0f, -0.5f, 0f);
			ground.AddComponent<BoxCollider>().size = new Vector3(20f, 1f, 20f);
			GameObject player = new GameObject("Player");
			player.tag = "Player";
			player.transform.position = new Vector3(0f, 0.5f, 0f);
			player.AddComponent<BoxCollider>();
			Rigidbody body = player.AddComponent<Rigidbody>();

			StateMachine controls = ConditionTriggerTests.Machine("Controls", "Play");
			JumpController jump = Rig.Add<JumpController>(controls, "Play", "Jump");
			jump.groundTag.value = "Ground";
			jump.numberOfJumpsAllowed.value = jumps;
			jump.maxJumpTime.value = holdTime;
			jump.extraJumpForce.value = 40f;
			AxisInputAction input = Rig.Add<AxisInputAction>(controls, "Play", "Jump input");
			input.target = new CATarget(CATargetType.Owner);
			input.inputAxisName.value = "Jump";
			input.inputType = InputEventType.OnJump;
			foreach (string name in new[] { "JumpStarted", "Landed", "Grounded", "Jumping" })
			{
				string heardName = name;
				controls.Subscribe(name, e =>
				{
					if (heardName != "Jumping" || (float)e.data != 0f)
						heard.Add(e.data == null ? heardName : heardName + " " + e.data);
				});
			}
			StandIn.RunFrames(5);
			heard.Clear();
			return body;
		}

		static void Press(bool down, int frames)
		{
			StandIn.SetAxis("Jump", down ? 1f : 0f);
			StandIn.RunFrames(frames);
		}

		/// <summary>Presses the jump for some frames, lets go, and gives the highest point reached.</summary>
		static float Peak(Rigidbody body, int heldFrames)
		{
			float peak = 0f;
			Press(true, 1);
			for (int i = 0; i < 120; i++)
			{
				if (i == heldFrames) StandIn.SetAxis("Jump", 0f);
				StandIn.Step();
				peak = System.Math.Max(peak, body.transform.position.y);
			}
			return peak;
		}

		[Fact]
		public void APlayerJumpsOnTheJumpInputLandsAndJumpsAgainOnlyAsItsModeAllows()
		{
			List<string> heard = new List<string>();
			Rigidbody body = Player(1, 0f, heard);
			Press(true, 2);
			// Leaving the ground is told by the jump and by the contact that ends.
			Assert.Equal(new[] { "Jumping 1", "JumpStarted", "Grounded 0" }, heard.Distinct());
			Assert.True(body.velocity.y > 5f);
			// Single: pressing again in the air does nothing.
			Press(false, 10);
			float rising = body.velocity.y;
			Press(true, 2);
			Assert.True(body.velocity.y < rising);
			Assert.Single(heard.FindAll(h => h == "JumpStarted"));
			Press(false, 100);
			Assert.Equal(0.5f, body.transform.position.y, 2);
			Assert.Equal(new[] { "Jumping 1", "JumpStarted", "Grounded 0", "Grounded 1", "Landed" }, heard.Distinct());
			// Landed, it may jump again.
			Press(true, 2);
			Assert.True(body.velocity.y > 5f);

			// Multi: a second jump in the air starts again from the full jump speed.
			body = Player(2, 0f, heard);
			Press(true, 2);
			Press(false, 20);
			Assert.True(body.velocity.y < 5f);
			Press(true, 2);
			Assert.True(body.velocity.y > 5.5f);
			Press(false, 20);
			Press(true, 2);
			Assert.True(body.velocity.y < 5f);
			Assert.Single(heard.FindAll(h => h == "JumpStarted"));

			// Held: holding the jump longer climbs higher, up to its time.
			body = Player(1, 0.35f, heard);
			float tap = Peak(body, 1);
			float held = Peak(body, 60);
			Assert.True(held > tap + 0.5f, tap + " " + held);
		}

		[Fact]
		public void AJumpControllerInAStateNotYetEnteredWaitsQuietly()
		{
			Scene.Start(typeof(NameService));
			StateMachine controls = ConditionTriggerTests.Machine("Controls", "Menu", "Play");
			Rig.Add<JumpController>(controls, "Play", "Jump");
			using (Recorder log = new Recorder())
			{
				StandIn.RunFrames(3);
				Assert.Empty(log.Lines);
			}
		}
	}
}
