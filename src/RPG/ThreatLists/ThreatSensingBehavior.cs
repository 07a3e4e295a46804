/*
 * Runs as a continuous action that, on each check, finds faction members around every target
 * character, turns hostile ones into threat on that character's ThreatManager through vision,
 * hearing and proximity, and then picks a flee, attack, threaten or default state on its
 * StateMachine from the top threat amount. DoAction owns the loop: it finds the faction service,
 * subscribes to deaths so dead targets are skipped, and in each pass calls CheckVision and fills
 * the hearing and proximity maps before RemoveTargets fades stale entries. The three maps of
 * SensedTarget records, keyed by threat manager and sensed member, remember the amount each sense
 * last added, so that amount can be swapped on refresh and taken back on fade. Stop releases the
 * death and sound subscriptions, and the loop stops itself once no target is left outside the
 * ignore list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Random = UnityEngine.Random;

using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.RPG.Factions;
using EldeVia.RPG.Combat;

namespace EldeVia.RPG.ThreatLists
{
	/// <summary>
	/// Drives State Machine based on threats.
	/// </summary>
	[CATegory("Action/RPG/ThreatLists")]
	[CATDescription(
		"Drives State Machine based on threats.",
		"target: The character to emulate senses on.",
		"baseThreatMod: A modifier to apply to all threat.",
		"checkFrequency: How often to make sense checks.",
		"layerMask: The layer to ignore when checking the RayCast.",
		"debug: Enable debugging.",
		"threatenedAtLevel: At what level of threat is the character threatened.",
		"attackAtLevel: At what level of threat will the character attack.",
		"fleeAtLevel: At what level of threat will the character flee.",
		"enableVision: This will enable threat sensing via vision.",
		"visionRange: The maximum distance that vision works.",
		"fieldOfView: The field of view for vision.",
		"visionThreatMod: Modifier to apply to threat from vision.",
		"visualThreatFadeTime: The amount of time for a visual threat to fade.",
		"enableHearing: This will enable threat sensing via hearing.",
		"hearingRange: The maximum distance that hearing works.",
		"hearingThreatMod: Modifier to apply to threat from hearing.",
		"hearingThreatFadeTime: The amount of time for a heard threat to fade.",
		"enableProximity: This will enable threat sensing via proximity.",
		"proximityRange: The maximum distance that proximity works.",
		"proximityThreatMod: Modifier to apply to threat from proximity.",
		"proximityThreatFadeTime: The amount of time for a proximity threat to fade.",
		"defaultStateName: The state to use when nothing else is happening.",
		"threatenStateName: The state to use to threaten targets.",
		"attackStateName: The state to use to attack targets.",
		"fleeStateName: The state to use to flee targets."
	)]
	public class ThreatSensingBehavior : CATYieldAction
	{
		/// <summary>
		/// The character to emulate senses on.
		/// </summary>
		[Tooltip("The character to emulate senses on.")]
		public CATarget target;

		/// <summary>
		/// The layer to ignore when checking the RayCast.
		/// </summary>
		[Tooltip("The layer to ignore when checking the RayCast.")]
		public LayerMaskValue layerMask = new LayerMaskValue(~0);

		/// <summary>
		/// A modifier to apply to all threat.
		/// </summary>
		[Tooltip("A modifier to apply to all threat.")]
		public FloatValue baseThreatMod;

		/// <summary>
		/// How often to make sense checks.
		/// </summary>
		[Tooltip("How often to make sense checks.")]
		public FloatValue checkFrequency;

		/// <summary>
		/// Enable debugging.
		/// </summary>
		[Tooltip("Enable debugging.")]
		public bool debug;

		// Threat must strictly exceed this to enter the threatened band.
		[Tooltip("At what level of threat is the character threatened.")]
		[Header("Levels")]
		public FloatValue threatenedAtLevel;

		// Threat must strictly exceed this to enter the attack band.
		[Tooltip("At what level of threat will the character attack.")]
		public FloatValue attackAtLevel;

		// Threat must strictly exceed this to enter the flee band.
		[Tooltip("At what level of threat will the character flee.")]
		public FloatValue fleeAtLevel;

		/// <summary>
		/// This will enable threat sensing via vision.
		/// </summary>
		[Tooltip("This will enable threat sensing via vision.")]
		[Header("Vision")]
		public BoolValue enableVision;
		/// <summary>
		/// The maximum distance that vision works.
		/// </summary>
		[Tooltip("The maximum distance that vision works.")]
		public FloatValue visionRange;
		/// <summary>
		/// The field of view for vision.
		/// </summary>
		[Tooltip("The field of view for vision.")]
		public FloatValue fieldOfView;
		/// <summary>
		/// Modifier to apply to threat from vision.
		/// </summary>
		[Tooltip("Modifier to apply to threat from vision.")]
		public FloatValue visionThreatMod;

		/// <summary>
		/// The amount of time for a visual threat to fade.
		/// </summary>
		[Tooltip("The amount of time for a visual threat to fade.")]
		public FloatValue visualThreatFadeTime;

		/// <summary>
		/// This will enable threat sensing via hearing.
		/// </summary>
		[Tooltip("This will enable threat sensing via hearing.")]
		[Header("Hearing")]
		public BoolValue enableHearing;
		/// <summary>
		/// The maximum distance that hearing works.
		/// </summary>
		[Tooltip("The maximum distance that hearing works.")]
		public FloatValue hearingRange;
		/// <summary>
		/// Modifier to apply to threat from hearing.
		/// </summary>
		[Tooltip("Modifier to apply to threat from hearing.")]
		public FloatValue hearingThreatMod;
		/// <summary>
		/// The amount of time for a heard threat to fade.
		/// </summary>
		[Tooltip("The amount of time for a heard threat to fade.")]
		public FloatValue hearingThreatFadeTime;

		/// <summary>
		/// This will enable threat sensing via proximity.
		/// </summary>
		[Tooltip("This will enable threat sensing via proximity.")]
		[Header("Proximity")]
		public BoolValue enableProximity;
		/// <summary>
		/// The maximum distance that proximity works.
		/// </summary>
		[Tooltip("The maximum distance that proximity works.")]
		public FloatValue proximityRange;
		/// <summary>
		/// Modifier to apply to threat from proximity.
		/// </summary>
		[Tooltip("Modifier to apply to threat from proximity.")]
		public FloatValue proximityThreatMod;

		/// <summary>
		/// The amount of time for a proximity threat to fade.
		/// </summary>
		[Tooltip("The amount of time for a proximity threat to fade.")]
		public FloatValue proximityThreatFadeTime;

		/// <summary>
		/// The state to use when nothing else is happening.
		/// </summary>
		[Tooltip("The state to use when nothing else is happening.")]
		[Header("States")]
		public StringValue defaultStateName;

		/// <summary>
		/// The state to use to threaten targets.
		/// </summary>
		[Tooltip("The state to use to threaten targets.")]
		public StringValue threatenStateName;

		/// <summary>
		/// The state to use to attack targets.
		/// </summary>
		[Tooltip("The state to use to attack targets.")]
		public StringValue attackStateName;

		/// <summary>
		/// The state to use to flee targets.
		/// </summary>
		[Tooltip("The state to use to flee targets.")]
		public StringValue fleeStateName;

		// Marks the action as continuous; DoAction keeps looping for as long as IsRunning holds.
		public override bool IsContinuous { get { return true; } }

		private Collider2D[] collisions;
		// Sound subscriptions, one per sensed faction member, kept until Stop. They are keyed by
		// the member alone, so when several targets share this action, a member's sounds feed only
		// the threat manager of the target that first heard it.
		private Dictionary<FactionManager, EventSubscription> subs;
		// Visual threat records keyed by the viewer's threat manager and the seen member; each
		// holds the amount last added, so a refresh can swap it and RemoveTargets can take it
		// back.
		private Dictionary<KeyValuePair<ThreatManager, FactionManager>, SensedTarget> visualTargets;
		// Same shape as visualTargets, for heard members.
		private Dictionary<KeyValuePair<ThreatManager, FactionManager>, SensedTarget> hearingTargets;
		// Same shape as visualTargets, for members within proximity range.
		private Dictionary<KeyValuePair<ThreatManager, FactionManager>, SensedTarget> proximityTargets;
		// Top threat recorded at the end of the previous check for each manager, used to tell
		// whether the top threat has changed.
		private Dictionary<ThreatManager, GameObject> topThreat;

		// Death subscriptions on the targets; a target that dies goes into ignoreList and is
		// skipped by later checks until Stop.
		private List<EventSubscription> deathSubscriptions;
		private List<GameObject> ignoreList;


		protected override IEnumerator DoAction(CATContext context)
		{
			// The maps are rebuilt at the start of every run, so records from an earlier run do
			// not carry over.
			subs = new Dictionary<FactionManager, EventSubscription>();
			visualTargets = new Dictionary<KeyValuePair<ThreatManager, FactionManager>, SensedTarget>();
			hearingTargets = new Dictionary<KeyValuePair<ThreatManager, FactionManager>, SensedTarget>();
			proximityTargets = new Dictionary<KeyValuePair<ThreatManager, FactionManager>, SensedTarget>();
			topThreat = new Dictionary<ThreatManager, GameObject>();

			// Without a conductor or faction service the action ends at once, before any
			// subscription is made.
			var cond = Conductor.GetConductor();
			if (cond == null) {
				yield break;
			}

			var fsvc = cond.GetLocalServiceByInterface<IFactionService>();
			if (fsvc == null) {
				yield break;
			}

			deathSubscriptions = new List<EventSubscription>();
			ignoreList = new List<GameObject>();
			// The targets are read for death subscriptions only once, here; only targets carrying
			// a CombatManager can land in the ignore list this way.
			target.WithTargets(context, delegate(GameObject obj) {
				var cm = obj.GetComponent<CombatManager>();
				if (cm == null) {
					return;
				}

				deathSubscriptions.Add(cm.Subscribe("OnDeath", delegate(CATEvent evt) {
					ignoreList.Add(obj);
				}));
			});

			while (IsRunning) {
				var ev = enableVision.GetValue(context);
				var eh = enableHearing.GetValue(context);
				var ep = enableProximity.GetValue(context);
				// With every sense off, nothing is scanned, no state changes and no faded threat
				// is removed; the loop only waits.
				if (!ev && !eh && !ep) {
					yield return new WaitForSeconds(checkFrequency.GetValue(context));
					continue;
				}
				var vr = visionRange.GetValue(context);
				var hr = hearingRange.GetValue(context);
				var pr = proximityRange.GetValue(context);
				// The scan radius is the largest range among the enabled senses, so one overlap
				// query serves all three. With vision 10, hearing 15 and proximity 5 all on, it
				// starts at 10 and hearing raises it to 15. With vision off, hearing 6 and
				// proximity 8, it starts at 6 from hearing, then proximity raises it to 8.
				var maxRange = vr;
				if (!ev) {
					if (eh) {
						maxRange = hr;
					}
					else if (ep) {
						maxRange = pr;
					}
				}
				if (eh && hr > vr) {
					maxRange = hr;
				}
				if (ep && pr > maxRange) {
					maxRange = pr;
				}
				var newVisualTargets = new List<FactionManager>();
				var newProximityTargets = new List<FactionManager>();

				bool processedAny = false;
				target.WithTargets(context, delegate(GameObject obj) {
					if (ignoreList.Contains(obj)) {
						return;
					}
					// This is set before the component checks, so a living target without a
					// ThreatManager still keeps the action running.
					processedAny = true;
					var fm = obj.GetComponent<FactionManager>();
					var tm = obj.GetComponent<ThreatManager>();
					if (tm == null) {
						return;
					}
					var cm = obj.GetComponent<CombatManager>();
					// Dead targets are skipped here as well, even if no death event put them in
					// the ignore list.
					if (cm != null && !cm.IsAlive) {
						return;
					}
					var objs = new List<FactionManager>();
					var fpos = obj.transform.position;
					// layerMask selects the layers included in this scan and in CheckVision's
					// rays; the default of ~0 includes every layer. Both 3D and 2D colliders are
					// gathered into one list of faction members.
					var collisions3D = Physics.OverlapSphere(fpos, maxRange, layerMask.GetValue(context).value);
					foreach (var col in collisions3D) {
						var otherFact = col.GetComponent<FactionManager>();
						if (otherFact == null) {
							continue;
						}
						objs.Add(otherFact);
					}
					var contactFilter = new ContactFilter2D();
					// At most 20 2D colliders are read per check; further overlaps in range are
					// dropped.
					var collisions = new Collider2D[20];
					contactFilter.layerMask = (LayerMask)layerMask.GetValue(context).value;
					contactFilter.useLayerMask = true;
					var count = Physics2D.OverlapCircle(fpos, maxRange, contactFilter, collisions);
					for (int ii = 0; ii < count; ii++) {
						var col = collisions[ii];
						var otherFact = col.GetComponent<FactionManager>();
						if (otherFact == null) {
							continue;
						}
						objs.Add(otherFact);
					}
					// The list can include the target's own colliders. A member with several
					// colliders, or with both 3D and 2D ones, appears more than once and is scored
					// once per entry in this pass.
					for (int ii = 0; ii < objs.Count; ii++) {
						var otherCm = objs[ii].GetComponent<CombatManager>();
						if (otherCm != null && !otherCm.IsAlive) {
							continue;
						}
						// Each sense fires only within its own range, even though the scan used
						// the largest one.
						var dist = (objs[ii].transform.position - obj.transform.position).magnitude;
						if (ev && dist <= vr) {
							// CheckVision adds or refreshes the visual threat itself.
							if (CheckVision(context, fm, objs[ii], fsvc)) {
								newVisualTargets.Add(objs[ii]);
							}
						}
						if (eh && dist <= hr) {
							// Hearing adds no threat in this loop: it only makes sure a sound
							// subscription exists. Threat comes when the member raises
							// OnMakeSound.
							if (!subs.ContainsKey(objs[ii])) {
								// One sound subscription is kept per sensed faction for as long as
								// this action runs. The handler captures fm, tm and dist from the
								// moment it was subscribed, so later sounds are weighted by that
								// old distance rather than the current one.
								subs[objs[ii]] = objs[ii].Subscribe("OnMakeSound", delegate(CATEvent evt) {
									// The event's source is scored, together with the threat
									// manager captured when the subscription was made.
									var fact = evt.source.GetComponent<FactionManager>();
									var key = new KeyValuePair<ThreatManager, FactionManager>(tm, fact);
									var disp = fsvc.GetDisposition(fm, fact);
									// A heard member already on record is rescored on every sound,
									// even if its disposition has since turned non-negative;
									// otherwise only a negative disposition starts a record.
									// Example: disposition -2, hearing mod 1.5, base 1, captured
									// distance 4 in range 10 gives 2 × 1.5 × 1 × (1 − 0.4) = 1.8.
									if (hearingTargets.ContainsKey(key)) {
										disp = -disp;
										float threat = disp * hearingThreatMod.GetValue(context);
										threat *= baseThreatMod.GetValue(context) * (1.0F - (dist/hr));
										// The new amount is added before the old one is removed,
										// so the manager's total moves by the difference.
										tm.AddThreat(fact.gameObject, threat);
										tm.RemoveThreat(fact.gameObject, hearingTargets[key].threat);
										hearingTargets[key].lastDetected = Time.time;
										hearingTargets[key].threat = threat;
									}
									else if (disp < 0) {
										disp = -disp;
										float threat = disp * hearingThreatMod.GetValue(context);
										threat *= baseThreatMod.GetValue(context) * (1.0F - (dist/hr));
										tm.AddThreat(fact.gameObject, threat);
										hearingTargets[key] = new SensedTarget() {
											threatManager = tm, threat = threat, target = fact,
											lastDetected = Time.time
										};
									}
								});
							}
						}
						if (ep && dist <= pr) {
							var fact = objs[ii];
							var key = new KeyValuePair<ThreatManager, FactionManager>(tm, fact);
							// A member first found within proximity range adds threat only if its
							// disposition is negative. Falloff is linear: full at distance 0 and
							// zero at the edge of the range. Example: disposition -1, mod 2, base
							// 1, distance 3 in range 6 gives 1 × 2 × 0.5 = 1.
							if (!proximityTargets.ContainsKey(key)) {
								var disp = fsvc.GetDisposition(fm, fact);
								if (disp < 0) {
									disp = -disp;
									float threat = disp * proximityThreatMod.GetValue(context);
									threat *= baseThreatMod.GetValue(context) * (1.0F - (dist/pr));
									tm.AddThreat(fact.gameObject, threat);
									proximityTargets[key] = new SensedTarget() {
										threatManager = tm, threat = threat, target = fact,
										lastDetected = Time.time
									};
									newProximityTargets.Add(fact);
								}
							}
							else {
								// This refresh path negates the disposition as it is now, like the
								// hearing refresh.
								var disp = -fsvc.GetDisposition(fm, fact);
								float threat = disp * proximityThreatMod.GetValue(context);
								threat *= baseThreatMod.GetValue(context) * (1.0F - (dist/pr));
								tm.AddThreat(fact.gameObject, threat);
								tm.RemoveThreat(fact.gameObject, proximityTargets[key].threat);
								// Refreshed on every check while in range, so a proximity record
								// fades only after the member has left the range for the fade
								// time.
								proximityTargets[key].lastDetected = Time.time;
								proximityTargets[key].threat = threat;
							}
						}
					}
					var sm = tm.GetComponent<StateMachine>();
					var combat = tm.GetComponent<CombatManager>();
					// Read after all senses have updated the manager in this pass, but before
					// RemoveTargets runs, so threat that faded this pass still counts until the
					// next check.
					var threatLevel = tm.TopThreatAmount;
					var flee = fleeStateName.GetValue(context);
					var attack = attackStateName.GetValue(context);
					var threaten = threatenStateName.GetValue(context);
					var normal = defaultStateName.GetValue(context);
					// True when the top threat differs from the one stored at the last check, or
					// on this manager's first check if it has a top threat.
					bool changedTopThreat = false;
					if (topThreat.ContainsKey(tm)) {
						if (topThreat[tm] != tm.TopThreat) {
							changedTopThreat = true;
						}
					}
					else if (tm.TopThreat != null) {
						changedTopThreat = true;
					}
					// Bands are tested from highest to lowest, so fleeAtLevel is expected to be
					// above attackAtLevel, which is expected to be above threatenedAtLevel. Flee
					// and attack change state only when the top threat changes or the state is
					// not already current, so they are not restarted on every check.
					if (threatLevel > fleeAtLevel.GetValue(context) && sm != null && !string.IsNullOrEmpty(flee)) {
						// With no state machine or no flee state name, a level above fleeAtLevel
						// falls through to the attack test.
						var newContext = new CATContext(context, new List<GameObject>() { tm.TopThreat });
						if (changedTopThreat || sm.CurrentStateName != flee) {
							sm.ChangeState(flee, newContext);
						}
						if (debug) {
							// This log runs on every check in the band, not only when the state
							// changes.
							Debug.Log(sm.name + " Going to flee " + tm.TopThreat.name);
						}
					}
					else if (threatLevel > attackAtLevel.GetValue(context)) {
						var newContext = new CATContext(context, new List<GameObject>() { tm.TopThreat });
						// The combat target is set on every check in the attack band, even when
						// the state is left as it is.
						if (combat != null) {
							combat.target.SetValue(newContext, tm.TopThreat);
						}
						if (sm != null && !string.IsNullOrEmpty(attack) && (changedTopThreat || sm.CurrentStateName != attack)) {
							sm.ChangeState(attack, newContext);
							if (debug) {
								Debug.Log(sm.name + " Going to attack " + tm.TopThreat.name);
							}
						}
					}
					else if (threatLevel > threatenedAtLevel.GetValue(context)) {
						var newContext = new CATContext(context, new List<GameObject>() { tm.TopThreat });
						// Threaten changes state only when that state is not current; a new top
						// threat within this band does not restart it.
						if (sm != null && !string.IsNullOrEmpty(threaten) && sm.CurrentStateName != threaten) {
							sm.ChangeState(threaten, newContext);
							if (debug) {
								Debug.Log(sm.name + " feeling threatened by " + tm.TopThreat.name);
							}
						}
					}
					else {
						// Below every band the combat target is cleared on each check. The default
						// state is entered only on a check where the top threat changed; later
						// checks with the same top threat leave the current state alone.
						if (combat != null) {
							combat.target.SetValue(context, null);
						}
						if (!string.IsNullOrEmpty(normal) && sm != null && sm.CurrentStateName != normal && changedTopThreat) {
							sm.ChangeState(normal, context);
							if (debug) {
								Debug.Log(sm.name + " no longer cares about " + tm.TopThreat);
							}
						}
					}
					// Stored after the state choice, so the next check compares against this one.
					topThreat[tm] = tm.TopThreat;
				});
				// Fading runs once per pass, after every target has been scored.
				RemoveTargets(context);
				// If no target is left outside the ignore list, or there are no targets at all,
				// the action ends.
				if (!processedAny) {
					Stop();
				}
				yield return new WaitForSeconds(checkFrequency.GetValue(context));
			}
		}

		// Returns false if the action was not running. The death subscriptions and the sound
		// subscriptions in subs are released here.
		public override bool Stop()
		{
			if (!IsRunning) {
				return false;
			}
			for (int ii = 0; ii < deathSubscriptions.Count; ii++) {
				deathSubscriptions[ii].Unsubscribe();
			}
			foreach (var sub in subs.Values) {
				sub.Unsubscribe();
			}
			subs.Clear();
			// The ignore list is dropped here; a new run starts with a new, empty list and
			// subscribes to deaths again.
			deathSubscriptions = null;
			ignoreList = null;
			return base.Stop();
		}


		// Returns true when the target lies within the field of view and the first collider hit on
		// the line to it belongs to the target, whatever its disposition. For a target with a
		// negative disposition, it also adds or refreshes visual threat on the viewer's
		// ThreatManager.
		public bool CheckVision(CATContext context, FactionManager viewer, FactionManager target, IFactionService fsvc)
		{
			// The angle is measured from the viewer's local forward axis (+Z) to the target in
			// local space, so it ranges from 0 to 180 and fieldOfView acts as a half-angle: 60
			// accepts targets up to 60 degrees on either side of forward.
			var angle = Vector3.Angle(Vector3.forward, viewer.transform.InverseTransformPoint(target.transform.position));
			if (angle > fieldOfView.GetValue(context)) {
				if (debug) {
					Debug.Log(target.name + " angle to " + viewer.name + " " + angle);
					Debug.DrawLine(target.transform.position, viewer.transform.position,
						new Color(1, 1, 0), 0.2F);
				}
				return false;
			}

			var hit = new RaycastHit();
			var hit2d = new RaycastHit2D();
			var agentPos = target.transform.position - viewer.transform.position;
			// The 3D ray is tried first. The 2D ray is cast only when the 3D ray hits nothing, and
			// if neither hits, the target is not seen. The ray ends at the target, so nothing
			// beyond it counts.
			if (!Physics.Raycast(new Ray(viewer.transform.position, agentPos.normalized),
						out hit, agentPos.magnitude, layerMask.GetValue(context).value))
			{
				hit2d = Physics2D.Raycast(viewer.transform.position, agentPos.normalized,
						agentPos.magnitude, layerMask.GetValue(context).value);
				if (hit2d.collider == null) {
					return false;
				}
			}
			bool done = false;
			// The first collider hit must belong to the target, found through its parents; any
			// other collider in between blocks sight.
			if (hit.collider != null && hit.collider.GetComponentInParent<FactionManager>() == target) {
				done = true;
			}
			if (hit2d.collider != null && hit2d.collider.GetComponentInParent<FactionManager>() == target) {
				done = true;
			}
			if (!done) {
				if (debug) {
					Debug.DrawLine(target.transform.position, viewer.transform.position,
							new Color(0, 0, 0), 0.2F);
				}
				return false;
			}

			var disp = fsvc.GetDisposition(viewer, target);
			if (disp < 0) {
				if (debug) {
					Debug.DrawLine(target.transform.position, viewer.transform.position,
							new Color(1, 0, 0), 0.2F);
				}
				disp = -disp;
				float threatModifier = disp * visionThreatMod.GetValue(context);
				// dist is a falloff factor, not a distance: at 6 units with vision range 10 it is
				// 0.4.
				float dist = 1.0F - (agentPos.magnitude/visionRange.GetValue(context));
				threatModifier *= baseThreatMod.GetValue(context) * dist;
				var tm = viewer.GetComponent<ThreatManager>();
				// As with the other senses, the new amount goes in before the old one is removed.
				tm.AddThreat(target.gameObject, threatModifier);
				var key = new KeyValuePair<ThreatManager, FactionManager>(tm, target);
				if (visualTargets.ContainsKey(key)) {
					tm.RemoveThreat(target.gameObject, visualTargets[key].threat);
					visualTargets[key].lastDetected = Time.time;
					visualTargets[key].threat = threatModifier;
					return true;
				}
				if (debug) {
					Debug.Log(tm.name + " sees " + target.name + " and he's a threat!");
				}
				visualTargets[key] = new SensedTarget() {
					threatManager = tm, threat = threatModifier, target = target, lastDetected = Time.time
				};
			}
			else if (debug) {
				Debug.DrawLine(target.transform.position, viewer.transform.position,
						new Color(0, 0, 1), 0.2F);
			}
			// Seen members with a non-negative disposition still return true, but add no threat.
			return true;
		}

		// Fades each sense's records by its own fade time: a record last refreshed at 12.0 with a
		// fade time of 3 is dropped on the first check after 15.0. Its stored amount is taken back
		// from the manager only if both the manager and the member still exist; the record is
		// dropped either way.
		public void RemoveTargets(CATContext context)
		{
			var fadeTime = visualThreatFadeTime.GetValue(context);
			// Keys are collected and removed after each loop, since a Dictionary cannot be changed
			// while it is being enumerated.
			var removed = new List<KeyValuePair<ThreatManager, FactionManager>>();
			foreach (var threat in visualTargets) {
				if (threat.Value.lastDetected + fadeTime < Time.time) {
					if (threat.Value.threatManager != null && threat.Value.target != null) {
						threat.Value.threatManager.RemoveThreat(threat.Value.target.gameObject, threat.Value.threat);
						if (debug) {
							Debug.Log(threat.Value.threatManager.name + " no longer sees " + threat.Value.target.name);
						}
					}
					removed.Add(threat.Key);
				}
			}
			for (int ii = 0; ii < removed.Count; ii++) {
				visualTargets.Remove(removed[ii]);
			}
			removed.Clear();

			var htime = hearingThreatFadeTime.GetValue(context);
			foreach (var threat in hearingTargets) {
				// Hearing records refresh only when a sound arrives, so a silent member fades
				// hearingThreatFadeTime after its last sound.
				if (threat.Value.lastDetected + htime < Time.time) {
					if (threat.Value.threatManager != null && threat.Value.target != null) {
						threat.Value.threatManager.RemoveThreat(threat.Value.target.gameObject, threat.Value.threat);
					}
					removed.Add(threat.Key);
				}
			}
			for (int ii = 0; ii < removed.Count; ii++) {
				hearingTargets.Remove(removed[ii]);
			}
			removed.Clear();

			var ptime = proximityThreatFadeTime.GetValue(context);
			foreach (var threat in proximityTargets) {
				if (threat.Value.lastDetected + ptime < Time.time) {
					if (threat.Value.threatManager != null && threat.Value.target != null) {
						threat.Value.threatManager.RemoveThreat(threat.Value.target.gameObject, threat.Value.threat);
					}
					removed.Add(threat.Key);
				}
			}
			for (int ii = 0; ii < removed.Count; ii++) {
				proximityTargets.Remove(removed[ii]);
			}
		}

		// Appends per-field results to the base results; each string must match a field name
		// exactly as it is declared.
		public override List<ValidationResult> Validate()
		{
			var rVal = base.Validate();
			rVal.AddRange(ValidateField("target"));
			rVal.AddRange(ValidateField("baseThreatMod"));
			rVal.AddRange(ValidateField("checkFrequency"));
			rVal.AddRange(ValidateField("layerMask"));
			rVal.AddRange(ValidateField("threatenedAtLevel"));
			rVal.AddRange(ValidateField("attackAtLevel"));
			rVal.AddRange(ValidateField("fleeAtLevel"));
			rVal.AddRange(ValidateField("enableVision"));
			rVal.AddRange(ValidateField("visionRange"));
			rVal.AddRange(ValidateField("fieldOfView"));
			rVal.AddRange(ValidateField("visionThreatMod"));
			rVal.AddRange(ValidateField("visualThreatFadeTime"));
			rVal.AddRange(ValidateField("enableHearing"));
			rVal.AddRange(ValidateField("hearingRange"));
			rVal.AddRange(ValidateField("hearingThreatMod"));
			rVal.AddRange(ValidateField("hearingThreatFadeTime"));
			rVal.AddRange(ValidateField("enableProximity"));
			rVal.AddRange(ValidateField("proximityRange"));
			rVal.AddRange(ValidateField("proximityThreatMod"));
			rVal.AddRange(ValidateField("proximityThreatFadeTime"));
			rVal.AddRange(ValidateField("defaultStateName"));
			rVal.AddRange(ValidateField("threatenStateName"));
			rVal.AddRange(ValidateField("attackStateName"));
			rVal.AddRange(ValidateField("fleeStateName"));
			return rVal;
		}
	}
	

	/// <summary>
	/// Record of one sense's contribution for one threat manager and member pair: threat is the
	/// amount currently added to that manager, and lastDetected is the Time.time of the last
	/// refresh, which RemoveTargets checks.
	/// </summary>
	class SensedTarget
	{
		public ThreatManager threatManager;
		public float threat;
		public FactionManager target;
		public float lastDetected;
	}
}
