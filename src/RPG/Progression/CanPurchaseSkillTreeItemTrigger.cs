using System;
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.RPG.Progression
{
	/// <summary>
	/// Fires when enough target characters can buy the tree items, and fires again as untriggered
	/// when that stops being true.
	/// </summary>
	[CATegory("Trigger/RPG/Progression")]
	[CATDescription(
		"Fire when the target can purchase a skill tree item.",
		"target: The character to check for.",
		"treeItem: The tree item to check.",
		"evaluationRequirement: Number of checks that must succeed."
	)]
	public class CanPurchaseSkillTreeItemTrigger : CATrigger
	{
		//The character to check
		[Tooltip("The character to check for.")]
		public CATarget target = new CATarget(CATargetType.Player);
		//The tree item to check
		[Tooltip("The tree item to check.")]
		public CATarget treeItem;

		/// <summary>
		/// Each character and tree item pair counts as one check, so two characters and three items
		/// give six results.
		/// </summary>
		[Tooltip("Number of checks that must succeed.")]
		public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

		//Our event subscriptions
		private List<EventSubscription> subs;

		//Overridden StartListening to listen for progression events on every character to check
		public override Deferred StartListening(CATContext context, TriggerCallback callback)
		{
			//Check if we're already listening
			if(IsListening)
			{
				// A second start only forwards to the base, so subscriptions are never duplicated.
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

			//Get our target and subscribe to the current play character's manager events
			target.WithTargets(context, (GameObject obj) => 
			{
				//Get the progression manager of the object and make sure it's there
				ProgressionManager ourManager = obj.GetComponent<ProgressionManager>();
				// Objects without a manager are skipped and get no subscriptions.
				if(ourManager == null)
				{
					return;
				}

				//Subscribe to the managers events
				subs.Add(ourManager.Subscribe("SkillPointsChanged", (CATEvent evt) =>
				{
					// Points, owned items, level and experience can each change whether an item is
					// affordable, so all four events re-run the check.
					DoCheck(context);
				}));
				subs.Add(ourManager.Subscribe("SkillItemsChanged", (CATEvent evt) =>
				{
					DoCheck(context);
				}));
				subs.Add(ourManager.Subscribe("LevelChanged", (CATEvent evt) =>
				{
					DoCheck(context);
				}));
				subs.Add(ourManager.Subscribe("ExperiencePointsChanged", (CATEvent evt) =>
				{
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
			// Clearing the list leaves it for the next StartListening to create again.
			subs = null;

			//Forward to the base
			base.StopListening();
		}

		//The actual logic for the check.
		protected Deferred DoCheck(CATContext context)
		{
			//Keep a list of all the deferreds
			List<Deferred> dlist = new List<Deferred>();

			//For each character check whether each tree item can be purchased

			//Get the target and start the check
			target.WithTargets(context, (GameObject obj) => 
			{
				//Get the progression manager and make sure it's there
				ProgressionManager mgr = obj.GetComponent<ProgressionManager>();
				if(mgr == null)
				{
					return;
				}

				//Get the tree items and check
				treeItem.WithTargets(context, (GameObject tobj) => 
				{
					SkillTreeItem sti = tobj.GetComponent<SkillTreeItem>();
					if(sti == null)
					{
						return;
					}

					// Each purchase check is asynchronous, so the results are gathered before
					// anything is counted.
					dlist.Add(mgr.CanPurchaseTreeItem(context, sti));
				});
			});

			//Gather all our deferred checks together
			return Deferred.GatherResults(dlist)
			.AddCallback((object res, object[] p) => 
			{
				//The results list
				List<object> results = res as List<object>;

				//Our successes
				int successes = 0;
				//The characters we found successes with
				List<GameObject> successChars = new List<GameObject>();

				//For each result, check for a success
				for(int i = 0; i < results.Count; i++)
				{
					//Check the status
					if((bool)results[i])
					{
						//Increment the successes
						successes++;
					}
				}

				//Use the EvaluationUtilities to check the result of the evaluation
				bool shouldFire = EvaluationUtilities.Evaluate(
					evaluationRequirement, 
					successes, 
					results.Count
				);

				//Check if it changed
				if(shouldFire && !triggered)
				{
					//Fire as triggered
					Fire(true, successChars);
				}
				else if(!shouldFire && triggered)
				{
					//Fire as untriggered
					Fire(false, successChars);
				}
				//Return the status so anyone waiting on our check can use it
				return shouldFire;
			});
		}

		//Overridden Validate to add validation for value fields
		public override List<ValidationResult> Validate()
		{
			//Call base first
			List<ValidationResult> results = base.Validate();
			//Add validation for all our values
			results.AddRange(ValidateField("target"));
			// The evaluation requirement is an enum and needs no field validation.
			results.AddRange(ValidateField("treeItem"));

			//Return the final list
			return results;
		}
	}
}
