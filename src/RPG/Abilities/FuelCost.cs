/*
 * Describes one resource cost of an ability. The base cost is evaluated in the context and passed
 * through each operation in list order. It is then checked or charged against the FuelStat that
 * fuelName names on the context owner's ValueHolder.
 */
using System.Collections.Generic;
using UnityEngine;

using EldeVia.Storage;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.RPG.Stats;
using EldeVia.RPG;
using EldeVia.AssetBundles;
using EldeVia.RPG.Abilities;

namespace EldeVia.RPG.Abilities
{
	[System.Serializable]
	public class FuelCost
	{
		public StringValue fuelName;
		public FloatValue cost;
		public List<FloatOperation> operations;

		public float GetCost(CATContext context)
		{
			float newCost = cost.GetValue(context);

			for (int i = 0; i < operations.Count; ++i)
			{
				newCost = operations[i].Apply(context, newCost);
			}

			return newCost;
		}

		public bool CanPay(CATContext context)
		{
			float c = GetCost(context);
			ValueHolder vh = context.owner.GetComponent<ValueHolder>();
			if (vh == null) return false;
			FuelStat stat = vh[fuelName.GetValue(context)] as FuelStat;
			if (stat == null) return false;

			// Paying exactly what remains is allowed: a stat of 10 against a cost of 10 leaves 0,
			// while 8 against 10 gives -2 and fails.
			if (stat.GetValue(context) - c < 0.0f)
			{
				return false;
			}

			return true;
		}

		public bool Apply(CATContext context)
		{
			// The cost is evaluated again rather than reused from CanPay, so any change to the
			// context between the check and the charge changes the amount.
			float c = GetCost(context);
			ValueHolder vh = context.owner.GetComponent<ValueHolder>();
			if (vh == null) return false;
			FuelStat stat = vh[fuelName.GetValue(context)] as FuelStat;
			if (stat == null) return false;

			if (stat.GetValue(context) - c < 0.0f)
			{
				return false;
			}

			stat.ModifyValue(context, -c);
			return true;
		}
	}
}
