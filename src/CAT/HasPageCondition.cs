/*
 * For each target with a UILayoutGroupDataBind, checks whether the page picked by direction
 * exists, then hands the passing and total counts to EvaluationUtilities.Evaluate under
 * evaluationRequirement. Targets without the component add to neither count.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT
{

	[CATegory("Condition/UI")]
	[CATDescription("Check if a UI Layout Group Data Bind in Paged mode has more pages.", new string[] { "target: The UI Layout Group Data Bind to check.", "direction: Whether to check the next, previous, or a custom page.", "customPage: The page to check if direction is set to custom.", "evaluationRequirement: The number of targets that must pass the check to succeed." })]
	public class HasPageCondition : CATCondition
	{

		[Tooltip("The UI Layout Group Data Bind to check.")]
		public CATarget target;
		[Tooltip("Whether to check the next, previous, or a custom page.")]
		public PageDirection direction;
		[Tooltip("The page to check if direction is set to custom.")]
		public Values.IntegerValue customPage;
		[Tooltip("The number of targets that must pass the check to succeed.")]
		public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

		protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
		{

			int total = 0;
			int succeed = 0;

			target.WithTargets(context, obj =>
			{

				var group = obj.GetComponent<UILayoutGroupDataBind>();
				if(group == null)
				{
					return;
				}

				total++;

				// Any direction outside the three cases below leaves page at 0.
				int page = 0;
				switch(direction)
				{

					case PageDirection.Previous:
						page = group.CurrentPage - 1;
						break;

					case PageDirection.Next:
						page = group.CurrentPage + 1;
						break;

					case PageDirection.Custom:
						page = customPage.GetValue(context);
						break;

				}

				// Valid pages run from 0 to PageCount - 1; e.g. with CurrentPage 2 and PageCount
				// 3, Next gives 3 and fails, while Previous gives 1 and passes.
				if(page < 0)
				{
					return;
				}

				if(page >= group.PageCount)
				{
					return;
				}

				succeed++;

			});

			return Deferred.Succeed(EvaluationUtilities.Evaluate(evaluationRequirement, succeed, total));

		}

	}

}
