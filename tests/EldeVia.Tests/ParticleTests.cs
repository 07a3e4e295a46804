/*
 * Checks the particle system actions and conditions by placing actions in the states of a small
 * state machine and pressing states in turn. Each step then asserts on the ParticleSystem itself
 * and on conditions read through a throwaway probe. Actions and conditions reach their systems by
 * object name through the NameService, so "Sparks", "Torch" and "Smoke" must each name one object.
 * The systems are created stopped, so any playing or emitting comes from the actions.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.Name;
using Xunit;

namespace EldeVia.Tests
{
	public class ParticleTests
	{
		/// <summary>A particle system as a designer leaves it: not playing on awake.</summary>
		static ParticleSystem Particles(string name)
		{
			// Adding the system while the object is inactive holds back its Awake until
			// playOnAwake is cleared, so the system never starts on its own.
			GameObject go = new GameObject(name);
			go.SetActive(false);
			ParticleSystem system = go.AddComponent<ParticleSystem>();
			system.playOnAwake = false;
			go.SetActive(true);
			return system;
		}

		/// <summary>
		/// Adds T as a named child of the state and points its public "target" field, found by
		/// reflection, at the object with the given name.
		/// </summary>
		static T On<T>(GameObject state, string name, string targetName) where T : Component
		{
			T component = Scene.Child<T>(state, name);
			typeof(T).GetField("target").SetValue(component, new CATarget(CATargetType.Named, targetName));
			return component;
		}

		/// <summary>
		/// Each call builds a fresh probe object holding condition T with requirement Any, applies
		/// the optional setup, and returns the check's result cast to bool; every call leaves one
		/// more probe in the scene.
		/// </summary>
		static bool Is<T>(string targetName, System.Action<T> setUp = null) where T : CATCondition
		{
			T condition = On<T>(new GameObject("Probe"), "Probe", targetName);
			typeof(T).GetField("evaluationRequirement").SetValue(condition, EvaluationRequirement.Any);
			if (setUp != null)
				setUp(condition);
			return (bool)condition.Check(new CATContext(condition.gameObject), new List<GameObject>()).result;
		}

		[Fact]
		public void PlayPauseStopTimeAndCollidersDriveTheSystemAndTheConditionsAnswer()
		{
			Scene.Start(typeof(NameService));
			ParticleSystem sparks = Particles("Sparks"), torch = Particles("Torch");
			StateMachine fire = ConditionTriggerTests.Machine("Fire", "Idle", "Burn", "Hold", "Out");
			GameObject burn = fire.transform.Find("Burn").gameObject;
			On<PlayParticleSystemAction>(burn, "Play", "Sparks");
			// Entering Burn jumps Sparks to time 2, so after the one second run below its time
			// should read near 3.
			On<SetParticleSystemTimeAction>(burn, "Skip", "Sparks").time.value = 2f;
			EnableParticleCollidersAction colliders = On<EnableParticleCollidersAction>(burn, "Collide", "Sparks");
			colliders.enable.value = true;
			// With revertOnStop, leaving Burn for Hold turns collisions back off, as asserted
			// after the Hold press.
			colliders.revertOnStop = true;
			PauseParticleSystemAction pause = On<PauseParticleSystemAction>(fire.transform.Find("Hold").gameObject, "Pause", "Sparks");
			pause.pause.value = true;
			pause.revertOnStop = true;
			// The Torch, never lit, is paused and restored with the Sparks.
			PauseParticleSystemAction pauseTorch = On<PauseParticleSystemAction>(pause.transform.parent.gameObject, "Pause torch", "Torch");
			pauseTorch.pause.value = true;
			pauseTorch.revertOnStop = true;
			On<StopParticleSystemAction>(fire.transform.Find("Out").gameObject, "Douse", "Sparks");
			StandIn.RunFrames(3);
			// Before any state runs, the stopped system has nothing alive.
			Assert.False(Is<ParticleSystemAliveCondition>("Sparks"));

			ConditionTriggerTests.Press(fire, "Burn", 1);
			StandIn.RunSeconds(1f);
			Assert.True(sparks.collision.enabled);
			Assert.InRange(sparks.time, 2.9f, 3.1f);
			Assert.True(Is<ParticleSystemPlayingCondition>("Sparks") && Is<ParticleSystemEmittingCondition>("Sparks"));
			Assert.True(Is<ParticleCountCondition>("Sparks", c => { c.comparisonType = ComparisonType.InRange; c.count.value = 10; c.range.value = 2; }));
			Assert.False(Is<ParticleSystemPausedCondition>("Sparks"));

			ConditionTriggerTests.Press(fire, "Hold", 1);
			// The count is taken right after pausing; a second later it must be unchanged, since a
			// paused system neither emits nor ages.
			int held = sparks.particleCount;
			StandIn.RunSeconds(1f);
			Assert.False(sparks.collision.enabled);
			Assert.True(Is<ParticleSystemPausedCondition>("Sparks"));
			Assert.False(Is<ParticleSystemPlayingCondition>("Sparks"));
			Assert.Equal(held, sparks.particleCount);

			ConditionTriggerTests.Press(fire, "Out", 1);
			// Stopping ends emission without unpausing into play, yet the particles already out
			// stay alive until their lifetime runs out, which the 6 seconds below outlast.
			Assert.False(Is<ParticleSystemPausedCondition>("Sparks") || Is<ParticleSystemEmittingCondition>("Sparks"));
			Assert.True(Is<ParticleSystemAliveCondition>("Sparks"));
			// The torch was paused and restored but never played, so it never had particles.
			Assert.False(torch.IsAlive());
			StandIn.RunSeconds(6f);
			Assert.False(Is<ParticleSystemAliveCondition>("Sparks"));
		}

		[Fact]
		public void EmitSimulateClearAndCopiedParticlesChangeTheCounts()
		{
			Scene.Start(typeof(NameService));
			ParticleSystem sparks = Particles("Sparks"), smoke = Particles("Smoke");
			// A one-second lifetime means a longer simulation keeps only the particles born in its
			// last second.
			smoke.startLifetime = 1f;
			StateMachine fx = ConditionTriggerTests.Machine("Fx", "Idle", "Burst", "Copy", "Wipe", "Skip");
			// Holds the "kept" value that Get writes and Set reads.
			fx.gameObject.AddComponent<ValueHolder>();
			GameObject burst = fx.transform.Find("Burst").gameObject;
			On<EmitParticlesAction>(burst, "Emit", "Sparks").count.value = 7;
			On<SimulateParticleSystemAction>(burst, "Simulate", "Smoke").time.value = 1.5f;
			GameObject copy = fx.transform.Find("Copy").gameObject;
			On<GetParticlesAction>(copy, "Get", "Sparks").storeIn = ValueActionTests.OwnerReference("kept");
			On<SetParticlesAction>(copy, "Set", "Smoke").particles = ValueTests.Named<ParticleListValue>(CATargetType.Owner, "kept");
			On<ClearParticleSystemAction>(fx.transform.Find("Wipe").gameObject, "Clear", "Sparks");
			On<SimulateParticleSystemAction>(fx.transform.Find("Skip").gameObject, "Simulate", "Sparks").time.value = 1f;
			StandIn.RunFrames(3);

			ConditionTriggerTests.Press(fx, "Burst", 1);
			// Emit adds exactly 7 without the system playing.
			Assert.Equal(7, sparks.particleCount);
			// Those born in the first half second have died.
			Assert.InRange(smoke.particleCount, 9, 11);
			// A simulated system is left paused at the simulated time.
			Assert.True(smoke.isPaused);

			ConditionTriggerTests.Press(fx, "Copy", 1);
			// Smoke had about 10 and now has exactly Sparks' 7, so Set replaces the particles
			// rather than adding to them.
			Assert.Equal(7, smoke.particleCount);

			ConditionTriggerTests.Press(fx, "Wipe", 1);
			Assert.Equal(0, sparks.particleCount);

			// A playing system is advanced from where it is and plays on.
			sparks.Play();
			StandIn.RunSeconds(1f);
			ConditionTriggerTests.Press(fx, "Skip", 1);
			// One played second plus one simulated second gives about twice the single second's
			// count, 19 to 21.
			Assert.InRange(sparks.particleCount, 19, 21);
			Assert.True(sparks.isPlaying);
		}
	}
}
