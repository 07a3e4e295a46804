/*
 * Fires when characters in the friend set hold a disposition above a threshold towards characters
 * in the target set. FactionManager components on both sets are subscribed to "OnFactionChanged"
 * while listening, and every event reruns DoCheck, which gets each target–friend disposition from
 * the FactionService found through the local Conductor. StopListening unsubscribes everything
 * gathered in StartListening.
 */
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.RPG.Factions
{
	[CATegory("Trigger/RPG/Factions")]
	[CATDescription("Fires when a character is an friend of the target based on the threshhold.",
	"target: The character with a Faction Manager to check the friend against.",
	"friend: Another character with a Faction Manager to check if it is an friend of the target.",
	"threshhold: Any disposition over this number will be considered friend.",
	"evaluationRequirement: How many friends/targets must match.")]
	public class IsFriendTrigger : CATrigger
	{
		[Tooltip("The character with a Faction Manager to check the friend against.")]
		public CATarget target;
		[Tooltip("Another character with a Faction Manager to check if it is an friend of the target.")]
		public CATarget friend;
		[Tooltip("Any disposition under this number will be considered friend.")]
		public IntegerValue threshhold;
		[Tooltip("How many friends/targets must match.")]
		public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

		private List<EventSubscription> subs;

		public override Deferred StartListening(CATContext context, TriggerCallback callback)
		{
			if (IsListening)
				return base.StartListening(context, callback);

			var d = base.StartListening(context, callback);
			subs = new List<EventSubscription>();

			// Checked before the subscriptions exist, so a start-time result does not wait for a
			// faction change.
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

			friend.WithTargets(context, obj =>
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
			// A missing Conductor or FactionService ends the check early, leaving the triggered
			// state as it is.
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

				// Every target with a FactionManager is paired with every friend that has one;
				// each pair adds one to total.
				friend.WithTargets(context, eobj =>
				{
					var emgr = eobj.GetComponent<FactionManager>();
					if (emgr == null)
						return;

					total++;
					var dispo = fsvc.GetDisposition(mgr, emgr);
					// Strictly greater: with threshhold 10, a disposition of 11 matches and 10
					// does not.
					if (dispo > threshhold.GetValue(context))
					{
						match++;
						// Only the friend object of a matching pair is collected, once per target
						// it passes against.
						targets.Add(eobj);
					}
				});
			});

			var res = EvaluationUtilities.Evaluate(evaluationRequirement, match, total);
			// Fire happens only when the result differs from the current triggered state.
			if (res && !triggered)
				Fire(true, targets);
			else if (!res && triggered)
				Fire(false, targets);
		}

		public override List<ValidationResult> Validate()
		{
			var results = base.Validate();
			results.AddRange(ValidateField("target"));
			results.AddRange(ValidateField("friend"));
			results.AddRange(ValidateField("threshhold"));
			return results;
		}
	}
}
