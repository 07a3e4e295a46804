using System;
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.RPG.Progression
{
	/// <summary>
	/// Compares each target's experience with a set amount and fires on a change of the overall
	/// result.
	/// </summary>
	[CATegory("Trigger/RPG/Progression")]
	[CATDescription(
		"Fire when the target character has an amount of experience points.",
		"target: The character to check.",
		"experience: The amount of experience to compare.",
		"comparison: The comparison to use.",
		"range: If set to ranged comparison, the range to use.",
		"evaluationRequirement: Number of checks that must succeed."
	)]
	public class ExperienceTrigger : CATrigger
	{
		//The character to check
		[Tooltip("The character to check.")]
		public CATarget target = new CATarget(CATargetType.Player);
		//The experience amount
		[Tooltip("The amount of experience to compare.")]
		public IntegerValue experience;
		//The comparison type
		[Tooltip("The comparison to use.")]
		public ComparisonType comparison;
		//The range
		[Tooltip("If set to ranged comparison, the range to use.")]
		public IntegerValue range;

		/// <summary>
		/// Each character with a progression manager counts as one check.
		/// </summary>
		[Tooltip("Number of checks that must succeed.")]
		public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

		//Our event subscriptions
		private List<EventSubscription> subs;

		//Overridden StartListening to listen for experience change events on every character to check
		public override Deferred StartListening(CATContext context, TriggerCallback callback)
		{
			//Check if we're already listening
			if(IsListening)
			{
				// Repeated starts only forward to the base, so the subscriptions below are made
				// once.
				return base.StartListening(context, callback);
			}
			//Call base behavior first
			Deferred ret = base.StartListening(context, callback);

			//Create our empty subscription list
			subs = new List<EventSubscription>();

			//Check the on enabled flag
			if(checkOnStart)
			{
				//Do the initial check
				DoCheck(context);
			}

			//Get our target and subscribe to the current play character's manager experience events
			target.WithTargets(context, (GameObject obj) => 
			{
				//Get the progression manager of the object and make sure it's there
				ProgressionManager ourManager = obj.GetComponent<ProgressionManager>();
				// Targets without a manager are neither subscribed to nor counted.
				if(ourManager == null)
				{
					return;
				}

				//Subscribe to the managers experience events
				subs.Add(ourManager.Subscribe("ExperiencePointsChanged", (CATEvent evt) =>
				{
					// Only experience changes trigger a recheck; other progression events are
					// ignored.
					DoCheck(context);
				}));
			});

			return ret;
		}

		//Overridden StopListening to remove our event handler
		public override void StopListening()
		{
			//Check if we're already stopped
			if(!IsListening)
			{
				return;
			}
			//No matter what we're changed, unsubscribe!
			for(int i = 0; i < subs.Count; i++)
			{
				subs[i].Unsubscribe();
			}
			// Setting the list to null means StopListening must not run its loop again before the
			// next start.
			subs = null;

			//Forward to the base
			base.StopListening();
		}

		//The actual logic for the check.
		protected void DoCheck(CATContext context)
		{
			//For each character compare the experience against the amount we want
			int total = 0;
			// Characters without a manager stay out of the total as well, so they can't fail an
			// "All" requirement.
			int match = 0;

			//Get the target and start the check
			target.WithTargets(context, (GameObject obj) => 
			{
				//Get the progression manager and make sure it's there
				ProgressionManager ourManager = obj.GetComponent<ProgressionManager>();
				if(ourManager == null)
				{
					return;
				}

				//Increment total
				total++;
				//Compare
				if(ComparisonUtilities.Compare(
					comparison, 
					ourManager.experience, 
					experience.GetValue(context), 
					range.GetValue(context)
				))
				{
					//Incremnent matches
					match++;
				}
			});

			//Use the EvaluationUtilities to check the result of the evaluation
			bool shouldFire = EvaluationUtilities.Evaluate(
				evaluationRequirement, 
				match, 
				total
			);

			//Check if it changed
			if(shouldFire && !triggered)
			{
				//Fire as triggered
				Fire(true, newTargets);
			}
			else if(!shouldFire && triggered)
			{
				//Fire as untriggered
				Fire(false, newTargets);
			}
		}

		//Overridden Validate to add validation for value fields
		public override List<ValidationResult> Validate()
		{
			//Call base first
			List<ValidationResult> results = base.Validate();
			//Add validation for all our values
			results.AddRange(ValidateField("target"));
			// Range is validated always, although it only matters for ranged comparisons.
			results.AddRange(ValidateField("experience"));
			results.AddRange(ValidateField("range"));

			//Return the final list
			return results;
		}
	}
}
