/*
 * Counts how many of item's targets carry a Price component and how many of those the context can
 * afford. It then passes both counts to the chosen evaluation requirement. A missing conductor or
 * currency service logs a warning and yields false before any target is visited.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT 
{
	namespace VirtualCurrencies
	{
		[CATegory("Condition/VirtualCurrency")]
		public class CanAffordCondition : CATCondition
		{
			public CATarget item;
			public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

			protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
			{
				Conductor conductor = Conductor.GetConductor();
				if(conductor == null)
				{
					Debug.LogWarning("Using Virtual Currency requires a Virtual Currency Service!", gameObject);
					return Deferred.Succeed(false);
				}

				IVirtualCurrencyService currency = conductor.GetLocalServiceByInterface<IVirtualCurrencyService>();
				if (currency == null)
				{
					Debug.LogWarning("Using Virtual Currency requires a Virtual Currency Service!", gameObject);
					return Deferred.Succeed(false);
				}

				int count = 0;
				int match = 0;
				item.WithTargets(context, delegate (GameObject obj)
				{
					Price price = obj.GetComponent<Price>();
					// Targets without a Price are left out of count, so they neither pass nor fail
					// the requirement.
					if (price == null)
						return;

					count++;
					if (price.HasEnough(context))
						match++;
				});

				return Deferred.Succeed(EvaluationUtilities.Evaluate(evaluationRequirement, match, count));
			}
		}
	}
}
