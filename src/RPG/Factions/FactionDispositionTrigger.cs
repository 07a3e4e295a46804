/*
 * Watches one faction disposition on a set of targets and fires when a count-based check flips
 * between passing and failing. StartListening subscribes to the "OnFactionChanged" event of each
 * target's FactionManager, and every such event reruns DoCheck, which compares each target's
 * disposition towards the named faction with the configured values. StopListening releases those
 * subscriptions, so it pairs with StartListening.
 */
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.RPG.Factions
{
	[CATegory("Trigger/RPG/Factions")]
	[CATDescription("Fires when the disposition of the target to a specified faction and compares it to the input.",
	"target: The target to check the disposition of.",
	"factionName: The name of the faction to check.",
	"disposition: The disposition to use in the check.",
	"range: The range to use if the comparison type is set to range.",
	"comparion: The type of comparison to use.",
	"evaluationRequirement: How many targets must pass the comparison.")]
	public class FactionDispositionTrigger : CATrigger
	{
		[Tooltip("The target to check the disposition of.")]
		public CATarget target;
		[Tooltip("The name of the faction to check.")]
		public StringValue factionName;
		[Tooltip("The disposition to use in the check.")]
		public IntegerValue disposition;
		[Tooltip("The range to use if the comparison type is set to range.")]
		public IntegerValue range;
		[Tooltip("The type of comparison to use.")]
		public ComparisonType comparison;
		[Tooltip("How many targets must pass the comparison.")]
		public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

		/// <summary>
		/// Filled by StartListening and null again after StopListening.
		/// </summary>
		private List<EventSubscription> subs;

		public override Deferred StartListening(CATContext context, TriggerCallback callback)
		{
			// A repeated start only reaches the base call and adds no second set of subscriptions.
			if (IsListening)
				return base.StartListening(context, callback);

			var d = base.StartListening(context, callback);
			subs = new List<EventSubscription>();

			// Runs before subscribing, so the start-time state is reported without waiting for a
			// faction event.
			if (checkOnStart)
				DoCheck(context);

			// Targets are resolved once here, so only objects with a FactionManager at this moment
			// are watched.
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
			var fname = factionName.GetValue(context);
			var total = 0;
			var match = 0;
			var targets = new List<GameObject>();

			// Targets without a FactionManager do not count; with three targets where one lacks
			// it, total is 2.
			target.WithTargets(context, obj =>
			{
				var fm = obj.GetComponent<FactionManager>();
				if (fm == null)
					return;

				var dispo = fm.GetDisposition(fname);

				total++;
				if (ComparisonUtilities.Compare(comparison, dispo,
					disposition.GetValue(context),
					range.GetValue(context)))
				{
					match++;
					targets.Add(obj);
				}
			});

			var res = EvaluationUtilities.Evaluate(evaluationRequirement, match, total);
			// Fires only on a change of state, so repeated identical results fire nothing.
			if (res && !triggered)
				Fire(true, targets);
			else if (!res && triggered)
				Fire(false, targets);
		}

		public override List<ValidationResult> Validate()
		{
			var results = base.Validate();
			results.AddRange(ValidateField("target"));
			results.AddRange(ValidateField("factionName"));
			results.AddRange(ValidateField("disposition"));
			results.AddRange(ValidateField("range"));
			return results;
		}
	}
}
