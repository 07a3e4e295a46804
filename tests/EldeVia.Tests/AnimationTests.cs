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

		static T Add<T>(GameObject parent, string name, string targetName, string parameter) where T : Component
		{
			T component = Scene.Child<T>(parent, name);
			typeof(T).GetField("target").SetValue(component, new CATarget(CATargetType.Named, targetName));
			((CAT.Values.StringValue)typeof(T).GetField("parameterName").GetValue(component)).value = parameter;
			return component;
		}

		[Fact]
		public void ParameterActionsSetOnlyWhatTheAnimatorHasAndRevertWhileTriggersSeeTheChange()
		{
			Scene.Start(typeof(NameService));
			StateMachine hero = ConditionTriggerTests.Machine("Hero", "Idle", "Run", "Rest");
			Animator animator = Animated(hero.gameObject, new[] { "Stand" }, ("Speed", AnimatorControllerParameterType.Float),
				("Grounded", AnimatorControllerParameterType.Bool), ("Level", AnimatorControllerParameterType.Int));
			GameObject run = hero.transform.Find("Run").gameObject;
			SetFloatAnimationParamAction speed = Add<SetFloatAnimationParamAction>(run, "Speed up", "Hero", "Speed");
			speed.value.value = 5f;
			speed.revertOnStop = true;
			Add<SetBoolAnimationParamAction>(run, "Land", "Hero", "Grounded").value.value = true;
			Add<SetIntegerAnimationParamAction>(run, "No such", "Hero", "Missing").value.value = 3;

			StateMachine watcher = ConditionTriggerTests.Machine("Watcher", "Wait", "Moving");
			TriggeredAction watch = Scene.Child<TriggeredAction>(watcher.transform.Find("Wait").gameObject, "Watch");
			BoolAnimationParamTrigger landed = Add<BoolAnimationParamTrigger>(watch.gameObject, "Landed", "Hero", "Grounded");
			landed.comparison.value = true;
			ConditionTriggerTests.Send(watch.gameObject, "See", CATargetType.Owner, "Moving");
			StandIn.RunFrames(3);
			Assert.Equal("Wait", watcher.CurrentStateName);

			hero.ChangeState("Run", new CATContext(hero.gameObject));
			StandIn.RunFrames(3);
			Assert.Equal(5f, animator.GetFloat("Speed"));
			Assert.True(animator.GetBool("Grounded"));
			Assert.Equal("Moving", watcher.CurrentStateName);

			hero.ChangeState("Rest", new CATContext(hero.gameObject));
			Assert.Equal(0f, animator.GetFloat("Speed"));
			Assert.True(animator.GetBool("Grounded"));
		}
	}
}
