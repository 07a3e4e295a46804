using System.Collections.Generic;
using EldeVia.CAT;
using UnityEngine;

namespace EldeVia.RPG.AttackSlot
{
	/// <summary>
	/// Hands out the attack positions around a character: slotCount places on a circle of radius
	/// distance around it, each held by at most one attacker. Fires "OnAttackSlotsChanged" whenever
	/// a slot is reserved or released.
	/// </summary>
	[CATegory("Other/RPG/Attack Slot")]
	public class AttackSlotManager : CATEventManager
	{
		[Tooltip("How many attackers can hold a slot at the same time.")]
		public int slotCount = 4;
		[Tooltip("How far from this character the slots lie.")]
		public float distance = 1.5f;

		private GameObject[] holders;

		private GameObject[] Holders
		{
			get
			{
				if (holders == null || holders.Length != slotCount)
				{
					holders = new GameObject[slotCount];
				}
				return holders;
			}
		}

		/// <summary>
		/// True when some slot is free. A slot whose attacker was destroyed counts as free.
		/// </summary>
		public bool HasAvailableSlot()
		{
			return System.Array.FindIndex(Holders, h => h == null) != -1;
		}

		/// <summary>
		/// Reserves the free slot nearest to the attacker and returns its index; an attacker that
		/// already holds a slot keeps it. Returns -1 when every slot is taken.
		/// </summary>
		public int Reserve(GameObject attacker)
		{
			int index = IndexOf(attacker);
			if (index != -1)
			{
				return index;
			}
			float best = float.MaxValue;
			for (int i = 0; i < Holders.Length; i++)
			{
				if (Holders[i] != null)
				{
					continue;
				}
				float d = (GetSlotPosition(i) - attacker.transform.position).sqrMagnitude;
				if (d < best)
				{
					best = d;
					index = i;
				}
			}
			if (index != -1)
			{
				Holders[index] = attacker;
				FireEvent("OnAttackSlotsChanged", index);
			}
			return index;
		}

		/// <summary>
		/// Frees the attacker's slot, if it holds one.
		/// </summary>
		public void Release(GameObject attacker)
		{
			int index = IndexOf(attacker);
			if (index == -1)
			{
				return;
			}
			Holders[index] = null;
			FireEvent("OnAttackSlotsChanged", index);
		}

		/// <summary>
		/// The position of the attacker's slot. An attacker without a slot gets the point at
		/// distance from this character on the line towards the attacker.
		/// </summary>
		public Vector3 GetSlotPosition(GameObject attacker)
		{
			int index = IndexOf(attacker);
			if (index != -1)
			{
				return GetSlotPosition(index);
			}
			Vector3 away = attacker.transform.position - transform.position;
			return transform.position + away.normalized * distance;
		}

		/// <summary>
		/// The position of slot index: slots are spread evenly on the circle around this character
		/// (in its XZ plane), slot 0 in front along +z. An index outside the slots gives this
		/// character's own position.
		/// </summary>
		public Vector3 GetSlotPosition(int index)
		{
			if (index < 0 || index >= slotCount)
			{
				return transform.position;
			}
			double angle = index * 2 * System.Math.PI / slotCount;
			return transform.position + new Vector3((float)System.Math.Sin(angle), 0, (float)System.Math.Cos(angle)) * distance;
		}

		private int IndexOf(GameObject attacker)
		{
			return attacker == null ? -1 : System.Array.IndexOf(Holders, attacker);
		}
	}
}
