/*
 * Drives attackers against their targets. Run resolves each attacker and target, subscribes to the
 * target's OnDeath event, and starts one DoAttack coroutine per pair; Stop undoes all of this. The
 * subs, coroutines and activeTargets lists and the cached context are run state that lives only
 * between Run and Stop, and Stop sets them to null. Each DoAttack loop moves the attacker into the
 * ability's range, using an attack slot when the slot distance fits that range. It then turns to
 * face the target, casts, and waits before repeating. A pair drops out of activeTargets when its
 * target dies or is destroyed, and the action stops itself once no targets remain.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.AI;
using EldeVia.RPG.Abilities;
using EldeVia.RPG.Combat;
using EldeVia.RPG.AttackSlot;

namespace EldeVia.RPG.NPCs
{
	[CATegory("Action/RPG/NPCs")]
	[CATDescription("Causes the Character to attack a target.", new string[] {
		"target: The attacker.",
		"attackTarget: The target of the attack.",
		"overrideDefaultAttack: If set, an ability with this name will be used instead of the default attack.",
		"interval: The time in between attacks in seconds.",
		"faceTargetSpeed: How fast to turn to face the target.",
		"animationTarget: The object to animate.",
		"walkParameterName: The name of the parameter to set when walking.",
	})]
	public class AttackBehavior : CATAction
	{
		[Tooltip("The attacker.")]
		public CATarget target;
		[Tooltip("The target of the attack.")]
		public CATarget attackTarget;
		[Tooltip("If set, an ability with this name will be used instead of the default attack.")]
		public StringValue overrideDefaultAttack;
		[Tooltip("The time in between attacks in seconds.")]
		public FloatValue interval;
		[Tooltip("How fast to turn to face the target.")]
		[FormerlySerializedAs("faceTargetSpeet")]
		public FloatValue faceTargetSpeed = new FloatValue(100);
		[Header("Animation")]
		[Tooltip("The target for animations.")]
		public CATarget animationTarget = new CATarget(CATargetType.None);
		[Tooltip("The name of the parameter to set when walking.")]
		public StringValue walkParameterName;

		// OnDeath subscriptions made in Run; Stop unsubscribes each one.
		private List<EventSubscription> subs;
		// Targets still under attack; each DoAttack loop runs only while its target is in this
		// list, so removing a target ends that loop at its next check.
		private List<GameObject> activeTargets;
		// Handles of the started DoAttack coroutines, so Stop can halt them; an empty list right
		// after Run means no attacker got a target.
		private List<Coroutine> coroutines;
		// Run's context, kept so Stop can resolve the same attackers and targets again to release
		// their attack slots.
		private CATContext cachedContext;

		public AttackBehavior()
		{

		}

		public override Deferred Run(CATContext context)
		{
			// A repeated Run while already running only forwards to the base and starts no new
			// attacks.
			if (IsRunning)
			{
				return base.Run(context);
			}
			var made = base.Run(context);
			subs = new List<EventSubscription>();
			coroutines = new List<Coroutine>();
			activeTargets = new List<GameObject>();
			cachedContext = context;
			target.WithTargets(context, (GameObject obj) => {
				// With a Nearest target type, the attacker's own CombatManager target is attacked
				// here if it has one; the first attackTarget resolved below is then handled as
				// well.
				if (attackTarget.type == CATargetType.Nearest)
				{
					var man = obj.GetComponent<CombatManager>();
					if (man != null && man.target.GetValue(context) != null)
					{
						var tobj = man.target.GetValue(context);
						activeTargets.Add(tobj);
						var cm = tobj.GetComponent<CombatManager>();
						if (cm != null)
						{
							// When this target dies, the attacker's slot on it is freed and the
							// target is dropped from activeTargets, which ends the matching
							// DoAttack loop.
							subs.Add(cm.Subscribe("OnDeath", (CATEvent evt) => {
								var sman = tobj.GetComponent<AttackSlotManager>();
								if (sman != null)
								{
									sman.Release(obj);
								}
								activeTargets.Remove(tobj);
							}));
						}
						coroutines.Add(StartCoroutine(DoAttack(obj, tobj, context)));
					}
				}
				// If attackTarget resolves to nothing, this attacker gets no coroutine.
				GameObject tobj2 = attackTarget.First(context);
				if (tobj2 == null)
				{
					return;
				}
				activeTargets.Add(tobj2);
				var cm2 = tobj2.GetComponent<CombatManager>();
				if (cm2 != null)
				{
					subs.Add(cm2.Subscribe("OnDeath", (CATEvent evt) => {
						var sman = tobj2.GetComponent<AttackSlotManager>();
						if (sman != null)
						{
							sman.Release(obj);
						}
						activeTargets.Remove(tobj2);
					}));
				}
				coroutines.Add(StartCoroutine(DoAttack(obj, tobj2, context)));
			});
			// If no attacker started a coroutine, the action ends at once rather than staying in a
			// running state with nothing to do.
			if (coroutines != null && coroutines.Count == 0)
			{
				Stop();
			}
			return made;
		}

		public override bool Stop()
		{
			// When not running there is no run state to tear down, and the lists may be null, so
			// only the base stop runs.
			if (!IsRunning)
			{
				return base.Stop();
			}
			for (int x = 0; x < subs.Count; x++)
			{
				subs[x].Unsubscribe();
			}
			subs = null;
			for (int x = 0; x < coroutines.Count; x++)
			{
				StopCoroutine(coroutines[x]);
			}
			coroutines = null;
			activeTargets = null;
			// Slots are released by resolving attackers and targets again from the cached context,
			// because the coroutines that reserved them have just been halted.
			target.WithTargets(cachedContext, (GameObject obj) => {
				attackTarget.WithTargets(cachedContext, (GameObject tobj) => {
					if (tobj == null)
					{
						return;
					}
					var sman = tobj.GetComponent<AttackSlotManager>();
					if (sman != null)
					{
						sman.Release(obj);
					}
				});
			});
			// Cleared last because the release pass above still needs it.
			cachedContext = null;
			return base.Stop();
		}

		// Loops for one attacker and target pair, waiting 0.2 seconds per pass while positioning
		// and interval seconds after a cast, until the action stops or the target leaves
		// activeTargets.
		private IEnumerator DoAttack(GameObject attacker, GameObject target, CATContext context)
		{
			// An attacker with no AbilityManager, or with no resolvable ability, ends here at
			// once; its target stays in activeTargets.
			var aman = attacker.GetComponent<AbilityManager>();
			if (aman == null)
			{
				yield break;
			}
			var pman = attacker.GetOrAddPathingManager();
			var sman = target.GetComponent<AttackSlotManager>();
			var aname = overrideDefaultAttack.GetValue(context);
			// The named ability replaces the default attack whenever overrideDefaultAttack is
			// non-empty, even if that lookup returns null.
			Ability ability = aman.GetAttackAbility(context);
			if (!string.IsNullOrEmpty(aname))
			{
				ability = aman.GetAbility(aname);
			}
			if (ability == null)
			{
				yield break;
			}
			// The range is read once, so later changes to the ability's range values do not affect
			// this loop.
			var minRange = ability.minRange.GetValue(context);
			var maxRange = ability.maxRange.GetValue(context);
			// While this is -1, each out-of-range pass calls Reserve; once Reserve returns another
			// value, the slot is kept.
			int attackSlot = -1;
			while (IsRunning && activeTargets.Contains(target))
			{
				float delay = 0.2f;
				// A destroyed attacker clears every target, which also ends every other DoAttack
				// loop of this action at its next check.
				if (attacker == null)
				{
					activeTargets.Clear();
					break;
				}
				// A destroyed GameObject compares equal to null here, so the target is dropped and
				// this loop ends.
				if (target == null)
				{
					activeTargets.Remove(target);
					break;
				}
				var tcm = target.GetComponent<CombatManager>();
				if (tcm != null && !tcm.IsAlive)
				{
					activeTargets.Remove(target);
					break;
				}
				if (!ability.CheckRange(context, attacker, target))
				{
					// Find attack slot
					if (sman != null && sman.distance >= minRange && sman.distance <= maxRange)
					{
						if (attackSlot == -1)
						{
							attackSlot = sman.Reserve(attacker);
						}
						pman.Destination = sman.GetSlotPosition(attacker);
					}
					else
					{
						// Move into range (p1 - p2) for normalized vector from p2 to p1
						var mag = (attacker.transform.position - target.transform.position).magnitude;
						var direction = (attacker.transform.position - target.transform.position).normalized;
						if (mag < minRange)
						{
							var dest = target.transform.position + direction * minRange;
							pman.Destination = dest;
						}
						else if (mag > maxRange)
						{
							var dest = target.transform.position + direction * maxRange;
							pman.Destination = dest;
						}
					}
					SetAnimationParameter(context, pman.Velocity.magnitude);
				}
				else
				{
					// When in range but still walking to a reserved slot, this pass does nothing
					// so the attacker can finish reaching the slot.
					if (sman != null && attackSlot != -1 && sman.distance >= minRange && sman.distance <= maxRange && pman.IsMoving)
					{
						// Don't stop if we are still going to get to our attack slot
					}
					else
					{
						// Stop
						pman.Stop();
						SetAnimationParameter(context, 0);
						// Facing is skipped when faceTargetSpeed is 0 or less.
						if (faceTargetSpeed.GetValue(context) > 0)
						{
							var destination = Quaternion.LookRotation(target.transform.position - attacker.transform.position);
							// Each frame, turns at most faceTargetSpeed degrees per second until
							// the absolute quaternion dot reaches 0.99; the absolute value treats
							// q and -q as the same rotation.
							while (target != null && attacker != null && System.Math.Abs(Quaternion.Dot(attacker.transform.rotation, destination)) < 0.99f)
							{
								destination = Quaternion.LookRotation(target.transform.position - attacker.transform.position);
								attacker.transform.rotation = Quaternion.RotateTowards(attacker.transform.rotation, destination, faceTargetSpeed.GetValue(context) * Time.deltaTime);
								yield return null;
							}

						}
						// Checked again because either object may have been destroyed during the
						// frames spent turning.
						if (target == null || attacker == null)
						{
							break;
						}
						// Yields the cast before the interval delay is applied.
						yield return aman.Cast(context, ability, new List<GameObject>() { target });
						delay = interval.GetValue(context);
					}
				}
				yield return new WaitForSeconds(delay);
			}
			// When the loop ends while the action is still running, destroyed (null) entries are
			// purged, and the whole action stops if no targets are left.
			if (IsRunning)
			{
				// Remove all nulls from active targets
				while (activeTargets.Remove(null)) ;
				if (activeTargets != null && activeTargets.Count == 0)
				{
					Stop();
				}
			}
		}

		// Writes the speed to the Animator parameter named by walkParameterName. A Bool gets speed
		// > 0, a Float gets the speed, and an Int gets System.Math.Round's banker's rounding (2.5
		// becomes 2); other parameter types are left unchanged.
		public void SetAnimationParameter(CATContext context, float vel)
		{
			var pname = walkParameterName.GetValue(context);
			animationTarget.WithTargets(context, (GameObject obj) => {
				var am = obj.GetComponent<Animator>();
				if (am == null)
				{
					return;
				}
				for (int x = 0; x < am.parameterCount; x++)
				{
					var p = am.GetParameter(x);
					if (p.name == pname)
					{
						switch (p.type)
						{
						case AnimatorControllerParameterType.Bool:am.SetBool(p.name, vel > 0);break;
						case AnimatorControllerParameterType.Float:am.SetFloat(p.name, vel);break;
						case AnimatorControllerParameterType.Int:am.SetInteger(p.name, (int)System.Math.Round(vel));break;
						}
						// Only the first parameter with a matching name is set.
						break;
					}
				}
			});
		}

		public override List<ValidationResult> Validate()
		{
			var made = base.Validate();
			made.AddRange(ValidateField("target"));
			made.AddRange(ValidateField("attackTarget"));
			made.AddRange(ValidateField("overrideDefaultAttack"));
			made.AddRange(ValidateField("interval"));
			made.AddRange(ValidateField("faceTargetSpeed"));
			made.AddRange(ValidateField("animationTarget"));
			made.AddRange(ValidateField("walkParameterName"));
			return made;
		}
	}
}
