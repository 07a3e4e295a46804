using System.Collections.Generic;
using System;
using UnityEngine;
using EldeVia.CAT.Values;
using EldeVia.CAT;

using EldeVia.RPG.Inventory;

namespace EldeVia.RPG.Abilities
{
	[System.Serializable]
	public class AbilityValue : CATValue<Ability>
	{
		public AbilityValue() : base()
		{
			// Default ctor for serialization.
		}

		public AbilityValue(Ability val) : base(val)
		{
			// Just set the value.
		}
	}

	[CATAllowSubObjects(typeof(CATCondition), typeof(EffectGroup), typeof(State), typeof(WarmupStage), typeof(ReleaseStage), typeof(CooldownStage))]
	[CATegory("RPG/Abilities", 0, 1)]
	public class Ability : CATComponent
	{
		[Tooltip("The name of the ability.")]
		public LocalizedValue abilityName;
		[Tooltip("The description of the ability.")]
		public LocalizedValue description;
		[Tooltip("The type of the ability.")]
		public AbilityType abilityType;
		[Tooltip("The minimum range the ability can be used at.")]
		public FloatValue minRange;
		[Tooltip("The maximum range the ability can be used at.")]
		public FloatValue maxRange;
		[Tooltip("An icon for the ability.")]
		public SpriteValue icon;
		[Tooltip("Use the item in the specified equip slot if it exists.")]
		public StringValue useItemInEquipSlotNamed;

		[Tooltip("Fuel costs for this ability.")]
		public List<FuelCost> fuelCosts;

		[Tooltip("Whether the ability triggers global cooldown or not.")]
		public BoolValue triggersGlobalCooldown = new BoolValue(true);

		public CastFailureType LastFailure { get; set; }

		private WarmupStage warmup;
		private ReleaseStage release;
		private CooldownStage cooldown;

		public List<EffectGroup> EffectGroups
		{
			get
			{
				if (release == null) return new List<EffectGroup>();
				return release.FilterChildren<EffectGroup>();
			}
		}
		private CATContext context;

		private Deferred castDeferred; // The deferred for the current cast.
		public bool IsCasting { get { return castDeferred != null; } }

		/// <summary>
		/// Needs the three stage children that OnValidate creates. A missing child makes this
		/// throw. Found on Awake, so that a manager can cast it straight after Instantiate.
		/// </summary>
		private void Awake()
		{
			warmup = transform.Find("WarmupStage").GetComponent<WarmupStage>();
			release = transform.Find("ReleaseStage").GetComponent<ReleaseStage>();
			cooldown = transform.Find("CooldownStage").GetComponent<CooldownStage>();
		}

		/// <summary>
		/// While a cast is running, a second call returns the same Deferred and does not start
		/// another cast, nor change its context.
		/// </summary>
		public Deferred Cast(CATContext context_)
		{
			if (IsCasting) return castDeferred;
			context = context_;
			Deferred returnDfrd = new Deferred();
			castDeferred = returnDfrd;

			LastFailure = CastFailureType.None;

			// Check the Can Cast deferred
			StartCoroutine(DoCast());

			return returnDfrd;
		}

		System.Collections.IEnumerator DoCast()
		{
			Deferred dfrd = CanCastInternal(context);
			yield return dfrd;
			// The result of CanCastInternal must be a bool, otherwise this cast throws. On failure
			// castDeferred is cleared before Callback, so callbacks see IsCasting as false.
			if (!((bool)dfrd.result))
			{
				dfrd = castDeferred;
				castDeferred = null;
				dfrd.Callback(false);
				yield break;
			}

			// The cast runs on a copy of the context, so the scope entries added below do not leak
			// into the caller's context.
			context = new CATContext(context);
			context.scope["Ability"] = new AbilityValue(this);

			// Use the item at the specified equip slot if it exists.
			string slotName = useItemInEquipSlotNamed.GetValue(context);
			if (slotName != string.Empty)
			{
				// The next line has GetComponentInParent to make sure the owner of
				// the ability has valid inventory.
				InventoryManager mgr = GetComponentInParent<InventoryManager>();
				EquipSlot es = mgr.GetSlotByName(slotName);
				if (es != null && es.Item != null)
				{
					context.scope["Item"] = new InventoryItemValue(es.Item);
					es.Item.FireEvent("OnUsedByAbility", this);
				}
			}

			// Execute warmup phase.
			yield return warmup.Run(context);
			// Cancel during warmup clears castDeferred. Stopping here means fuel is never charged
			// for a cancelled cast.
			if (!IsCasting) yield break;
			// Charge any costs the ability has.
			ChargeFuelCosts();
			// Execute release
			yield return release.Run(context);
			context.scope["Ability"] = new AbilityValue(this);

			// Execute cooldown.
			yield return cooldown.Run(context);
			if (!IsCasting) yield break;
			dfrd = castDeferred;
			castDeferred = null;
			dfrd.Callback(true);
		}

		private void ChargeFuelCosts()
		{
			for (int i = 0; i < fuelCosts.Count; ++i)
			{
				fuelCosts[i].Apply(context);
			}
		}

