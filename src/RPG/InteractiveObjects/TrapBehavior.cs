/*
 * Turns the target into a trap that fires from its child triggers while it is armed. Run stores
 * its context in cachedContext and applies the configured armed value through SetArmed, which
 * starts or stops trigger listening. OnTriggered counts the triggers that have fired, checks them
 * against triggerEvaluationRequirement and calls Trigger. Trigger gates on armed and the remaining
 * count, rolls triggerChance and checks conditions, then runs either the Else-typed failed actions
 * or the main actions, with disarm actions after the last allowed firing. AttemptDisarm and
 * AttemptDetect roll against difficulty minus a stat, and Stop tears down the listeners and clears
 * the cached context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Extensions;
using EldeVia.CAT.Values;

using EldeVia.Audio;
using EldeVia.RPG.Stats;

namespace EldeVia.RPG.InteractiveObjects
{
	[CATegory("Action/RPG/Interactive Objects")]
	[CATAllowChildActionTypes(CATActionType.Stop | CATActionType.Else)]
	[CATAllowSubObjects(typeof(CATAction), typeof(CATCondition), typeof(CATrigger))]
	[CATDescription("A triggerable obstacle for Characters.",
		new string[] { "target: The object to turn into a Trap.",
						"armed: If true, the Trap is armed and ready to go off.",
						"maxTriggerCount: If set to -1, the Trap will trigger repeatedly. If set more than 0, the Trap will go off that many times.",
						"triggerChance: A number between 0 and 1 representing how likely the Trap will trigger.",
						"detectionDifficulty: How difficult the Trap is to detect.",
						"detectionStatName: The Stat used in detecting the Trap.",
						"disarmDifficulty: How difficult the Trap is to disarm.",
						"disarmStatName: The Stat used in disarming the Trap.",
						"triggerEvaluationRequirement: How many Triggers must fire in order to trigger the Trap.",
						"conditionEvaluationRequirement: How many Conditions must be true in order for the Trap to go off.",
						"triggerAnimationTrigger: The animation parameter to trigger when triggerign.",
						"missAnimationTrigger: The animation parameter to trigger when missing.",
						"animationTarget: The game object with an Animator to trigger animations on.",
						"soundTarget: The game object to attach sounds to.",
						"audioMixerGroup: The mixer group to use.",
						"triggerSound: Sound to play when triggering",
						"missSound: Sound to play when missing",
						"armSound: Sound to play when arming",
						"disarmSound: Sound to play when disarming"})]
	public class TrapBehavior : CATAction
	{
		[Tooltip("The object to turn into a Trap.")]
		public CATarget target;
		[Tooltip("If true, the Trap is armed and ready to go off.")]
		public BoolValue armed = new BoolValue(true);
		// Any negative value is never decremented, so it gives unlimited firings. A positive value
		// drops by one on each successful firing, and 0 blocks Trigger, OnTriggered and disarming.
		[Tooltip("If set to -1, the Trap will trigger repeatedly. If set more than 0, the Trap will go off that many times.")]
		public IntegerValue maxTriggerCount = new IntegerValue(-1);
		// Compared with UnityEngine.Random.value, and a roll above it misses. At 1 the trap never
		// misses, because the roll cannot exceed 1.
		[Tooltip("A number between 0 and 1 representing how likely the Trap will trigger.")]
		public FloatValue triggerChance = new FloatValue(1f);
		[Tooltip("How difficult the Trap is to detect.")]
		public FloatValue detectionDifficulty;
		[Tooltip("The Stat used in detecting the Trap.")]
		public StringValue detectionStatName;
		[Tooltip("How difficult the Trap is to disarm.")]
		public FloatValue disarmDifficulty;
		[Tooltip("The Stat used in disarming the Trap.")]
		public StringValue disarmStatName;
		// Applied in OnTriggered to the number of child triggers currently in the Triggered state.
		[Tooltip("How many Triggers must fire in order to trigger the Trap.")]
		public EvaluationRequirement triggerEvaluationRequirement = EvaluationRequirement.Any;
		[Tooltip("How many Conditions must be true in order for the Trap to go off.")]
		public EvaluationRequirement conditionEvaluationRequirement = EvaluationRequirement.Any;

		[Header("Animation")]
		[Tooltip("The animation parameter to trigger when triggering.")]
		public StringValue triggerAnimationTrigger;
		[Tooltip("The animation parameter to trigger when missing.")]
		public StringValue missAnimationTrigger;
		[Tooltip("The animation parameter to trigger when arming.")]
		public StringValue armAnimationTrigger;
		[Tooltip("The animation parameter to trigger when disarming.")]
		public StringValue disarmAnimationTrigger;
		[Tooltip("The game object with an Animator to trigger animations on.")]
		public CATarget animationTarget = new CATarget();

		[Header("Sound")]
		[Tooltip("The game object to attach sounds to.")]
		public CATarget soundTarget = new CATarget();
		[Tooltip("The mixer group to use.")]
		public AudioMixerGroupValue audioMixerGroup;
		[Tooltip("Audio options.")]
		public AudioSourceOptions audioSourceOptions;
		[Tooltip("Sound to play when triggering")]
		public AudioClipValue triggerSound;
		[Tooltip("Sound to play when missing")]
		public AudioClipValue missSound;
		[Tooltip("Sound to play when arming")]
		public AudioClipValue armSound;
		[Tooltip("Sound to play when disarming")]
		public AudioClipValue disarmSound;

		// Set by Run, or by the first Trigger when it is null. SetArmed, OnTriggered and
		// AttemptDisarm read it, and Stop clears it.
		CATContext cachedContext;

		public List<CATrigger> Triggers { get { return FilterChildren<CATrigger>(); } }
		public List<CATCondition> Conditions { get { return FilterChildren<CATCondition>(); } }
		// Excludes both Stop-typed and Else-typed children; Stop-typed ones form DisarmActions and
		// Else-typed ones form FailedActions.
		public List<CATAction> Actions { get { return FilterChildren<CATAction>((CATAction act) => !act.HasActionType(CATActionType.Stop) && !act.HasActionType(CATActionType.Else)); } }
		public List<CATAction> DisarmActions { get { return FilterChildren<CATAction>((CATAction act) => act.HasActionType(CATActionType.Stop)); } }
		public List<CATAction> FailedActions { get { return FilterChildren<CATAction>((CATAction act) => act.HasActionType(CATActionType.Else)); } }

		public override Deferred Run (CATContext context)
		{
			// A repeated Run forwards to base without caching a new context or re-arming.
			if (IsRunning) return base.Run(context);

			var d = base.Run(context);

			cachedContext = context;

			// When armed is false at start, this runs the disarm branch at once, including disarm
			// actions, sound and animation.
			SetArmed(context, armed.GetValue(context));

			return d;
		}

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

		public void SetArmed (CATContext context, bool isArmed)
		{
			// Builds a context with the owner taken from cachedContext, so cachedContext must
			// already be set by Run or Trigger.
			context = new CATContext(context, cachedContext.owner);
			armed.SetValue(context, isArmed);

			var triggers = Triggers;

			if (isArmed)
			{
				for (int i = 0; i < triggers.Count; i++)
				{
					// Triggers listen with the cached Run context, and OnTriggered is called on
					// each change of trigger state.
					triggers[i].StartListening(cachedContext, OnTriggered);
				}

				PlaySound(context, armSound.GetValue(context));
				var opena = armAnimationTrigger.GetValue(context);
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
			}
			else
			{
				for (int i = 0; i < triggers.Count; i++)
				{
					triggers[i].StopListening();
				}

				// Uses cachedContext, the context from Run, rather than the given context.
				RunActions(DisarmActions, cachedContext);

				PlaySound(context, disarmSound.GetValue(context));
				var opena = disarmAnimationTrigger.GetValue(context);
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
			}
		}

		public Deferred Trigger (CATContext newContext)
		{
			if (cachedContext == null)
				cachedContext = newContext;

			// Armed and the count are read through cachedContext, while sounds, animations and
			// actions use newContext.
			if (!armed.GetValue(cachedContext)) return Deferred.Succeed(false);
			var mtc = maxTriggerCount.GetValue(cachedContext);
			if (mtc == 0) return Deferred.Succeed(false);

			// For example, with triggerChance 0.7 a roll of 0.8 misses and a roll of 0.5 goes on
			// to the conditions.
			var trushi = UnityEngine.Random.value;
			if (trushi > triggerChance.GetValue(cachedContext))
			{
				PlaySound(newContext, missSound.GetValue(newContext));
				var opena = missAnimationTrigger.GetValue(newContext);
				if (!String.IsNullOrEmpty(opena))
				{
					animationTarget.WithTargets(newContext, obj => {
						var anim = obj.GetComponent<Animator>();
						if (anim != null && anim.HasParameter(opena))
						{
							anim.SetTrigger(opena);
						}
					});
				}
				// A miss runs the failed actions and leaves maxTriggerCount unchanged.
				return RunActions(FailedActions, newContext);
			}

			// Filled by CheckConditions and used as the new targets once the conditions pass.
			var newTargets = new List<GameObject>();

			var conditions = Conditions;
			return CheckConditions(conditions, newContext, newTargets, conditionEvaluationRequirement).AddCallback((res, p) =>
			{
				if (!(bool)res)
				{
					PlaySound(newContext, missSound.GetValue(newContext));
					var opena = missAnimationTrigger.GetValue(newContext);
					if (!String.IsNullOrEmpty(opena))
					{
						animationTarget.WithTargets(newContext, obj => {
							var anim = obj.GetComponent<Animator>();
							if (anim != null && anim.HasParameter(opena))
							{
								anim.SetTrigger(opena);
							}
						});
					}
					return RunActions(FailedActions, newContext);
				}

				// Targets are replaced only when conditions exist; otherwise the empty list would
				// wipe the targets that came from the trigger.
				if (conditions.Count > 0) {
					newContext = new CATContext(newContext, newTargets);
				}

				// Uses mtc as read before the conditions ran; for example, 3 becomes 2, while -1
				// stays unchanged.
				if (mtc > 0)
					maxTriggerCount.SetValue(cachedContext, mtc - 1);

				PlaySound(newContext, triggerSound.GetValue(newContext));
				var triggera = triggerAnimationTrigger.GetValue(newContext);
				if (!String.IsNullOrEmpty(triggera))
				{
					animationTarget.WithTargets(newContext, obj => {
						var anim = obj.GetComponent<Animator>();
						if (anim != null && anim.HasParameter(triggera))
						{
							anim.SetTrigger(triggera);
						}
					});
				}

				return RunActions(Actions, newContext).AddCallback((res2, p2) =>
				{
					// A value of 1 means this firing used up the last allowed count, so the disarm
					// actions run after the main actions. armed itself stays true.
					if (mtc == 1)
					{
						return RunActions(DisarmActions, newContext);
					}
					return res2;
				});
			});
		}

		// Ignores trigger events that turn off and traps whose count has reached 0. For example,
		// with three triggers of which one is in the Triggered state, Evaluate receives 1 of 3.
		void OnTriggered (CATrigger trigger, bool state, List<GameObject> targets)
		{
			if (!state) return;
			var mtc = maxTriggerCount.GetValue(cachedContext);
			if (mtc == 0) return;

			var triggers = Triggers;
			var numFired = 0;
			for (int i = 0; i < triggers.Count; i++)
			{
				if (triggers[i].Triggered) numFired++;
			}

			if (!EvaluationUtilities.Evaluate(triggerEvaluationRequirement, numFired, triggers.Count)) return;

			// Targets reported by the trigger replace the cached context's targets; the returned
			// deferred is not used.
			var newContext = new CATContext(cachedContext, targets);
			Trigger(newContext);
		}

		// Reports success without rolling when the trap is already disarmed or spent. It fails
		// when a stat is named but the disarmer has no ValueHolder.
		public bool AttemptDisarm (CATContext context, GameObject disarmer)
		{
			if (!armed.GetValue(context)) return true;
			var mtc = maxTriggerCount.GetValue(cachedContext);
			if (mtc == 0) return true;

			var statName = disarmStatName.GetValue(context);
			var statValue = 0f;
			if (!String.IsNullOrEmpty(statName))
			{
				var vh = disarmer.GetComponent<ValueHolder>();
				if (vh == null) return false;
				// The unboxing cast needs the stat's generic value to be a boxed float; any other
				// type throws.
				statValue = (float)vh[statName].GetGenericValue(context);
			}

			var cheet = UnityEngine.Random.value;
			// Succeeds when the roll is above difficulty minus stat, so a higher stat makes it
			// easier. For example, difficulty 0.5 and stat 0.2 succeed on rolls above 0.3; with a
			// stat of 0.5 or more, every roll above 0 passes.
			if (cheet <= disarmDifficulty.GetValue(context) - statValue) return false;

			// A successful disarm stops the triggers and runs the disarm actions through SetArmed.
			SetArmed(context, false);
			return true;
		}

		// Uses the same roll as disarming but changes no trap state.
		public bool AttemptDetect(CATContext context, GameObject detector)
		{
			var statName = detectionStatName.GetValue(context);
			var statValue = 0f;
			if (!String.IsNullOrEmpty(statName))
			{
				var vh = detector.GetComponent<ValueHolder>();
				if (vh == null) return false;
				statValue = (float)vh[statName].GetGenericValue(context);
			}

			var cheet = UnityEngine.Random.value;
			// Same rule as disarming: the roll must exceed detectionDifficulty minus the stat
			// value.
			if (cheet <= detectionDifficulty.GetValue(context) - statValue) return false;

			return true;
		}

		public override bool Stop()
		{
			// When not running it returns false without calling base.Stop.
			if (!IsRunning) return false;

			var triggers = Triggers;
			for (int i = 0; i < triggers.Count; i++)
			{
				triggers[i].StopListening();
			}
			var actions = Actions;
			for (int i = 0; i < actions.Count; i++)
			{
				actions[i].Stop();
			}
			actions = DisarmActions;
			for (int i = 0; i < actions.Count; i++)
			{
				actions[i].Stop();
			}

			// Cleared so the next Run caches a new context; Trigger refills it if it is called
			// while it is null.
			cachedContext = null;

			return base.Stop();
		}

		// Appends field checks for the listed fields to the base validation results.
		public override List<ValidationResult> Validate ()
		{
			var res = base.Validate();

			res.AddRange(ValidateField("target"));
			res.AddRange(ValidateField("armed"));
			res.AddRange(ValidateField("maxTriggerCount"));
			res.AddRange(ValidateField("triggerChance"));
			res.AddRange(ValidateField("detectionDifficulty"));
			res.AddRange(ValidateField("detectionStatName"));
			res.AddRange(ValidateField("disarmDifficulty"));
			res.AddRange(ValidateField("disarmStatName"));
			res.AddRange(ValidateField("triggerAnimationTrigger"));
			res.AddRange(ValidateField("missAnimationTrigger"));
			res.AddRange(ValidateField("armAnimationTrigger"));
			res.AddRange(ValidateField("disarmAnimationTrigger"));
			res.AddRange(ValidateField("animationTarget"));
			res.AddRange(ValidateField("soundTarget"));
			res.AddRange(ValidateField("audioMixerGroup"));
			res.AddRange(ValidateField("triggerSound"));
			res.AddRange(ValidateField("missSound"));
			res.AddRange(ValidateField("armSound"));
			res.AddRange(ValidateField("disarmSound"));

			return res;
		}
	}
}
