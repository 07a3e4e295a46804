using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.RPG.ThreatLists
{
	// This action can be used to add threat to a character.
	[CATegory("Action/RPG/ThreatList")]
	[CATDescription("Adds threat from a source to a target.", new string[]
	{
		"target: The character with a Threat Manager to add Threat to.",
		"source: The source of the threat.",
		"amount: The amount of threat."
	})]
	public class AddThreatAction : CATRevertOnStopAction
	{
		// The target.
		[Tooltip("The character with a Threat Manager to add Threat to.")]
		public CATarget target;

		// The source.
		[Tooltip("The source of the threat.")]
		public CATarget source;

		// The amount of threat to add.
		[Tooltip("The amount of threat.")]
		public FloatValue amount;

		#region Cached variables
		// The manager that got modified.
		private List<ThreatManager> managers;

		// A list of old values.
		private List<float> oldValues;

		// A list of the sources.
		private List<GameObject> sources;
		#endregion

		// What happens when we do it.
		protected override void DoAction(CATContext context)
		{
			// Set up the revert records.
			managers = new List<ThreatManager>();
			// The three lists stay parallel, with one entry for each target and source pair, and
			// Revert depends on their matching indexes.
			oldValues = new List<float>();
			sources = new List<GameObject>();

			// Iterate through targets.
			target.WithTargets(context, delegate(GameObject obj)
			{
				// Get the threat manager.
				var mgr = obj.GetComponent<ThreatManager>();
				if (mgr == null)
					return;

				// Find the sources to add threat from.
				source.WithTargets(context, delegate (GameObject src)
				{
					// Add to the managers list.
					managers.Add(mgr);

					// Record the source.
					sources.Add(src);

					// Record old value.
					oldValues.Add(mgr.GetThreat(src));

					// Add the threat.
					mgr.AddThreat(src, amount.GetValue(context));
				});
			});
		}

		// Cleanup
		protected override void Cleanup()
		{
			// The records are cleared after base cleanup, so a Revert that ran later would find
			// null lists.
			base.Cleanup();
			managers = null;
			oldValues = null;
			sources = null;
		}

		// Revert
		protected override void Revert()
		{
			// Go through each manager and revert.
			for (var i = 0; i < managers.Count; i++)
				managers[i].SetThreat(sources[i], oldValues[i]);
		}

		// Validate that this is setup properly
		public override List<ValidationResult> Validate()
		{
			var errors = base.Validate();
			errors.AddRange(ValidateField("target"));
			errors.AddRange(ValidateField("source"));
			errors.AddRange(ValidateField("amount"));
			return errors;
		}
	}
}
