/*
 * Gives GameObjects an Animator built from a RuntimeAnimatorController with chosen parameters and
 * states, then checks the CAT pieces that work with it: actions that set parameters and revert
 * them, conditions and triggers that read them, ControllerAnimationAction writing input event
 * values, TimedAnimations replaying a state with a state machine bridge firing events, and
 * animation events reaching triggers. NameService is started so Named targets such as Hero can be
 * found. A Recorder collects log lines where a test must show that nothing was logged, or that
 * triggers fired exactly once.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.Name;
using Xunit;

namespace EldeVia.Tests
{
	public class AnimationTests
	{
		/// <summary>An Animator on go, its controller holding these parameters and states (each state playing a 1 s clip of its name).</summary>
		internal static Animator Animated(GameObject go, string[] states, params (string name, AnimatorControllerParameterType type)[] parameters)
		{
			RuntimeAnimatorController controller = new RuntimeAnimatorController();
			foreach (var p in parameters)
				controller.AddParameter(p.name, p.type);
			foreach (string state in states)
				controller.AddState(state, new AnimationClip { name = state });
			Animator animator = go.AddComponent<Animator>();
			animator.runtimeAnimatorController = controller;
			return animator;
		}

		/// <summary>
		/// Fills in the component by reflection, so T needs a public field target and, when
		/// parameter is not null, a public parameterName holding a StringValue; callers pass null
		/// for components without that field or set later.
		/// </summary>
		static T Add<T>(GameObject parent, string name, string targetName, string parameter) where T : Component
		{
			T component = Scene.Child<T>(parent, name);
			typeof(T).GetField("target").SetValue(component, new CATarget(CATargetType.Named, targetName));
			if (parameter != null)
				((CAT.Values.StringValue)typeof(T).GetField("parameterName").GetValue(component)).value = parameter;
			return component;
		}

		[Fact]
		public void ParameterActionsSetOnlyWhatTheAnimatorHasAndRevertWhileTriggersSeeTheChange()
		{
			Scene.Start(typeof(NameService));
			StateMachine hero = ConditionTriggerTests.Machine("Hero", "Idle", "Run", "Rest");
			Animator animator = Animated(hero.gameObject, new[] { "Stand" }, ("Speed", AnimatorControllerParameterType.Float),
				("Grounded", AnimatorControllerParameterType.Bool), ("Level", AnimatorControllerParameterType.Int),
				("Jump", AnimatorControllerParameterType.Trigger));
			GameObject run = hero.transform.Find("Run").gameObject;
			// Speed is the only action here that reverts, so on leaving Run it goes back to 0
			// while Grounded stays true.
			SetFloatAnimationParamAction speed = Add<SetFloatAnimationParamAction>(run, "Speed up", "Hero", "Speed");
			speed.value.value = 5f;
			speed.revertOnStop = true;
			Add<SetBoolAnimationParamAction>(run, "Land", "Hero", "Grounded").value.value = true;
			Add<SetIntegerAnimationParamAction>(run, "Level up", "Hero", "Level").value.value = 2;
			// Missing is not a parameter of this controller, so the action must skip it without
			// logging.
			Add<SetIntegerAnimationParamAction>(run, "No such", "Hero", "Missing").value.value = 3;
			Add<SetTriggerAnimationParamAction>(run, "Leap", "Hero", "Jump");

			StateMachine watcher = ConditionTriggerTests.Machine("Watcher", "Wait", "Moving");
			TriggeredAction watch = Scene.Child<TriggeredAction>(watcher.transform.Find("Wait").gameObject, "Watch");
			// The watcher leaves Wait once Grounded on Hero equals true; the radar below leaves
			// once Speed is greater than 4.
			BoolAnimationParamTrigger landed = Add<BoolAnimationParamTrigger>(watch.gameObject, "Landed", "Hero", "Grounded");
			landed.comparison.value = true;
			ConditionTriggerTests.Send(watch.gameObject, "See", CATargetType.Owner, "Moving");
			StateMachine radar = ConditionTriggerTests.Machine("Radar", "Wait", "Fast");
			TriggeredAction clock = Scene.Child<TriggeredAction>(radar.transform.Find("Wait").gameObject, "Clock");
			FloatAnimationParamTrigger speeding = Add<FloatAnimationParamTrigger>(clock.gameObject, "Speeding", "Hero", "Speed");
			speeding.comparison.value = 4f;
			speeding.comparisonType = ComparisonType.GreaterThan;
			ConditionTriggerTests.Send(clock.gameObject, "See", CATargetType.Owner, "Fast");
			StandIn.RunFrames(3);
			Assert.Equal("Wait", watcher.CurrentStateName);
			Assert.Equal("Wait", radar.CurrentStateName);

			using (Recorder log = new Recorder())
			{
				hero.ChangeState("Run", new CATContext(hero.gameObject));
				StandIn.RunFrames(3);
				// The parameter the Animator lacks is skipped, not set (the Animator would warn).
				Assert.Empty(log.Lines);
			}
			Assert.Equal(5f, animator.GetFloat("Speed"));
			Assert.True(animator.GetBool("Grounded"));
			Assert.Equal(2, animator.GetInteger("Level"));
			// The trigger parameter reads as true once set.
			Assert.True(animator.GetBool("Jump"));
			Assert.Equal("Moving", watcher.CurrentStateName);
			Assert.Equal("Fast", radar.CurrentStateName);

			hero.ChangeState("Rest", new CATContext(hero.gameObject));
			// Checked without stepping, so the revert has happened inside ChangeState itself.
			Assert.Equal(0f, animator.GetFloat("Speed"));
			Assert.True(animator.GetBool("Grounded"));
		}

		/// <summary>
		/// Builds a throwaway condition on its own Probe object, lets setUp fill it in, and checks
		/// it once with an empty target list.
		/// </summary>
		static bool Is<T>(string targetName, System.Action<T> setUp) where T : CATCondition
		{
			T condition = Add<T>(new GameObject("Probe"), "Probe", targetName, null);
			setUp(condition);
			return (bool)condition.Check(new CATContext(condition.gameObject), new List<GameObject>()).result;
		}

		[Fact]
		public void ParameterConditionsAnswerAndTheIntegerTriggerFiresWhenTheValuePassesItsComparison()
		{
			Scene.Start(typeof(NameService));
			GameObject hero = new GameObject("Hero");
			Animator animator = Animated(hero, new[] { "Stand" }, ("Speed", AnimatorControllerParameterType.Float),
				("Grounded", AnimatorControllerParameterType.Bool), ("Level", AnimatorControllerParameterType.Int));
			StateMachine watcher = ConditionTriggerTests.Machine("Watcher", "Wait", "Promoted");
			TriggeredAction watch = Scene.Child<TriggeredAction>(watcher.transform.Find("Wait").gameObject, "Watch");
			IntegerAnimationParamTrigger level = Add<IntegerAnimationParamTrigger>(watch.gameObject, "Level up", "Hero", "Level");
			level.comparison.value = 3;
			level.comparisonType = ComparisonType.GreaterThan;
			ConditionTriggerTests.Send(watch.gameObject, "Promote", CATargetType.Owner, "Promoted");
			StandIn.RunFrames(3);

			animator.SetFloat("Speed", 2.5f);
			animator.SetBool("Grounded", true);
			animator.SetInteger("Level", 2);
			StandIn.RunFrames(2);
			// InRange accepts 2.5 against 2 with range 0.5, so a difference equal to the range
			// counts; GreaterThan 3 fails because 2.5 is not above 3.
			Assert.True(Is<FloatAnimationParamCondition>("Hero", c => { c.parameterName.value = "Speed"; c.comparison.value = 2f; c.range.value = 0.5f; c.comparisonType = ComparisonType.InRange; }));
			Assert.False(Is<FloatAnimationParamCondition>("Hero", c => { c.parameterName.value = "Speed"; c.comparison.value = 3f; c.comparisonType = ComparisonType.GreaterThan; }));
			Assert.True(Is<BoolAnimationParamCondition>("Hero", c => c.parameterName.value = "Grounded"));
			// A parameter the Animator does not have answers false.
			Assert.False(Is<BoolAnimationParamCondition>("Hero", c => c.parameterName.value = "Missing"));
			Assert.True(Is<IntegerAnimationParamCondition>("Hero", c => { c.parameterName.value = "Level"; c.comparison.value = 2; c.comparisonType = ComparisonType.Equal; }));
			// Level 2 is not greater than 3, so the trigger has not fired; raising it to 4 does
			// fire it.
			Assert.Equal("Wait", watcher.CurrentStateName);

			animator.SetInteger("Level", 4);
			StandIn.RunFrames(2);
			Assert.Equal("Promoted", watcher.CurrentStateName);
		}

		[Fact]
		public void TheParameterTriggersFireOnceWhenTheirComparisonComesTrueNotEveryFrame()
		{
			Scene.Start(typeof(NameService));
			StateMachine fighter = ConditionTriggerTests.Machine("Fighter", "Fight");
			Animator animator = Animated(fighter.gameObject, new[] { "Stand" }, ("Combo", AnimatorControllerParameterType.Int),
				("Power", AnimatorControllerParameterType.Float));
			// Rig.OnTrigger gives each trigger a log line of the given name, which the Recorder
			// collects when it fires.
			IntegerAnimationParamTrigger combo = Rig.OnTrigger<IntegerAnimationParamTrigger>(fighter, "Fight", "combo");
			combo.target = new CATarget(CATargetType.Named, "Fighter");
			combo.parameterName.value = "Combo";
			combo.comparison.value = 3;
			combo.comparisonType = ComparisonType.Equal;
			FloatAnimationParamTrigger power = Rig.OnTrigger<FloatAnimationParamTrigger>(fighter, "Fight", "power");
			power.target = new CATarget(CATargetType.Named, "Fighter");
			power.parameterName.value = "Power";
			power.comparison.value = 1f;
			power.comparisonType = ComparisonType.GreaterThan;
			StandIn.RunFrames(3);

			using (Recorder log = new Recorder())
			{
				animator.SetInteger("Combo", 3);
				animator.SetFloat("Power", 2f);
				// Ten frames with both comparisons still true give one line each: the triggers
				// fire when a comparison becomes true, not on every frame it holds.
				StandIn.RunFrames(10);
				Assert.Equal(new[] { "combo", "power" }, log.Lines);
			}

			// A bool trigger whose fire leaves its state, with a second Animator changed in the same frame.
			StateMachine stable = ConditionTriggerTests.Machine("Stable", "Wait", "Gone");
			TriggeredAction watch = Scene.Child<TriggeredAction>(stable.transform.Find("Wait").gameObject, "Watch");
			BoolAnimationParamTrigger saddled = Add<BoolAnimationParamTrigger>(watch.gameObject, "Saddled", null, "Saddled");
			// The path * aims the trigger at every child of Herd, so both horses are watched.
			saddled.target = new CATarget(CATargetType.Named, "Herd") { path = "*" };
			saddled.comparison.value = true;
			ConditionTriggerTests.Send(watch.gameObject, "Leave", CATargetType.Owner, "Gone");
			GameObject herd = new GameObject("Herd");
			List<Animator> horses = new List<Animator>();
			for (int i = 0; i < 2; i++)
				horses.Add(Animated(Scene.Child<Transform>(herd, "Horse").gameObject, new[] { "Stand" }, ("Saddled", AnimatorControllerParameterType.Bool)));
			StandIn.RunFrames(3);
			using (Recorder log = new Recorder())
			{
				// Both horses change in the same frame; the first fire leaves Wait, and the log
				// must stay empty with nothing reported for the second.
				horses.ForEach(horse => horse.SetBool("Saddled", true));
				StandIn.RunFrames(2);
				Assert.Empty(log.Lines);
			}
			Assert.Equal("Gone", stable.CurrentStateName);
		}

		[Fact]
		public void ControllerAnimationWritesTheInputEventsValueIntoTheParameterAndRevertsIt()
		{
			Scene.Start(typeof(NameService));
			StateMachine hero = ConditionTriggerTests.Machine("Hero", "Idle", "Walk", "Rest");
			Animator animator = Animated(hero.gameObject, new[] { "Stand" }, ("Steps", AnimatorControllerParameterType.Int),
				("Moving", AnimatorControllerParameterType.Bool));
			GameObject walk = hero.transform.Find("Walk").gameObject;
			foreach (string parameter in new[] { "Steps", "Moving" })
			{
				ControllerAnimationAction map = Scene.Child<ControllerAnimationAction>(walk, parameter);
				// Each map writes the OnWalk value into its parameter on the owner's Animator and
				// reverts on stop.
				map.controllerEventType = InputEventType.OnWalk;
				map.animationTarget = new CATarget(CATargetType.Owner);
				map.parameterName.value = parameter;
				map.revertOnStop = true;
			}
			StandIn.RunFrames(3);

			hero.ChangeState("Walk", new CATContext(hero.gameObject));
			StandIn.Step();
			// 2.9 is stored as 2 in the Int parameter, truncated rather than rounded, and as true
			// in the Bool.
			hero.FireEvent("OnWalk", 2.9f);
			Assert.Equal(2, animator.GetInteger("Steps"));
			Assert.True(animator.GetBool("Moving"));

			hero.ChangeState("Rest", new CATContext(hero.gameObject));
			// Leaving Walk stopped the maps: both parameters are back to 0 and false, and this
			// later OnWalk value is ignored.
			hero.FireEvent("OnWalk", 5f);
			Assert.Equal(0, animator.GetInteger("Steps"));
			Assert.False(animator.GetBool("Moving"));
		}

		/// <summary>A state bridge that fires global events when its Animator state is entered and left.</summary>
		static CATActionStateMachineBehavior Bridge(string enterEvent, string exitEvent)
		{
			// Each list is a prefab holding an ActionList with one FireEventAction whose None
			// target fires the named event; the enter list goes into enterActions and the exit
			// list into exitActions.
			CATActionStateMachineBehavior bridge = ScriptableObject.CreateInstance<CATActionStateMachineBehavior>();
			foreach (string name in new[] { enterEvent, exitEvent })
			{
				GameObject list = StandIn.NewPrefab(name);
				ActionList actions = list.AddComponent<ActionList>();
				FireEventAction fire = Scene.Child<FireEventAction>(list, "Fire");
				fire.target.type = CATargetType.None;
				fire.eventName.value = name;
				if (name == enterEvent) bridge.enterActions = actions; else bridge.exitActions = actions;
			}
			return bridge;
		}

		[Fact]
		public void TimedAnimationsReplaysItsStateAfterThePauseAndTheStateConditionTriggerAndBridgeFollow()
		{
			Scene.Start(typeof(NameService));
			GameObject dancer = new GameObject("Dancer");
			RuntimeAnimatorController controller = new RuntimeAnimatorController();
			controller.AddState("Idle", new AnimationClip { name = "Idle" });
			// Only PlayOnce carries the bridge, so bow marks entering that state and rise marks
			// leaving it.
			controller.AddState("PlayOnce", new AnimationClip { name = "PlayOnce" }, Bridge("AnimationTests.Bow", "AnimationTests.Rise"));
			dancer.AddComponent<Animator>().runtimeAnimatorController = controller;
			// PauseTime 1 is the wait before TimedAnimations replays its state.
			dancer.AddComponent<TimedAnimations>().PauseTime = 1f;
			List<string> seen = new List<string>();
			CATEventManager.SubscribeGlobal("AnimationTests.Bow", e => seen.Add("bow " + e.source.name), false);
			CATEventManager.SubscribeGlobal("AnimationTests.Rise", e => seen.Add("rise"), false);
			StateMachine watcher = ConditionTriggerTests.Machine("Watcher", "Wait", "Clap");
			TriggeredAction watch = Scene.Child<TriggeredAction>(watcher.transform.Find("Wait").gameObject, "Watch");
			Add<AnimationStateTrigger>(watch.gameObject, "Dancing", "Dancer", null).stateName.value = "PlayOnce";
			ConditionTriggerTests.Send(watch.gameObject, "Clap", CATargetType.Owner, "Clap");

			// At 1.9 s the dancer is still in Idle, no event has fired and the watcher waits.
			StandIn.RunSeconds(1.9f);
			Assert.True(Is<AnimationStateCondition>("Dancer", c => c.stateName.value = "Idle"));
			Assert.Equal("Wait", watcher.CurrentStateName);
			Assert.Empty(seen);

			// By 2.1 s PlayOnce has been entered: the bridge fired bow with the dancer as source,
			// and the AnimationStateTrigger moved the watcher to Clap.
			StandIn.RunSeconds(0.2f);
			Assert.True(Is<AnimationStateCondition>("Dancer", c => c.stateName.value = "PlayOnce"));
			Assert.False(Is<AnimationStateCondition>("Dancer", c => c.stateName.value = "Idle"));
			Assert.Equal("Clap", watcher.CurrentStateName);
			Assert.Equal(new[] { "bow Dancer" }, seen);

			StandIn.RunSeconds(2f);
			// Two seconds later PlayOnce has been left once and entered again, adding rise and a
			// second bow.
			Assert.Equal(new[] { "bow Dancer", "rise", "bow Dancer" }, seen);
		}

		[Fact]
		public void AnAnimationEventReachesTheEventManagerAndFiresTheTriggerWithItsPayload()
		{
			Scene.Start(typeof(NameService));
			GameObject hero = new GameObject("Hero");
			AnimationClip swing = new AnimationClip { name = "Swing", isLooping = true };
			// Half a second into the looping Swing clip, the event calls OnAnimationEventString
			// with Hit.
			swing.AddEvent(new AnimationEvent { time = 0.5f, functionName = "OnAnimationEventString", stringParameter = "Hit" });
			RuntimeAnimatorController controller = new RuntimeAnimatorController();
			controller.AddState("Swing", swing);
			hero.AddComponent<Animator>().runtimeAnimatorController = controller;
			StateMachine[] watchers = new StateMachine[3];
			// Watcher 0 listens for Hit from Hero, watcher 1 for Miss from Hero, watcher 2 for Hit
			// from any source.
			string[] payloads = { "Hit", "Miss", "Hit" };
			for (int i = 0; i < 3; i++)
			{
				watchers[i] = ConditionTriggerTests.Machine("Watcher" + i, "Wait", "Seen");
				TriggeredAction watch = Scene.Child<TriggeredAction>(watchers[i].transform.Find("Wait").gameObject, "Watch");
				AnimationEventTrigger heard = Scene.Child<AnimationEventTrigger>(watch.gameObject, "Heard");
				// The third listens to every animation event (a Targeted target).
				heard.target = i < 2 ? new CATarget(CATargetType.Named, "Hero") : new CATarget(CATargetType.Targeted);
				heard.eventName.value = payloads[i];
				ConditionTriggerTests.Send(watch.gameObject, "See", CATargetType.Owner, "Seen");
			}

			// Nothing before 0.5 s; by 0.6 s the event has fired once.
			StandIn.RunSeconds(0.4f);
			Assert.All(watchers, w => Assert.Equal("Wait", w.CurrentStateName));
			StandIn.RunSeconds(0.2f);
			// No AnimationEventManager was added by the test, yet one is on the hero once the
			// event has been heard.
			Assert.NotNull(hero.GetComponent<AnimationEventManager>());
			// Only the two Hit listeners move to Seen; the Miss listener still waits.
			Assert.Equal(new[] { "Seen", "Wait", "Seen" }, System.Array.ConvertAll(watchers, w => w.CurrentStateName));
		}
	}
}
