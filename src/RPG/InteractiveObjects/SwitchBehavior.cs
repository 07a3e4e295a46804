/*
 * Makes each target object act as a switch while this action runs. Run subscribes to "SwitchOn",
 * "SwitchOff" and "Toggle" on every CATEventManager found on the targets, and Stop removes those
 * subscriptions through the shared subs list. Each change of state writes state, stops the
 * opposite group of child actions and fires OnSwitchOn or OnSwitchOff to target and
 * notificationTarget. It then plays a sound, sets an animator trigger and runs the matching child
 * actions. Stop-typed children form the off group and all other actions form the on group.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Extensions;
using EldeVia.CAT.Values;

using EldeVia.Audio;
using EldeVia.RPG.Stats;

namespace EldeVia.RPG.InteractiveObjects
{
	[CATegory("Action/RPG/Interactive Objects")]
	[CATAllowChildActionTypes(CATActionType.Stop)]
	[CATAllowSubObjects(typeof(CATAction), typeof(CATCondition))]
	[CATDescription("Turns the target into a switch that can be turned on or off.",
		new string[] { "target: The target to make into a switch.",
						"state: Whether the switch is on or off.",
						"isMomentary: Whether the switch is a toggle or momentary.",
						"evaluationRequirement: Number of conditions that must pass for the switch to work.",
						"onAnimationTrigger: The animation parameter to trigger when turning on.",
						"offAnimationTrigger: The animation parameter to trigger when turning off.",
						"animationTarget: The game object with an Animator to trigger animations on.",
						"soundTarget: The game object to attach sounds to.",
						"audioMixerGroup: The mixer group to use.",
						"onSound: Sound to play when turning on",
						"offSound: Sound to play when turning off"})]
	public class SwitchBehavior : CATAction
	{
		[Tooltip("The target to make into a switch.")]
		public CATarget target;
		[Tooltip("Whether the switch is on or off.")]
		public BoolValue state;
		[Tooltip("Whether the switch is a toggle or momentary.")]
		public BoolValue isMomentary;
		// Read only by CanSwitch, which passes it to CheckConditions to decide how many child
		// conditions must pass.
		[Tooltip("Number of conditions that must pass for the switch to work.")]
		public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

		[Header("Animation")]
		[Tooltip("The animation parameter to trigger when turning on.")]
		public StringValue onAnimationTrigger;
		[Tooltip("The animation parameter to trigger when turning off.")]
		public StringValue offAnimationTrigger;
		[Tooltip("The game object with an Animator to trigger animations on.")]
		public CATarget animationTarget = new CATarget();

		[Header("Sound")]
		[Tooltip("The game object to attach sounds to.")]
		public CATarget soundTarget = new CATarget();
		[Tooltip("The mixer group to use.")]
		public AudioMixerGroupValue audioMixerGroup;
		[Tooltip("Audio options.")]
		public AudioSourceOptions audioSourceOptions;
		[Tooltip("Sound to play when turning on")]
		public AudioClipValue onSound;
		[Tooltip("Sound to play when turning off")]
		public AudioClipValue offSound;

		// Receives the same OnSwitchOn and OnSwitchOff events as target, but Run never subscribes
		// to its managers, so it only listens and cannot drive the switch.
		public CATarget notificationTarget;

		// Created in Run and released and set to null in Stop, so it holds a value only while the
		// action is running.
		List<EventSubscription> subs;

		// Children are filtered again on every read, so the on group and the off group always
		// match the current child list.
		public List<CATAction> Actions { get { return FilterChildren<CATAction>((CATAction act) => !act.HasActionType(CATActionType.Stop)); } }
		public List<CATAction> OffActions { get { return FilterChildren<CATAction>((CATAction act) => act.HasActionType(CATActionType.Stop)); } }

		public List<CATCondition> Conditions { get { return FilterChildren<CATCondition>(); } }

		// Keeps the action running after Run returns, so the event subscriptions stay live until
		// Stop.
		public override bool IsContinuous { get { return true; } }

		public override Deferred Run (CATContext context)
		{
			// A repeated Run only forwards to base and does not subscribe again, which keeps a
			// second set of handlers off the same managers.
			if (IsRunning) return base.Run(context);

			var d = base.Run(context);

			subs = new List<EventSubscription>();

			// Adds three subscriptions per manager; for example, two managers on one target give
			// six entries in subs.
			target.WithTargets(context, obj => {
				var managers = obj.GetComponents<CATEventManager>();
				for (int i = 0; i < managers.Length; i++)
				{
					subs.Add(managers[i].Subscribe("SwitchOn", evt => SwitchOn(context)));
					subs.Add(managers[i].Subscribe("SwitchOff", evt => SwitchOff(context)));
					subs.Add(managers[i].Subscribe("Toggle", evt => Toggle(context)));
				}
			});

			return d;
		}

		public override bool Stop()
		{
			// When the action is not running, subs was never filled, so the unsubscribe loop is
			// skipped.
			if (!IsRunning) return base.Stop();

			for (int i = 0; i < subs.Count; i++)
			{
				subs[i].Unsubscribe();
			}
			subs = null;

			return base.Stop();
		}

		// Checks the child conditions against a new empty target list; SwitchOn, SwitchOff and
		// Toggle do not call it themselves.
		public Deferred CanSwitch (CATContext context)
		{
			return CheckConditions(Conditions, context, new List<GameObject>(), evaluationRequirement);
		}

		// Returns quietly when the clip, the Conductor or the audio service is missing. With a
		// target type of None it plays once through the overload that takes no object.
		void PlaySound(CATContext context, AudioClip clip)
		{
			if (clip == null) return;
			var c = Conductor.GetConductor();
			if (c == null) return;
			var asvc = c.GetLocalServiceByInterface<IAudioService>();
			if (asvc == null) return;
			soundTarget.WithTargets(context, obj => {
				asvc.PlayClip(clip, obj, audioMixerGroup.GetValue(context), audioSourceOptions);
			});
			if (soundTarget.type == CATargetType.None)
				asvc.PlayClip(clip, audioMixerGroup.GetValue(context), audioSourceOptions);
		}

		public Deferred SwitchOn (CATContext context)
		{
			state.SetValue(context, true);
			// Stops the off actions before the on actions start, so both groups never run
			// together.
			StopTheseActions(OffActions);
			target.WithTargets(context, obj => {
				var managers = obj.GetComponents<CATEventManager>();
				for (int i = 0; i < managers.Length; i++)
				{
					managers[i].FireEvent("OnSwitchOn", this);
				}
			});
			notificationTarget.WithTargets(context, obj => {
				var managers = obj.GetComponents<CATEventManager>();
				for (int i = 0; i < managers.Length; i++)
				{
					managers[i].FireEvent("OnSwitchOn", this);
				}
			});
			PlaySound(context, onSound.GetValue(context));
			var opena = onAnimationTrigger.GetValue(context);
			if (!String.IsNullOrEmpty(opena))
			{
				// Objects without an Animator, or whose Animator lacks the parameter, are skipped.
				animationTarget.WithTargets(context, obj => {
					var anim = obj.GetComponent<Animator>();
					if (anim != null && anim.HasParameter(opena))
					{
						anim.SetTrigger(opena);
					}
				});
			}

			// For a momentary switch, SwitchOff is chained after the on actions finish, and its
			// deferred becomes the result.
			return RunActions(Actions, context).AddCallback((res, p) => {
				if (isMomentary.GetValue(context))
				{
					return SwitchOff(context);
				}
				return res;
			});
		}

		public Deferred SwitchOff (CATContext context)
		{
			state.SetValue(context, false);
			// The reverse of SwitchOn: on actions are stopped before the off actions run.
			StopTheseActions(Actions);
			target.WithTargets(context, obj => {
				var managers = obj.GetComponents<CATEventManager>();
				for (int i = 0; i < managers.Length; i++)
				{
					managers[i].FireEvent("OnSwitchOff", this);
				}
			});
			notificationTarget.WithTargets(context, obj => {
				var managers = obj.GetComponents<CATEventManager>();
				for (int i = 0; i < managers.Length; i++)
				{
					managers[i].FireEvent("OnSwitchOff", this);
				}
			});
			PlaySound(context, offSound.GetValue(context));
			var opena = offAnimationTrigger.GetValue(context);
			if (!String.IsNullOrEmpty(opena))
			{
				animationTarget.WithTargets(context, obj => {
					var anim = obj.GetComponent<Animator>();
					if (anim != null && anim.HasParameter(opena))
					{
						anim.SetTrigger(opena);
					}
				});
			}

			return RunActions(OffActions, context);
		}

		// Reads the current state to choose the branch; for example, state true leads to
		// SwitchOff.
		public Deferred Toggle (CATContext context)
		{
			if (state.GetValue(context))
			{
				return SwitchOff(context);
			}
			return SwitchOn(context);
		}

	}
}
