/*
 * Loot entry that, when granted, adds a random amount of a named currency through the local
 * virtual currency service, then runs its own child actions. Without a conductor or without that
 * service, it logs a warning and resolves to false, skipping both the currency and the actions.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.CAT.VirtualCurrencies;
using UnityEngine.Serialization;

namespace EldeVia.RPG.Loot
{
	[CATegory("RPG/Loot", 0, 1)]
	public class VirtualCurrencyLootItem : LootTableItem 
	{
		[Tooltip("The name of the currency to grant.")]
		public StringValue currencyName;

		[Tooltip("The minimum amount of the currency.")]
		[FormerlySerializedAs("amount")]
		public IntegerValue minAmount;

		[Tooltip("The maximum amount of the currency.")]
		[FormerlySerializedAs("amount")]
		public IntegerValue maxAmount;

		public override Deferred Grant (CATContext context)
		{
			var conductor = Conductor.GetConductor ();
			if (conductor == null)
			{
				Debug.LogWarning ("Using Virtual Currency requires a Virtual Currency Service!", gameObject);
				return Deferred.Succeed (false);
			}

			var vcService = conductor.GetLocalServiceByInterface<IVirtualCurrencyService> ();
			if (vcService == null)
			{
				Debug.LogWarning ("Using Virtual Currency requires a Virtual Currency Service!", gameObject);
				return Deferred.Succeed (false);
			}
			// Integer Random.Range excludes the maximum, so 5 to 10 grants 5 through 9, and equal
			// bounds grant exactly that amount.
			var amount = UnityEngine.Random.Range (minAmount.GetValue(context), maxAmount.GetValue(context));
			vcService.GrantAmount (currencyName.GetValue (context), amount);
			return base.Grant (context);
		}

		public override List<ValidationResult> Validate ()
		{
			List<ValidationResult> results = base.Validate ();
			results.AddRange (ValidateField ("currencyName"));
			results.AddRange (ValidateField ("minAmount"));
			results.AddRange (ValidateField ("maxAmount"));
			return results;
		}
	}
}
