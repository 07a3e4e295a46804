using System;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.RPG.Stats;

namespace EldeVia.RPG.Progression
{
	/// <summary>
	/// Reports the parent progression manager's current skill point total as a float, with
	/// modifiers applied.
	/// </summary>
	[CATegory("Custom/RPG/Stats")]
	public class SkillPointsStat : Stat
	{
		//The backing manager
		private ProgressionManager manager;

		//Called when the behavior is started
		private void Start()
		{
			//Get the manager and make sure its there
			manager = GetComponentInParent<ProgressionManager>();
			// A missing manager here leaves the field null, and GetValue then reports no skill points.
			if(manager == null)
			{
				Debug.LogWarning("Using Leveled Stat a Progression Manager!", gameObject);
				return;
			}

			//Create a context on the manager to subscribe to the events
			CATContext context = new CATContext(manager.gameObject);

			//Subscribe to skill points changed events
			//When the event fires we'll want to force a mark to change our value and force a recalculation
			manager.Subscribe("SkillPointsChanged", (CATEvent evt) =>
			{
				// Only skill point events refresh this stat; level changes alone do not.
				MarkChanged(context);
			});
		}

		//Overriden GetValue to get the current skill point total
		public override float GetValue(CATContext context)
		{
			if(manager == null)
				manager = GetComponentInParent<ProgressionManager>();
			//Return the skill points, also applying modifiers
			return ApplyModifiers(context, manager != null ? Convert.ToSingle(manager.skillPoints) : 0f);
		}

		//Overridden SetValue to do nothing, skill points cannot have there value set!
		public override void SetValue(CATContext context, float val)
		{

		}
	}
}
