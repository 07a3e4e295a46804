using System;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.RPG.Stats;
using EldeVia.Player;

namespace EldeVia.RPG.Progression
{
	/// <summary>
	/// Reports the parent progression manager's current level as a float, with modifiers applied.
	/// </summary>
	[CATegory("Custom/RPG/Stats")]
	public class LevelStat : Stat
	{
		//The backing progression manager
		private ProgressionManager manager;

		//Called when the behavior starts
		private void Start()
		{
			//Get the progression manager and make sure its there
			manager = GetComponentInParent<ProgressionManager>();
			// Without a manager the stat never subscribes, so it is never marked changed when the
			// level moves.
			if(manager == null)
			{
				Debug.LogWarning("Using Leveled Stat a Progression Manager!", gameObject);
				return;
			}

			//Create a context to wait for events to
			CATContext context = new CATContext(manager.gameObject);

			//Subscribe to level changed events
			//When the event fires we'll want to mark ourselves as dirty
			//and force a recalculation for GetValue
			manager.Subscribe("LevelChanged", (CATEvent evt) =>
			{
				// The level is read live in GetValue, so marking changed is enough to refresh any
				// cached result.
				MarkChanged(context);
			});
		}

		//Overridden GetValue to check the level of the target
		public override float GetValue(CATContext context)
		{
			//Get the conductor and make sure it's there
			Conductor c = Conductor.GetConductor();
			if(c == null)
			{
				Debug.LogWarning("Using Progression requires a Virtual Currency Service!", gameObject);
				return 0.0f;
			}

			//Get the local service and make sure its there
			IProgressionService pService = c.GetLocalServiceByInterface<IProgressionService>();
			// The service is checked but not used here; a missing service still makes the stat
			// report 0.
			if(pService == null)
			{
				Debug.LogWarning("Using Progression requires a Progression Service!", gameObject);
				return 0.0f;
			}

			if(manager == null)
			{
				manager = GetComponentInParent<ProgressionManager>();
			}
			if(manager == null)
			{
				return 0.0f;
			}

			//Return the value, also applying modifiers
			return ApplyModifiers(context, Convert.ToSingle(manager.level));
		}

		//Overridden SetValue, Level should not be settable do nothing!
		public override void SetValue(CATContext context, float val)
		{

		}
	}
}