		/// <summary>
		/// LastFailure is only recorded while a cast is in progress. A plain CanCast query never
		/// has IsCasting true when it gets here.
		/// </summary>
		private bool CheckFuelCosts(CATContext context_)
		{
			for (int i = 0; i < fuelCosts.Count; ++i)
			{
				if (!fuelCosts[i].CanPay(context_))
				{
					if (IsCasting)
					{
						LastFailure = CastFailureType.InsufficientFuel;
					}
					return false;
				}
			}

			return true;
		}

		public bool CheckRange(CATContext context, GameObject caster, GameObject target)
		{
			// Check to make sure the target isn't the caster and is in range.
			if (target == null || caster == null) return false;
			float min = minRange.GetValue(context);
			float max = maxRange.GetValue(context);
			float mag = (caster.transform.position - target.transform.position).magnitude;
			// Both bounds are inclusive. With min 0 and max 5, a target at exactly 5 is in range.
			if (mag < min || mag > max) return false;
			return true;
		}

		public void Cancel()
		{
			if (!IsCasting) return;
			Deferred tmp = castDeferred;
			castDeferred = null;
			tmp.Callback(false);
		}

		/// <summary>
		/// Refuses the cast while this ability, or any ability under the same manager, is casting.
		/// Otherwise it falls through to the condition checks.
		/// </summary>
		public Deferred CanCast(CATContext context)
		{
			// Start by seeing if we're already casting, before we do anything.
			if (IsCasting)
			{
				return Deferred.Succeed(false);
			}

			// Check to see if anything else is casting like this one could be.
			AbilityManager mgr = GetComponentInParent<AbilityManager>();
			if (mgr != null && mgr.Casting)
			{
				return Deferred.Succeed(false);
			}

			// Everything checks out. Now see if all of the conditions are met and there's a
			// valid target.
			return CanCastInternal(context);
		}

		/// <summary>
		/// Resolves true only when fuel can be paid, at least one effect group has targets, and
		/// every CATCondition child passes. With no effect groups the target check resolves false.
		/// </summary>
		public Deferred CanCastInternal(CATContext context)
		{
			CATContext newContext = new CATContext(context);
			newContext.scope["Ability"] = new AbilityValue(this);

			if (!CheckFuelCosts(newContext))
			{
				return Deferred.Succeed(false);
			}
			//Check that there are targets:
			List<EffectGroup> egs = EffectGroups;
			List<Deferred> dlist = new List<Deferred>();
			List<Deferred> tdlist = new List<Deferred>();
			for (int i = 0; i < egs.Count; i++)
			{
				tdlist.Add(egs[i].HasTargets(newContext));
			}

			dlist.Add(Deferred.GatherResults(tdlist).AddCallback((res, p) =>
			{
				List<object> rets = res as List<object>;
				for (int i = 0; i < rets.Count; ++i)
				{
					if ((bool)rets[i])
					{
						return true;
					}
				}

				LastFailure = CastFailureType.NoTargets;
				return false;
			}));


			List<GameObject> newTargets = new List<GameObject>();
			// The lambda returns false, so FilterChildren is used only to visit each condition and
			// collects nothing.
			this.FilterChildren<CATCondition>((CATCondition arg) =>
			{
				dlist.Add(arg.Check(newContext, newTargets).
					AddCallback((res, p) =>
					{
						if (!((bool)res))
						{
							LastFailure = CastFailureType.FailedCastCondition;
						}
						return res;
					}));
				return false;
			});

			if (dlist.Count == 0)
			{
				return Deferred.Succeed(true);
			}

			return Deferred.GatherResults(dlist).AddCallback((object result, object[] args) =>
			{
				List<object> deferredResults = result as List<object>;
				// Converting to a bool doesn't work, so this takes care of it.
				for (int j = 0; j < deferredResults.Count; ++j)
				{
					if (!((bool)deferredResults[j]))
					{
						return false;
					}
				}

				return true;
			});

		}
		/// <summary>
		/// Creates any missing stage child or stage component in the editor, so that Start can find
		/// all three.
		/// </summary>
		protected virtual void OnValidate()
		{
			Transform warm, rel, cool;
			warm = null;
			warm = transform.Find("WarmupStage");
			GameObject gm = null;

			if (warm == null)
			{
				gm = new GameObject("WarmupStage", new Type[] { typeof(WarmupStage) });
				gm.transform.parent = transform;
			}
			else if (warm.GetComponent<WarmupStage>() == null)
			{
				warm.gameObject.AddComponent<WarmupStage>();
			}

			rel = transform.Find("ReleaseStage");
			if (rel == null)
			{
				gm = new GameObject("ReleaseStage", new Type[] { typeof(ReleaseStage) });
				gm.transform.parent = transform;
			}
			else if (rel.GetComponent<ReleaseStage>() == null)
			{
				rel.gameObject.AddComponent<ReleaseStage>();
			}


			cool = transform.Find("CooldownStage");
			if (cool == null)
			{
				gm = new GameObject("CooldownStage", new Type[] { typeof(CooldownStage) });
				gm.transform.parent = transform;
			}
			else if (cool.GetComponent<CooldownStage>() == null)
			{
				cool.gameObject.AddComponent<CooldownStage>();
			}
		}



	}
}
