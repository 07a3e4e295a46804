using System;
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.RPG.Progression
{
	/// <summary>
	/// Fires when enough character and skill tree item pairs are owned, and fires as untriggered
	/// when that stops being true.
	/// </summary>
	[CATegory("Trigger/RPG/Progression")]
	[CATDescription(
		"Fire when a character has a skill tree item.",
		"target: The character to check.",
		"item: The skill tree item.",
		"evaluationRequirement: Number of checks that must succeed."
	)]
	public class HasSkillTreeItemTrigger : CATrigger
	{
		//The character to check
		[Tooltip("The character to check.")]
		public CATarget target = new CATarget(CATargetType.Player);
		//The skill tree item to look for
		[Tooltip("The skill tree item.")]
		public CATarget item;

		/// <summary>
		/// Each character and item pair counts as one check, so two characters and three items give
		/// six checks.
		/// </summary>
		[Tooltip("Number of checks that must succeed.")]
		public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

		//Our event subscriptions
		private List<EventSubscription> subs;

		//Overridden StartListening to listen for skill item change events on every character to check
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

			//Get our target and subscribe to the current play character's manager skill item events
			target.WithTargets(context, (GameObject obj) => 
			{
				//Get the progression manager of the object and make sure it's there
				ProgressionManager ourManager = obj.GetComponent<ProgressionManager>();
				// Targets without a manager are neither subscribed to nor counted.
				if(ourManager == null)
				{
					return;
				}

				//Subscribe to the managers skill item events
				subs.Add(ourManager.Subscribe("SkillItemsChanged", (CATEvent evt) =>
				{
					// Only changes to owned skill items trigger a recheck.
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
			//For each character check whether it has each skill tree item
			int total = 0;
			int match = 0;
			//Our new targets
			List<GameObject> newTargets = new List<GameObject>();

			//Get the target and start the check
			target.WithTargets(context, (GameObject obj) => 
			{
				//Get the progression manager and make sure it's there
				ProgressionManager mgr = obj.GetComponent<ProgressionManager>();
				if(mgr == null)
				{
					return;
				}

				//Get the skill tree items and check
				item.WithTargets(context, (GameObject iobj) => 
				{
					SkillTreeItem sti = iobj.GetComponent<SkillTreeItem>();
					// Objects that are not tree items are left out of the total.
					if(sti == null)
					{
						return;
					}

					//Increment total
					total++;
					//Check for the item
					if(mgr.HasSkillTreeItem(sti.Tree.name, sti.name))
					{
						//Incremnent matches
						match++;
						// The owned item object is reported, not the character, and it can appear
						// once per character that owns it.
						newTargets.Add(iobj);
					}
				});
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
			results.AddRange(ValidateField("item"));

			//Return the final list
			return results;
		}
	}
}
