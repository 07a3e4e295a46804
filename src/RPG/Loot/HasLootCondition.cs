/*
 * Condition that counts how many resolved targets offer a loot interaction, and passes when the
 * evaluation requirement accepts that count. Each target with an InteractionManager adds one to
 * the total and starts an asynchronous LootInteraction lookup. Targets whose lookup returns
 * non-null are collected. Once every lookup has gathered, the collected targets are appended to
 * newTargets, but only if the check passes.
 */
using System;
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.RPG.Interactions;
using EldeVia.RPG.Inventory;
using UnityEngine;

namespace EldeVia.RPG.Loot
{
	[CATegory("Condition/RPG/Loot")]
	[CATDescription("Check if a given target has any loot.",
		"target: The target to check for loot.",
		"evaluationRequirement: How many targets must have loot to succeed.")]
	public class HasLootCondition : CATCondition
	{
		[Tooltip("The target to check for loot.")]
		public CATarget target;

		[Tooltip("How many targets must have loot to succeed.")]
		public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

		protected override Deferred DoCheck (CATContext context, List<GameObject> newTargets)
		{
			int total = 0;
			List<Deferred> dlist = new List<Deferred> ();
			List<GameObject> targets = new List<GameObject> ();
			target.WithTargets (context, delegate (GameObject obj) {
				InteractionManager iman = obj.GetComponent<InteractionManager> ();
				if (iman == null)
				{
					return;
				}
				// Targets without an InteractionManager are skipped before counting, so they count
				// toward neither the total nor the passes.
				total++;
				dlist.Add (iman.GetInteraction<LootInteraction> (context).AddCallback (delegate (object res, object[] p) {
					if (res == null)
					{
						return res;
					}
					targets.Add (obj);
					return res;
				}));
			});
			return Deferred.GatherResults (dlist).AddCallback (delegate (object res, object[] p) {
				// targets.Count is how many checked targets had loot, and total is how many could
				// be checked at all.
				bool ok = EvaluationUtilities.Evaluate (evaluationRequirement, targets.Count, total);
				if (ok)
				{
					newTargets.AddRange (targets);
				}
				return ok;
			});
		}

		public override List<ValidationResult> Validate ()
		{
			List<ValidationResult> results = base.Validate ();
			results.AddRange (ValidateField ("target"));
			return results;
		}
	}
}
