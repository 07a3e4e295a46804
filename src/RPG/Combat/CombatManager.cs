using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.RPG.Stats;
using EldeVia.CAT.Values;
using EldeVia.RPG.Progression;
using EldeVia.RPG.Loot;
using EldeVia.RPG.Interactions;
using EldeVia.Audio;
using EldeVia.RPG.Inventory;

namespace EldeVia.RPG.Combat {

	/// <summary>
	/// Things that can be in combat.
	/// </summary>
	[CATAllowSubObjects(typeof(CATAction), typeof(CATCondition))]
	public class CombatManager : CATEventManager {

		/// <summary>
		/// The name of the stat to use for health.
		/// </summary>
		[Tooltip("The name of the stat to use for health.")]
		public string healthStatName = "Health";

		/// <summary>
		/// Prefab to use when damage is being applied to this character.
		/// </summary>
		[Tooltip("Prefab to use when damage is being applied to this character.")]
		public DamageApplicationStack damageApplicationStack;

		/// <summary>
		/// The current attack target.
		/// </summary>
		[Tooltip("The current attack target.")]
		public GameObjectValue target;

		/// <summary>
		/// True when the combatant is threatened by another character.
		/// </summary>
		[Tooltip("True when the combatant is threatened by another character.")]
		public BoolValue threatened;

		/// <summary>
		/// True when the combatant is in combat with another character.
		/// </summary>
		[Tooltip("True when the combatant is in combat with another character.")]
		public BoolValue inCombat;

		/// <summary>
		/// If set to true, the combat target will be cleared if it dies.
		/// </summary>
		[Tooltip("If set to true, the combat target will be cleared if it dies.")]
		public BoolValue clearTargetOnItsDeath = new BoolValue(true);

		/// <summary>
		/// Automatically target attacker if no other target is selected.
		/// </summary>
		[Tooltip("Automatically target attacker if no other target is selected.")]
		public BoolValue autotargetAttacker = new BoolValue(true);

		/// <summary>
		/// If set to true, any loot attached to this character will be rolled on death.
		/// </summary>
		[Tooltip("If set to true, any loot attached to this character will be rolled on death.")]
		public BoolValue autoLootOnDeath;

		/// <summary>
		/// The attacker will receive this much experience upon killing this character.
		/// </summary>
		[Tooltip("The attacker will receive this much experience upon killing this character.")]
		public IntegerValue experienceToGrantOnDeath;

		/// <summary>
		/// The amount of experience this character will lose when it dies.
		/// </summary>
		[Tooltip("The amount of experience this character will lose when it dies.")]
		public IntegerValue experienceLossOnDeath;

		/// <summary>
		/// The amount of time without being attacked to officially leave combat.
		/// </summary>
		[Tooltip("The amount of time without being attacked to officially leave combat.")]
		public FloatValue leaveCombatAfter = new FloatValue(10f);


		/// <summary>
		/// The mixer group to use.
		/// </summary>
		[Tooltip("The mixer group to use.")]
		public AudioMixerGroupValue audioMixerGroup;

		/// <summary>
		/// Audio options.
		/// </summary>
		[Tooltip("Audio options.")]
		public AudioSourceOptions audioSourceOptions;

		/// <summary>
		/// The game object to attach sounds to.
		/// </summary>
		[Header("Sound"), Tooltip("The game object to attach sounds to.")]
		public CATarget soundTarget = new CATarget(CATargetType.None);

		/// <summary>
		/// Sounds to play when getting hurt
		/// </summary>
		[Tooltip("Sounds to play when getting hurt")]
		public AudioClipListValue hurtSounds;

		/// <summary>
		/// Value holder.
		/// </summary>
		private ValueHolder valueHolder;

		/// <summary>
		/// Time of last damage received.
		/// </summary>
		private float lastDamage;

		/// <summary>
		/// Gets the last attacker.
		/// </summary>
		/// <value>The last attacker.</value>
		public GameObject LastAttacker { get; set; }

		/// <summary>
		/// True when alive, false when dead.
		/// </summary>
		public bool IsAlive { get; set; }

		/// <summary>
		/// The target death sub.
		/// </summary>
		private EventSubscription targetDeathSub;

