using System;
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.RPG.Progression
{
	/// <summary>
	/// Fires each time a target's level rises above the last level seen; drops and unchanged levels
	/// never fire.
	/// </summary>
	[CATegory("Trigger/RPG/Progression")]
	[CATDescription(
		"Fires when the target levels up.",
		"target: The character to check."
	)]
	public class LevelUpTrigger : CATrigger
	{
		//The character to check
		[Tooltip("The character to check.")]
		public CATarget target = new CATarget(CATargetType.Player);

		//Our event subscriptions
		private List<EventSubscription> subs;

		//The level we last knew about
		private int startLevel;

		//Overridden StartListening to listen for level change events on every character to check
		public override Deferred StartListening(CATContext context, TriggerCallback callback)
		{
			//Check if we're already listening
			if(IsListening)
			{
				// Repeated starts only forward to the base, so the starting level is not read
				// again.
				return base.StartListening(context, callback);
			}
			//Call base behavior first
			Deferred ret = base.StartListening(context, callback);

			//Create our empty subscription list
			subs = new List<EventSubscription>();

			//Get our target and subscribe to the current play character's manager level up events
			target.WithTargets(context, (GameObject obj) => 
			{
				//Get the progression manager of the object and make sure it's there
				ProgressionManager ourManager = obj.GetComponent<ProgressionManager>();
				if(ourManager == null)
				{
					// A target without a manager is never subscribed and so never fires.
					return;
				}

				//Get the current level
				startLevel = ourManager.level;

				//Subscribe to the managers level up events
				subs.Add(ourManager.Subscribe("LevelChanged", (CATEvent evt) =>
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
			subs = null;

			//Forward to the base
			base.StopListening();
		}

		//The actual logic for the check.
		protected void DoCheck(CATContext context)
		{
			//Get the target and start the check
			target.WithTargets(context, (GameObject obj) => 
			{
				//Get the progression manager and make sure it's there
				ProgressionManager ourManager = obj.GetComponent<ProgressionManager>();
				if(ourManager == null)
				{
					return;
				}

				//Check if we've levelled up
				bool levelledUp = startLevel < ourManager.level;
				// The stored level is updated before firing, so one rise from 2 to 4 fires once,
				// and a later drop to 3 then a rise to 4 fires again.
				startLevel = ourManager.level;

				//Fire normally if the level is greater
				if(levelledUp)
				{
					//Fire as triggered from our object
					Fire(true, new List<GameObject>(){obj});
				}
			});
		}

		//Overridden Validate to add validation for value fields
		public override List<ValidationResult> Validate()
		{
			//Call base first
			List<ValidationResult> results = base.Validate();
			//Add validation for all our values
			results.AddRange(ValidateField("target"));

			//Return the final list
			return results;
		}
	}
}
