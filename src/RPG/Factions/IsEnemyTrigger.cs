/*
 * Fires when characters in the enemy set hold a disposition below a threshold towards characters
 * in the target set. FactionManager components on both sets are subscribed to "OnFactionChanged",
 * and each event reruns DoCheck, which asks the FactionService from the local Conductor for the
 * disposition of every target–enemy pair. StopListening releases the subscriptions from both sets.
 */
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.RPG.Factions
{
	[CATegory("Trigger/RPG/Factions")]
	[CATDescription("Fires when a character is an enemy of the target based on the threshhold.",
	"target: The character with a Faction Manager to check the enemy against.",
	"enemy: Another character with a Faction Manager to check if it is an enemy of the target.",
	"threshhold: Any disposition under this number will be considered enemy.",
	"evaluationRequirement: How many enemies/targets must match.")]
	public class IsEnemyTrigger : CATrigger
	{
		[Tooltip("The character with a Faction Manager to check the enemy against.")]
		public CATarget target;
		[Tooltip("Another character with a Faction Manager to check if it is an enemy of the target.")]
		public CATarget enemy;
		[Tooltip("Any disposition under this number will be considered enemy.")]
		public IntegerValue threshhold;
		[Tooltip("How many enemies/targets must match.")]
		public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

		private List<EventSubscription> subs;

		public override Deferred StartListening(CATContext context, TriggerCallback callback)
		{
			if (IsListening)
				return base.StartListening(context, callback);

			var d = base.StartListening(context, callback);
			subs = new List<EventSubscription>();

			if (checkOnStart)
				DoCheck(context);

			target.WithTargets(context, obj =>
			{
				var mgr = obj.GetComponent<FactionManager>();
				if (mgr == null)
					return;

				subs.Add(mgr.Subscribe("OnFactionChanged", evt =>
				{
					DoCheck(context);
				}));
			});

			// Enemies are watched too, so a change on either side of a pair triggers a recheck.
			enemy.WithTargets(context, obj =>
			{
				var mgr = obj.GetComponent<FactionManager>();
				if (mgr == null)
					return;

				subs.Add(mgr.Subscribe("OnFactionChanged", evt =>
				{
					DoCheck(context);
				}));
			});

			return d;
		}

		public override void StopListening()
		{
			if (!IsListening)
				return;

			for (int i = 0; i < subs.Count; ++i)
				subs[i].Unsubscribe();
			subs = null;

			base.StopListening();
		}

		protected void DoCheck(CATContext context)
		{
			// Without a Conductor or FactionService the check returns early and neither fires nor
			// resets the triggered state.
			var cond = Conductor.GetConductor();
			if (cond == null)
				return;
			var fsvc = cond.GetLocalServiceByInterface<FactionService>();
			if (fsvc == null)
				return;

			var total = 0;
			var match = 0;
			var targets = new List<GameObject>();

			target.WithTargets(context, obj =>
			{
				var mgr = obj.GetComponent<FactionManager>();
				if (mgr == null)
					return;

				// Every target is paired with every enemy; two targets and three enemies with
				// FactionManagers give a total of 6.
				enemy.WithTargets(context, eobj =>
				{
					var emgr = eobj.GetComponent<FactionManager>();
					if (emgr == null)
						return;

					total++;
					var dispo = fsvc.GetDisposition(mgr, emgr);
					// Strict comparison, with the threshold read per pair: with threshhold 0, a
					// disposition of -5 matches and 0 does not.
					if (dispo < threshhold.GetValue(context))
					{
						match++;
						// Only the enemy side of a matching pair is passed on, once for each
						// target it matches against.
						targets.Add(eobj);
					}
				});
			});

			var res = EvaluationUtilities.Evaluate(evaluationRequirement, match, total);
			if (res && !triggered)
				Fire(true, targets);
			else if (!res && triggered)
				Fire(false, targets);
		}

		public override List<ValidationResult> Validate()
		{
			var results = base.Validate();
			results.AddRange(ValidateField("target"));
			results.AddRange(ValidateField("enemy"));
			results.AddRange(ValidateField("threshhold"));
			return results;
		}
	}
}