		/// <summary>
		/// Start this instance.
		/// </summary>
		protected override void Start() {
			// IsAlive is set to true on start and nothing here sets it back, so a character dies
			// once.
			base.Start();

			IsAlive = true;
			valueHolder = GetComponent<ValueHolder>();
			// Only a warning; RunDamage indexes valueHolder later and cannot work without it.
			if(valueHolder == null) {
				Debug.LogWarning("Combatants must have a Value Holder!", gameObject);
			}
			// Without a stack, ApplyDamage later fails when it reads the Stack.
			if(damageApplicationStack == null) {
				Debug.LogWarning("A Damage Application Stack is required!", gameObject);
				return;
			}
			// The serialized value is a prefab; it is replaced by a per-character instance so each
			// combatant runs its own stack.
			var inst = Instantiate(damageApplicationStack, transform);
			damageApplicationStack = inst.GetComponent<DamageApplicationStack>();
		}

		/// <summary>
		/// Sets the target.
		/// </summary>
		/// <param name="context">Context.</param>
		/// <param name="newTarget">Target.</param>
		public void SetTarget(CATContext context, GameObject newTarget) {
			// Read before the old subscription is dropped, so the setting applies to the new
			// target.
			bool clear = clearTargetOnItsDeath.GetValue(context);

			if(targetDeathSub != null) {
				targetDeathSub.Unsubscribe();
				targetDeathSub = null;
			}

			target.SetValue(context, newTarget);
			FireEvent("OnTargetChanged", newTarget);

			// Clearing on the target's death re-enters SetTarget with null, which also drops this
			// subscription.
			if(clear && newTarget != null) {
				var tcombat = newTarget.GetComponent<CombatManager>();
				if(tcombat != null) {
					targetDeathSub = tcombat.Subscribe("OnDeath", (evt) => {
						SetTarget(context, null);
					});
				}
			}
		}

		/// <summary>
		/// Apply damage.
		/// </summary>
		/// <param name="context">Context.</param>
		/// <param name="source">Source.</param>
		/// <param name="amount">Amount.</param>
		/// <param name="type">Type.</param>
		/// <param name="canMiss">If set to <c>true</c> can miss.</param>
		/// <param name="canDodge">If set to <c>true</c> can dodge.</param>
		/// <param name="canBlock">If set to <c>true</c> can block.</param>
		/// <param name="canReduce">If set to <c>true</c> can reduce.</param>
		/// <param name="attackRangeType">Attack range type.</param>
		public Deferred ApplyDamage(CATContext context, GameObject source, float amount, string type, bool canMiss, bool canDodge, bool canBlock, bool canReduce, int attackRangeType) {
			// Entering combat starts one watcher coroutine; later hits only refresh lastDamage.
			if(!inCombat.GetValue(context)) {
				inCombat.SetValue(context, true);
				FireEvent("OnInCombat", source);
				StartCoroutine(CheckForLeftCombat(context));
			}
			if(!threatened.GetValue(context)) {
				threatened.SetValue(context, true);
				FireEvent("OnThreatened", source);
			}
			// Autotarget only fills an empty target and fires no OnTargetChanged, unlike
			// SetTarget.
			if(autotargetAttacker.GetValue(context) && target.GetValue(context) == null) {
				target.SetValue(context, source);
			}
			lastDamage = Time.time;
			// The scope entries feed the damage stack; its steps may overwrite "damage" and
			// "outputStat" before RunDamage reads them back.
			context.scope["damage"] = new FloatValue(amount);
			context.scope["damageType"] = new StringValue(type);
			context.scope["canMiss"] = new BoolValue(canMiss);
			context.scope["canDodge"] = new BoolValue(canDodge);
			context.scope["canBlock"] = new BoolValue(canBlock);
			context.scope["canReduce"] = new BoolValue(canReduce);
			context.scope["attackRangeType"] = new IntegerValue(attackRangeType);
			context.scope["outputStat"] = new StringValue(healthStatName);
			var list = damageApplicationStack.Stack;
			var def = new Deferred();
			LastAttacker = source;
			StartCoroutine(RunDamage(context, list, def));
			return def;
		}


		/// <summary>
		/// Plays a sound.
		/// </summary>
		/// <param name="context">Context.</param>
		/// <param name="clip">Sound.</param>
		private void PlaySound(CATContext context, AudioClip clip) {
			if(clip == null)
				return;
			var c = Conductor.GetConductor();
			if(c == null)
				return;
			var asvc = c.GetLocalServiceByInterface<IAudioService>();
			if(asvc == null)
				return;
			soundTarget.WithTargets(context, (obj) => {
				asvc.PlayClip(clip, obj, audioMixerGroup.GetValue(context), audioSourceOptions);
			});
			if(soundTarget.type == CATargetType.None) {
				asvc.PlayClip(clip, audioMixerGroup.GetValue(context), audioSourceOptions);
			}
		}

