/*
 * Holds a character's abilities as child Ability objects and lets only one of them run at a time
 * through Cast. Cast sets Casting, hands the cast to Ability.Cast and clears the flag in a
 * callback on that Deferred. abilityNames is the persisted list of bundle references. GrantAbility
 * and RemoveAbility edit it and call QueueSave, which batches writes into one delayed Save. At
 * Start, abilities are either rebuilt by Load once the conductor initializes, or instantiated
 * straight from abilityNames through the ability service.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;

using EldeVia.RPG.Inventory;
using EldeVia.RPG.Stats;
using EldeVia.Storage;
using EldeVia.AssetBundles;

namespace EldeVia.RPG.Abilities
{
	public class AbilityManager : CATEventManager, IStorable
	{
		/// <summary>
		/// Bundle references of granted abilities. GetState saves this list and Start and Load
		/// instantiate from it, while the live children are found through Abilities, so the two can
		/// differ until the lookups resolve.
		/// </summary>
		public List<BundledItemReference> abilityNames;
		public StringValue attackAbility;

		public FloatValue globalCooldown;

		/// <summary>
		/// True from when Cast accepts an ability until the callback on that ability's Deferred
		/// runs. While it is set, Cast refuses every ability here and Ability.CanCast reports
		/// false.
		/// </summary>
		public bool Casting { get; private set; }
		public List<Ability> Abilities
		{
			get
			{
				return FilterChildren<Ability>();
			}
		}
		public List<GameObject> BindableAbilities
		{
			get
			{
				List<Ability> abilities = Abilities;
				List<GameObject> ret = new List<GameObject>();
				for (int i = 0; i < abilities.Count; ++i)
				{
					ret.Add(abilities[i].gameObject);
				}

				return ret;
			}
		}

		/// <summary>
		/// Compares GameObject names exactly and returns the first match in Abilities, or null when
		/// none matches.
		/// </summary>
		public Ability GetAbility(string abilityName)
		{
			List<Ability> abilities = Abilities;

			for (int i = 0; i < abilities.Count; ++i)
			{
				if (abilities[i].name == abilityName)
				{
					return abilities[i];
				}
			}

			return null;
		}

		public Ability GetAttackAbility(CATContext context)
		{
			return GetAbility(attackAbility.GetValue(context));
		}

		public Deferred Cast(CATContext context, Ability ability, List<GameObject> targets)
		{
			CATContext newContext = new CATContext(context, this.gameObject, targets);
			// Refused, as CanCast refuses it, while this or another of its abilities is casting or
			// cooling down.
			if (Casting || ability.IsCasting)
			{
				ability.LastFailure = CastFailureType.AlreadyCasting;
				FireEvent("OnCastFailed", ability);
				return Deferred.Succeed(false);
			}
			// Indicate we've started casting.
			Casting = true;
			FireEvent("OnCast", ability);
			// The callback gets the Ability's true or false result, fires OnCastFailed on false,
			// clears Casting and passes the same bool on, so callers of this Deferred see what the
			// ability reported.
			return ability.Cast(newContext).AddBoth((res, p) =>
			{
				if ((bool)res == false)
				{
					FireEvent("OnCastFailed", ability);
				}
				Casting = false;
				return res;
			});
		}

		public Deferred StartGlobalCooldown(CATContext context)
		{
			Deferred dfrd = new Deferred();
			StartCoroutine(DoGlobalCooldown(context, dfrd));
			return dfrd;
		}

		/// <summary>
		/// globalCooldown is read once when the wait starts. Like any coroutine, this stops if the
		/// object is destroyed or deactivated, and the Deferred then never resolves.
		/// </summary>
		System.Collections.IEnumerator DoGlobalCooldown(CATContext context, Deferred dfrd)
		{
			FireEvent("GlobalCooldownStarted", null);
			yield return new WaitForSeconds(globalCooldown.GetValue(context));
			FireEvent("GlobalCooldownFinished", null);
			dfrd.Callback(true);
		}

		public void GrantAbility(Ability ability, string bundleName)
		{
			Ability newAbility = Instantiate(ability, transform);
			// Instantiate appends (Clone) to the name; restoring the prefab name keeps GetAbility
			// and RemoveAbility matching by asset name.
			newAbility.name = ability.name;
			
			abilityNames.Add(new BundledItemReference() { assetName = ability.name, assetBundleName = bundleName });
			QueueSave();
			FireEvent("OnAbilitiesChanged", null);
			// Instantiate has already run the clone's Awake, so its stage children are found
			// before this Cast. Passives go straight to Ability.Cast and do not set Casting.
			if (newAbility.abilityType == AbilityType.Passive)
			{
				newAbility.Cast(new CATContext(this.gameObject));
			}
		}

		public Deferred GrantAbility(BundledItemReference abilityName)
		{
			Conductor conductor = Conductor.GetConductor();
			if (conductor == null)
			{
				return Deferred.Fail(new System.Exception("A conductor is required!"));
			}

			IAbilityService abilityService = conductor.GetLocalServiceByInterface<IAbilityService>();
			if (abilityService == null)
			{
				return Deferred.Fail(new System.Exception("An Ability Service is required!"));
			}

			// Resolves with whatever the service returned. A result that is not an Ability only
			// logs a warning and leaves abilityNames untouched.
			return abilityService.GetAbility(abilityName).AddCallback((res, p) =>
			{
				Ability ability = res as Ability;
				if (ability == null)
				{
					Debug.LogWarning("Unknown ability " + abilityName);
					return res;
				}

				GrantAbility(ability, abilityName.assetBundleName);
				return res;
			});
		}

		public BundledItemReference RemoveAbility(string abilityName)
		{
			Ability ability = GetAbility(abilityName);
			BundledItemReference ret = null;
			if (ability != null)
			{
				// Destroy takes effect after the current frame's update, so the ability object
				// still exists when OnAbilitiesChanged fires below.
				Destroy(ability.gameObject);
			}

			// Removes only the first matching reference and returns it, or null. The save and the
			// event happen even when nothing matched.
			for (int i = 0; i < abilityNames.Count; ++i)
			{
				if (abilityNames[i].assetName == abilityName)
				{
					ret = abilityNames[i];
					abilityNames.RemoveAt(i);
					break;
				}
			}

			QueueSave();
			FireEvent("OnAbilitiesChanged", null);
			return ret;
		}

		/// <summary>
		/// With storage on, abilities are rebuilt by Load after the conductor initializes. With
		/// storage off, they are built from the serialized abilityNames list, and passives are cast
		/// as they are built.
		/// </summary>
		protected override void Start()
		{
			base.Start();
			
			if(storageLevel != StorageLevel.None )
			{
				Conductor conductor = Conductor.GetConductor();
				if(conductor != null)
				{
					conductor.CallOnInitialized(delegate (Conductor c)
					{
						Load();
					});
				}
			}
			else
			{
				Conductor conductor = Conductor.GetConductor();
				if (conductor == null)
				{
					Debug.LogError("No conductor when setting ability state.");
					return;
				}

				IAbilityService as_ = conductor.GetLocalServiceByInterface<IAbilityService>();

				if (as_ == null)
				{
					Debug.LogError("No ability service when setting ability state.");
					return;
				}

				List<Deferred> dfrds = new List<Deferred>();
				for (int i = 0; i < abilityNames.Count; ++i)
				{
					BundledItemReference abilityRef = abilityNames[i];
					dfrds.Add(as_.GetAbility(abilityRef).AddCallback((res, p) =>
					{
						Ability a = res as Ability;
						if (a == null)
						{
							Debug.LogWarning("Ability not found " + abilityRef);
							return res;
						}

						// Children are created as each lookup resolves, so when some lookups are
						// downloads their order can differ from abilityNames.
						Ability newAbility = Instantiate(a, transform);
						newAbility.name = a.name;
						if (newAbility.abilityType == AbilityType.Passive)
						{
							newAbility.Cast(new CATContext(this.gameObject));
						}

						return res;
					}));
				}

				// Fires once after every lookup has reported, failed ones included. With an empty
				// list it fires at once.
				Deferred.GatherResults(dfrds).AddCallback((res, p) =>
				{
					FireEvent("OnAbilitiesChanged", null);
					return res;
				});
			}
		}

		public string GetTypeName(IStorageService service)
        {
			return GetType().Name;
        }

		/// <summary>
		/// Appended to the generic storage keys in Load to pick this manager's record, and saved
		/// under the storageKey entry.
		/// </summary>
		public string storageKey;
		public StorageLevel storageLevel;
		private DelayedCall queuedSaveCall;

		public List<string> GetStorageKeys(IStorageService service)
		{
			List<string> ret = StorageUtilities.GetGenericStorageKeys(storageLevel);
			ret.Add("storageKey");
			return ret;
		}

		public Dictionary<string, object> GetState(IStorageService service)
		{
			Dictionary<string, object> state = new Dictionary<string, object>();
			// Hand off the storage keys to the service.
			StorageUtilities.AddGenericStorageKeys(storageLevel, state);
			state.Add("storageKey", storageKey);

			// Two parallel lists paired by index: references (Fireball, bundleA) and (Heal,
			// bundleB) become abilities [Fireball, Heal] and abilityBundles [bundleA, bundleB].
			List<string> abilities = new List<string>();
			state["abilities"] = abilities;
			List<string> abilityBundles = new List<string>();
			state["abilityBundles"] = abilityBundles;
			for (int i = 0; i < abilityNames.Count; ++i)
			{
				abilities.Add(abilityNames[i].assetName);
				abilityBundles.Add(abilityNames[i].assetBundleName);
			}
			
			return state;
		}

		public void SetState(IStorageService service, Dictionary<string, object> state)
		{
			storageKey = (string)state["storageKey"];

			// Replaces abilityNames wholesale and instantiates nothing. The bundles must be at
			// least as long as the entries, since the two are paired by index.
			abilityNames = new List<BundledItemReference>();
			string[] entries = state["abilities"] as string[];
			string[] bundles = state["abilityBundles"] as string[];
			for (int i = 0; i < entries.Length; ++i)
			{
				abilityNames.Add(new BundledItemReference() { assetName = entries[i], assetBundleName = bundles[i] });
			}
		}

		/// <summary>
		/// At most one save is pending: calls within the 0.5 second window are dropped, so several
		/// grants or removals in a row produce one Save.
		/// </summary>
		public void QueueSave()
		{
			if (storageLevel == StorageLevel.None)
			{
				return;
			}

			if(queuedSaveCall != null)
			{
				return;
			}

			Conductor conductor = Conductor.GetConductor();
			if (conductor == null)
			{
				return;
			}

			queuedSaveCall = conductor.CallLater((object[] param) =>
			{
				if(queuedSaveCall == null)
				{
					// It's been cancelled - ignore this.
					return;
				}
				Save();
			}, 0.5f);
		}

		public Deferred Save()
		{
			if (storageLevel == StorageLevel.None)
			{
				return Deferred.Succeed(true);
			}

			if(queuedSaveCall != null)
			{
				queuedSaveCall.Cancel();
				queuedSaveCall = null;
			}

			Conductor conductor = Conductor.GetConductor();
			if(conductor == null)
			{
				return Deferred.Fail(new System.Exception("No conductor."));
			}

			IStorageService storageService = conductor.GetLocalServiceByInterface<IStorageService>();
			if(storageService == null)
			{
				return Deferred.Fail(new System.Exception("No storage service."));
			}

			Deferred dfrd = storageService.Save(this);
			return dfrd;
		}

		public Deferred Load()
		{
			if(storageLevel == StorageLevel.None)
			{
				return Deferred.Succeed(true);
			}

			Conductor conductor = Conductor.GetConductor();
			if (conductor == null)
			{
				return Deferred.Fail(new System.Exception("No conductor."));
			}

			IStorageService storageService = conductor.GetLocalServiceByInterface<IStorageService>();
			if (storageService == null)
			{
				return Deferred.Fail(new System.Exception("No storage service."));
			}

			// The lookup keys are the generic keys followed by this manager's storageKey value.
			List<string> keys = StorageUtilities.GenerateGenericStorageKeys(storageLevel);
			keys.Add(storageKey);
			return storageService.Load<AbilityManager>(keys, gameObject).AddCallback((res, o) =>
			{
				// There is no service to use for this - manually retrieve the abilities
				Conductor currentConductor = Conductor.GetConductor();
				if (currentConductor == null)
				{
					Debug.LogError("No conductor when setting ability state.");
					return res;
				}

				IAbilityService as_ = currentConductor.GetLocalServiceByInterface<IAbilityService>();

				if (as_ == null)
				{
					Debug.LogError("No ability service when setting ability state.");
					return res;
				}

				List<Deferred> dfrds = new List<Deferred>();
				// Reads abilityNames as it stands when the load resolves, and builds children from
				// it as Start does.
				for (int i = 0; i < abilityNames.Count; ++i)
				{
					BundledItemReference abilityRef = abilityNames[i];
					dfrds.Add(as_.GetAbility(abilityRef).AddCallback((res2, p) =>
					{
						Ability a = res2 as Ability;
						if (a == null)
						{
							Debug.LogWarning("Ability not found " + abilityRef);
							return res;
						}

						Ability newAbility = Instantiate(a, transform);
						newAbility.name = a.name;
						if(newAbility.abilityType == AbilityType.Passive)
						{
							newAbility.Cast(new CATContext(gameObject));
						}
						return res;
					}));
				}

				Deferred.GatherResults(dfrds).AddCallback((res2, p) =>
				{
					FireEvent("OnAbilitiesChanged", null);
					return res;
				});

				// The load's result is passed on at once, without waiting for the ability lookups;
				// OnAbilitiesChanged marks when those finish.
				return res;
			});
		}
	}
}
