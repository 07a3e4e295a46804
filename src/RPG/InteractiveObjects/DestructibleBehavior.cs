/*
 * Destroys target objects, either when they die through their combat manager or when the child
 * triggers meet the evaluation requirement. Each destruction can spawn pieces and push them with a
 * force, runs the child actions, grants loot, plays a sound, and finally removes the object. Run
 * counts the targets and registers the death and trigger listeners. Each Destruct call lowers that
 * shared count, and Stop is called once it reaches zero, which releases every listener. The object
 * itself is only destroyed at the end of the loot coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EldeVia.Audio;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.RPG.Combat;
using EldeVia.RPG.Loot;
using UnityEngine;

namespace EldeVia.RPG.InteractiveObjects
{
	/// <summary>
	/// Allows objects to be destroyed and broken up.
	/// </summary>
	[CATegory("Action/RPG/Interactive Objects"), CATAllowSubObjects(typeof(CATAction), typeof(CATrigger)),
	 CATDescription(
		 "Allows a Game Object to be destroyed and broken up into pieces.",
		 "target: the object to be destroyed.",
		 "destructOnDeath: causes the Target to be destroyed when it dies via the Combat System",
		 "destroyedPieces: a list of pieces to spawn when the target is destroyed.",
		 "spawnType: How to spawn the destroyed pieces.",
		 "minRandomPieceCount: The minimum number of random pieces to spawn if set to spawn random pieces.",
		 "maxRandomPieceCount: The maximum number of random pieces to spwan if set to spwan random pieces.",
		 "outwardForce: specifies how much force to give to the spawned pieces",
		 "explosionRadius: if specified, will create an explosive force instead of a normal force",
		 "explosionPosition: The position to center the explosion on.",
		 "lootTable: The loot table to use.",
		 "minimumRollCount: The minimum number of items off the loot table to grant.",
		 "maximumRollCount: The maximum number of items off the loot table to grant.",

		 "evaluationRequirement: How many triggers must fire in order for destruction to be triggered.",

		 "soundTarget: The game object to attach sounds to.",
		 "audioMixerGroup: The mixer group to use.",
		 "destructSound: Sound to play when destructing"
	 )]
	public class DestructibleBehavior : CATAction
	{
		[Tooltip("the object to be destroyed")] public CATarget target;

		[Tooltip("causes the Target to be destroyed when it dies via the Combat System")] public BoolValue destructOnDeath;

		[Tooltip("a list of pieces to spawn when the Target is destroyed")] public GameObjectListValue destroyedPieces;

		[Tooltip("How to spawn the destroyed pieces.")] public DestructionSpawnType spawnType;

		[Tooltip("The minimum number of random pieces to spawn if set to spawn random pieces.")] public IntegerValue minRandomPieceCount;

		[Tooltip("The maximum number of random pieces to spwan if set to spwan random pieces.")] public IntegerValue maxRandomPieceCount;

		[Tooltip("specifies how much force to give to the spawned pieces")] public FloatValue outwardForce;

		[Tooltip("if specified, will create an explosive force instead of a normal force")] public FloatValue explosionRadius;

		[Tooltip("The position to center the explosion on.")] public CATargetPosition explosionPosition;

		[Header("Loot"), Tooltip("The loot table to use.")] public WeightedLootTableValue lootTable;

		[Tooltip("The minimum number of items off the loot table to grant.")] public IntegerValue minimumRollCount;

		[Tooltip("The maximum number of items off the loot table to grant.")] public IntegerValue maximumRollCount;

		[Tooltip("How many triggers must fire in order for destruction to be triggered.")] public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

		[Header("Sound"), Tooltip("The game object to attach sounds to.")] public CATarget soundTarget = new CATarget(CATargetType.None);
		[Tooltip("The mixer group to use.")] public AudioMixerGroupValue audioMixerGroup;
		[Tooltip("Sound to play when destructing")] public AudioClipValue destructSound;

		/// <summary>
		/// Death subscriptions made in Run, kept so Stop can unsubscribe them.
		/// </summary>
		private List<EventSubscription> subs;
		/// <summary>
		/// Set by Run to one per resolved target and lowered by every Destruct call, including
		/// calls from DestroyAll, which never calls Stop itself.
		/// </summary>
		private int remainingTargets;
		/// <summary>
		/// Most recently spawned piece from any Destruct call; it is not cleared, so it can still
		/// hold a piece from an earlier destruction.
		/// </summary>
		private GameObject lastPiece;

		public override bool IsContinuous
		{
			get { return false; }
		}

		/// <summary>
		/// Both lists are rebuilt from the child objects on each access, so Stop gets the same
		/// triggers again that Run started.
		/// </summary>
		public List<CATAction> Actions => FilterChildren<CATAction>(callStack: false);
		public List<CATrigger> Triggers => FilterChildren<CATrigger>(callStack: false);

		public override Deferred Run(CATContext context)
		{
			// A second Run while already running passes straight to the base class without
			// resetting the count or registering listeners again.
			if (IsRunning) return base.Run(context);
			var b = base.Run(context);

			remainingTargets = 0;
			subs = new List<EventSubscription>();
			target.WithTargets(context, (GameObject obj) =>
			{
				var cm = obj.GetComponent<CombatManager>();
				// The count rises before the combat manager check, so targets without one still
				// count and can only be brought down by triggers or DestroyAll.
				remainingTargets++;
				if (cm == null) return;
				if (destructOnDeath.GetValue(context))
				{
					subs.Add(cm.Subscribe("OnDeath", evt =>
					{
						Destruct(context, obj);
						// remainingTargets counts every target, and every Destruct
						// call lowers it, so the action stops once each counted target has been
						// destroyed, whether by death or by a trigger.
						if (remainingTargets <= 0) Stop();
					}));
				}
			});


			var trigs = Triggers;
			for (var i = 0; i < trigs.Count; i++)
			{
				trigs[i].StartListening(context, (CATrigger.TriggerCallback)((tr, state, targets) =>
				{
					// Whichever trigger fired, the Triggered state of every trigger is counted,
					// and that count plus the total goes to the evaluation requirement.
					var count = trigs.Count;
					var activeCount = 0;
					for (var j = 0; j < trigs.Count; j++)
					{
						if (trigs[j].Triggered) activeCount++;
					}

					var val = EvaluationUtilities.Evaluate(evaluationRequirement, activeCount, count);
					if (val)
					{
						var ourTargets = target.GetTargets(context);
						var hit = 0;
						for (var j = 0; j < targets.Count; j++)
						{
							// Only objects reported by the trigger that are also this action's
							// targets are destroyed here.
							if (ourTargets.Contains(targets[j]))
							{
								Destruct(context, targets[j]);
								hit++;
							}
						}

						// If none of the reported objects are targets, every target is destroyed
						// instead.
						if (hit == 0)
						{
							for (int j = 0; j < ourTargets.Count; j++)
							{
								Destruct(context, ourTargets[j]);
							}
						}

						if (remainingTargets <= 0) Stop();
					}
				}));
			}

			return b;
		}

		public override bool Stop()
		{
			if (!IsRunning) return base.Stop();
			// Subscriptions and trigger listeners are released here so neither OnDeath handlers
			// nor triggers can call Destruct after the action has stopped.
			for (int i = 0; i < subs.Count; i++)
			{
				subs[i].Unsubscribe();
			}

			// Safe to clear here because a later Stop call returns at the IsRunning check before
			// touching subs.
			subs = null;
			var trigs = Triggers;
			for (int i = 0; i < trigs.Count; i++)
			{
				trigs[i].StopListening();
			}

			return base.Stop();
		}

		public void DestroyAll(CATContext context)
		{
			// Destroys every resolved target immediately, ignoring triggers and the evaluation
			// requirement.
			target.WithTargets(context, (obj) => { Destruct(context, obj); });
		}

		void Destruct(CATContext context, GameObject obj)
		{
			remainingTargets--;
			switch (spawnType)
			{
				case DestructionSpawnType.None:
					break;
				case DestructionSpawnType.AllPieces:
					var list = destroyedPieces.GetValue(context);
					for (int i = 0; i < list.Count; i++)
					{
						SpawnPiece(context, list[i], obj.transform.position);
					}

					break;
				case DestructionSpawnType.RandomPieces:
					var list2 = destroyedPieces.GetValue(context);
					// The integer Random.Range excludes its maximum, so min 2 and max 5 gives 2, 3
					// or 4 pieces, and equal values give exactly that count.
					var z = UnityEngine.Random.Range(minRandomPieceCount.GetValue(context), maxRandomPieceCount.GetValue(context));
					for (int i = 0; i < z; i++)
					{
						// Each piece picks its prefab on its own, so the same prefab can appear
						// several times.
						var prefab = list2[UnityEngine.Random.Range(0, list2.Count)];
						SpawnPiece(context, prefab, obj.transform.position);
					}

					break;
			}

			// Loot and removal of obj wait until the deferred from running the child actions calls
			// back, and the coroutine runs on this component.
			RunActions(Actions, context).AddCallback((res, p) =>
			{
				StartCoroutine(GrantLoot(context, obj));
				return res;
			});
			var cond = Conductor.GetConductor();
			if (cond != null && destructSound.GetValue(context) != null)
			{
				var asvc = cond.GetLocalServiceByInterface<IAudioService>();
				if (asvc != null)
				{
					// The sound target is resolved in a context built from lastPiece, which is
					// null until some piece has spawned.
					var ncontext = new CATContext(context, lastPiece);
					soundTarget.WithTargets(ncontext,
						obj2 =>
						{
							asvc.PlayClip(destructSound.GetValue(context), obj2, audioMixerGroup.GetValue(context));
						});
				}
			}
		}

		void SpawnPiece(CATContext context, GameObject prefab, Vector3 position)
		{
			var piece = GameObject.Instantiate(prefab);
			lastPiece = piece;
			piece.transform.position = position;
			// Every piece gets a random rotation so that repeated pieces do not line up.
			piece.transform.rotation = UnityEngine.Random.rotation;

			var force = outwardForce.GetValue(context);

			// A force of zero or less spawns the pieces at rest.
			if (force > 0)
			{
				var eRadius = explosionRadius.GetValue(context);
				var eCenter = explosionPosition.FirstPosition(context);
				var rb = piece.GetComponent<Rigidbody>();
				if (rb != null)
				{
					if (eRadius <= 0)
					{
						// onUnitSphere has unit length, so each piece gets exactly the configured
						// force in a random direction.
						rb.AddForce(UnityEngine.Random.onUnitSphere * force);
					}
					else
					{
						// Unity scales an explosion force by the piece's distance from eCenter
						// within eRadius.
						rb.AddExplosionForce(force, eCenter, eRadius);
					}
				}

				var rb2 = piece.GetComponent<Rigidbody2D>();
				if (rb2 != null)
				{
					if (eRadius <= 0)
					{
						// insideUnitCircle returns a vector of length up to one, so 2D pieces get
						// anywhere from zero up to the full force.
						rb2.AddForce(UnityEngine.Random.insideUnitCircle * force);
					}
					else
					{
						// Rigidbody2D has no explosion force, so the piece is pushed along the
						// direction from the explosion centre to its spawn point, applied at
						// that centre.
						rb2.AddForceAtPosition((position - eCenter).normalized * force,eCenter);
					}
				}
			}
		}

		protected IEnumerator GrantLoot(CATContext context, GameObject obj)
		{
			var t = lootTable.GetValue(context);
			if (t != null)
			{
				var minRoll = minimumRollCount.GetValue(context);
				var maxRoll = maximumRollCount.GetValue(context);
				// Random.Range excludes its maximum, so this keeps at least one possible roll
				// count: min 2 and max 2 becomes max 3 and always rolls 2, while min 1 and max 4
				// rolls 1 to 3.
				if (maxRoll < minRoll + 1) maxRoll = minRoll + 1;
				var dfrd = t.RollLoot(context, UnityEngine.Random.Range(minRoll, maxRoll));
				// The coroutine waits here until the loot table has finished rolling.
				yield return dfrd;
				var loot = dfrd.result as List<LootTableItem>;
				var dlist = new List<Deferred>();
				for (int i = 0; i < loot.Count; i++)
				{
					dlist.Add(loot[i].Grant(context));
				}

				// Waits for every grant to finish before the object is removed.
				yield return Deferred.GatherResults(dlist);
			}

			// Runs whether or not a loot table is set, so the target is always removed at the end
			// of the coroutine.
			GameObject.Destroy(obj);
		}

		public override List<ValidationResult> Validate()
		{
			// Collects the base results, then adds the check for each listed field in turn.
			var list = base.Validate();
			list.AddRange(ValidateField(nameof(target)));
			list.AddRange(ValidateField(nameof(destructOnDeath)));
			list.AddRange(ValidateField(nameof(destroyedPieces)));
			list.AddRange(ValidateField(nameof(minRandomPieceCount)));
			list.AddRange(ValidateField(nameof(maxRandomPieceCount)));
			list.AddRange(ValidateField(nameof(outwardForce)));
			list.AddRange(ValidateField(nameof(explosionRadius)));
			list.AddRange(ValidateField(nameof(explosionPosition)));
			list.AddRange(ValidateField(nameof(lootTable)));
			list.AddRange(ValidateField(nameof(minimumRollCount)));
			list.AddRange(ValidateField(nameof(maximumRollCount)));
			list.AddRange(ValidateField(nameof(soundTarget)));
			list.AddRange(ValidateField(nameof(audioMixerGroup)));
			list.AddRange(ValidateField(nameof(destructSound)));

			return list;
		}
	}
}