		/// <summary>
		/// Checks for left combat.
		/// </summary>
		/// <returns>The for left combat.</returns>
		/// <param name="context">Context.</param>
		private IEnumerator CheckForLeftCombat(CATContext context) {
			while(inCombat.GetValue(context)) {
				// The delay is re-read each cycle. With 10 s, a hit at 3 s into a wait keeps
				// combat going for one more cycle, since the last hit is newer than 10 s ago.
				float checkDuration = leaveCombatAfter.GetValue(context);
				yield return new WaitForSeconds(checkDuration);
				if(lastDamage < Time.time - checkDuration) {
					inCombat.SetValue(context, false);
					FireEvent("OnLeftCombat", gameObject);
					yield break;
				}
			}
		}

		/// <summary>
		/// Runs the damage.
		/// </summary>
		/// <returns>The damage.</returns>
		/// <param name="toRun">To run.</param>
		private IEnumerator RunDamage(CATContext context, List<CATComponent> toRun, Deferred deferred) {
			Deferred status = null;
			InventoryItem item = null;
			if(context.scope.ContainsKey("Item")) {
				item = context.scope["Item"].GetGenericValue(context) as InventoryItem;
			}
			for(int i = 0; i < toRun.Count; i++) {
				var action = toRun[i] as CATAction;
				var cond = toRun[i] as CATCondition;
				// Both branches run the same steps whatever the previous status was.
				if(status == null) {
					if(action != null) {
						status = action.Run(context);
						yield return status;
					} else if(cond != null) {
						status = cond.Check(context, new List<GameObject>());
						yield return status;
						// A condition that returns false stops the stack, and the caller gets 0
						// with no hit, sound or death.
						if(status.result is bool && !(bool)status.result) {
							deferred.Callback(0f);
							yield break;
						}
					}
				} else {
					if(action != null) {
						status = action.Run(context);
						yield return status;
					} else if(cond != null) {
						status = cond.Check(context, new List<GameObject>());
						yield return status;
						if(status.result is bool && !(bool)status.result) {
							deferred.Callback(0f);
							yield break;
						}
					}
				}
			}
			string outputStat = (string)context.scope["outputStat"].GetGenericValue(context);
			float damage = (float)context.scope["damage"].GetGenericValue(context);
			// A stat that is missing or not a FuelStat skips hit and death, yet the caller still
			// gets the full damage.
			var manager = valueHolder[outputStat] as FuelStat;
			if(manager != null) {
				var newContext = new CATContext(context, gameObject, new List<GameObject>() { context.owner });
				manager.ModifyValue(newContext, -damage);
				// Zero damage, for example after a full block, changes the stat but fires no OnHit
				// and plays no hurt sound.
				if(damage != 0f) {
					FireEvent("OnHit", damage, newContext);
					if(item != null)
						item.FireEvent(InventoryItem.OnAbilityHit, damage, newContext);
					int cou = hurtSounds.Count(context);
					if(cou > 0) {
						// Integer Range excludes the max, so toG runs from 0 to cou - 1.
						int toG = UnityEngine.Random.Range(0, cou);
						PlaySound(context, hurtSounds.GetValue(context)[toG]);
					}
				}
				// The IsAlive check makes death handling run once even when later hits keep health
				// at or below zero.
				if(IsAlive && manager.GetValue(newContext) <= 0f) {
					IsAlive = false;
					FireEvent("OnDeath", manager.GetValue(newContext), newContext);
					if(item != null)
						item.FireEvent(InventoryItem.OnAbilityKill, manager.GetValue(newContext), newContext);
					inCombat.SetValue(context, false);
					FireEvent("OnLeftCombat", context.owner);
					int ex = experienceLossOnDeath.GetValue(context);
					if(ex > 0) {
						var pm = GetComponent<ProgressionManager>();
						if(pm != null) {
							pm.RemoveExperience(newContext, ex);
						}
					}
					// Experience goes to context.owner, the attacker, while the loss above is
					// taken from this character.
					ex = experienceToGrantOnDeath.GetValue(context);
					if(ex > 0) {
						var pm = context.owner.GetComponent<ProgressionManager>();
						if(pm != null) {
							pm.GrantExperience(newContext, ex);
						}
					}
					if(autoLootOnDeath.GetValue(context)) {
						var inter = GetComponent<InteractionManager>();
						if(inter != null) {
							var items = inter.Interactions;
							for(int it = 0; it < items.Count; it++) {
								if(items[it] is LootInteraction) {
									// Only LootInteraction entries are run, with the attacker in
									// newContext.
									items[it].Interact(newContext);
								}
							}
						}
					}
				}
			}
			deferred.Callback(damage);
		}



	}
}
