/*
 * Interaction that rolls items from a weighted loot table, then either grants them or stores them
 * in a value, and marks itself as looted. CanInteract refuses once Looted is set, and can also
 * require a dead target or an open, running chest. Interact returns a Deferred at once and runs
 * the roll in a coroutine. After granting or storing, that coroutine runs the base interaction,
 * optionally destroys the targets, and completes the Deferred with true.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.RPG.Combat;
using EldeVia.RPG.Interactions;
using EldeVia.RPG.InteractiveObjects;
using EldeVia.RPG.Inventory;
using UnityEngine;

namespace EldeVia.RPG.Loot
{
	[CATegory("Interaction/Loot")]
	public class LootInteraction : Interaction
	{
		/// <summary>
		/// Set only at the end of a completed interaction; once it is true, CanInteract always
		/// resolves to false.
		/// </summary>
		public bool Looted { get; set; }

		public CATarget target;

		public BoolValue waitForDeath;

		public BoolValue waitForOpen;

		public BoolValue destroyOnLoot;

		public WeightedLootTableValue lootTable;

		public IntegerValue minimumRollCount;
		public IntegerValue maximumRollCount;

		public BoolValue generateOnly;

		public BoolValue instantiate;
		public ValueReference storeIn;

		public override Deferred CanInteract (CATContext context)
		{
			if (Looted)
			{
				return Deferred.Succeed (false);
			}
			if (waitForDeath.GetValue (context))
			{
				// Passes if any target has a CombatManager that is not alive; targets without one
				// don't count, so having no combat targets means refusal.
				bool isOk = false;
				target.WithTargets (context, delegate (GameObject obj) {
					CombatManager combat = obj.GetComponent<CombatManager> ();
					if (combat == null)
					{
						return;
					}
					if (!combat.IsAlive)
					{
						isOk = true;
					}
				});
				if (!isOk)
				{
					return Deferred.Succeed (false);
				}
			}
			if (waitForOpen.GetValue (context))
			{
				bool isOk = false;
				target.WithTargets (context, delegate (GameObject obj) {
					ChestBehavior[] chests = obj.GetComponentsInChildren<ChestBehavior> ();
					for (int i = 0; i < chests.Length; i++)
					{
						// Chests whose behaviour is not running are ignored even if their isOpen
						// value is true.
						if (!chests [i].IsRunning)
						{
							continue;
						}
						if (chests [i].isOpen.GetValue (context))
						{
							isOk = true;
						}
					}
				});
				if (!isOk)
				{
					return Deferred.Succeed (false);
				}
			}

			return base.CanInteract (context);
		}

		public override Deferred Interact (CATContext context)
		{
			Deferred dfrd = new Deferred ();
			StartCoroutine (DoInteraction (context, dfrd));
			return dfrd;
		}

		IEnumerator DoInteraction (CATContext context, Deferred dfrd)
		{
			int minRoll = minimumRollCount.GetValue (context);
			int maxRoll = maximumRollCount.GetValue (context);
			// Falls back to maxRoll when max does not exceed min. Otherwise integer Random.Range
			// excludes the maximum, so min 1 and max 3 yields 1 or 2 rolls.
			int lootCount = maxRoll;
			if (maxRoll > minRoll)
			{
				lootCount = UnityEngine.Random.Range (minRoll, maxRoll);
			}
			WeightedLootTable table = lootTable.GetValue (context);
			Deferred lootdef = table.RollLoot (context, lootCount);
			// Suspends the coroutine until the table finishes rolling; the Deferred's result is
			// the list of rolled items.
			yield return lootdef;
			List<LootTableItem> loot = lootdef.result as List<LootTableItem>;
			Debug.Log ("gggg " + loot.Count);
			if (generateOnly.GetValue (context))
			{
				if (instantiate.GetValue (context))
				{
					for (int i = 0; i < loot.Count; i++)
					{
						// Replaces each rolled entry with a new copy, so stored items are separate
						// objects from the table's own components.
						loot [i] = UnityEngine.Object.Instantiate<LootTableItem> (loot [i]);
					}
				}
				ICATValue storer = storeIn.GetValue (context);
				// The storage value's element type picks the form stored: the items' GameObjects
				// or the items themselves; any other value type stores nothing.
				if (storer is ICATListValue<GameObject>)
				{
					List<GameObject> go = new List<GameObject> ();
					for (int i = 0; i < loot.Count; i++)
					{
						go.Add (loot [i].gameObject);
					}
					storeIn.SetValue (context, go);
				} else if (storer is ICATListValue<LootTableItem>)
				{

					storeIn.SetValue (context, loot);
				}
			} else
			{
				List<Deferred> dlist = new List<Deferred> ();
				for (int i = 0; i < loot.Count; i++)
				{
					dlist.Add (loot [i].Grant (context));
				}
				// All grants start together, and the coroutine waits for every one before
				// continuing.
				yield return Deferred.GatherResults (dlist);
			}

			yield return base.Interact (context);

			if (destroyOnLoot.GetValue (context))
			{
				target.WithTargets (context, delegate (GameObject obj) {
					UnityEngine.Object.Destroy (obj);
				});
			}
			// Looted is set only after the whole sequence, so a CanInteract check while the
			// coroutine is still running can still pass.
			Looted = true;
			dfrd.Callback (true);
		}
	}
}
