using System;
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;
using EldeVia.RPG;

namespace EldeVia.RPG.Inventory
{
	/// <summary>
	/// A Condition that determines if a given Attachment can be added to a given item.
	/// </summary>
	[CATegory("Condition/RPG/Inventory")]
	[CATDescription("True if the attachment can be added to the item.",
		"item: the item to check.",
		"attachment: the attachment to check.",
		"evaluationRequirement: how many matches are required.")]
	public class CanAddAttachmentCondition : CATCondition
	{
		/// <summary>
		/// The item to check.
		/// </summary>
		[Tooltip("the item to check.")]
		public CATarget item;
		/// <summary>
		/// The attachment GameObject to check.
		/// </summary>
		[Tooltip("the attachment to check.")]
		public GameObjectValue attachment;
		/// <summary>
		/// How many of the targets must pass for this to be successful?
		/// </summary>
		[Tooltip("how many matches are required.")]
		public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;
		
		/// <summary>
		/// Checks one attachment against every item target and counts how many pass.
		/// </summary>
		protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
		{
			var dlist = new List<Deferred>();
			var go = attachment.GetValue(context);

			// A missing attachment object or Attachment component fails outright rather than
			// counting as zero matches.
			if(go == null)
			{
				return Deferred.Succeed(false);
			}

			Attachment att = go.GetComponent<Attachment>();

			if(att == null)
			{
				return Deferred.Succeed(false);
			}

			item.WithTargets(context, delegate (GameObject obj)
			{
				dlist.Add(att.CanAttach(context, obj));
			});
			
			// With no item targets, an empty list reaches Evaluate, so the result with zero items
			// depends on evaluationRequirement.
			return Deferred.GatherResults(dlist).AddCallback(delegate (object res, object[] p)
			{
				// If the gathered result is not a list, the check returns false.
				var list = res as List<object>;
				if(list == null)
				{
					return false;
				}

				int found = 0;

				for(int i = 0; i < list.Count; i++)
				{
					if((bool)list[i])
					{
						++found;
					}
				}

				return EvaluationUtilities.Evaluate(evaluationRequirement, found, list.Count);
			});
		}

		/// <summary>
		/// Validate this instance.
		/// </summary>
		/// <returns>Returns a list of validation results.</returns>
		public override List<ValidationResult> Validate()
		{
			var list = base.Validate();

			list.AddRange(ValidateField("item"));
			list.AddRange(ValidateField("attachment"));
			return list;
		}
	}
}
