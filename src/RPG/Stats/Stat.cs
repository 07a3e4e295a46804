using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.RPG.Stats
{
	// Generic class for a stat component. Should be added to character entities or skills.
	public class Stat : CATCustomValueComponent<float>
	{
		// Get the value.
		public override float GetValue(CATContext context)
		{
			// Get the base value.
			var result = 0f;

			// Tell children to do stuff.
			result = ApplyModifiers(context, result);

			// Return it.
			return result;
		}

		// Add a modifier.
		public void AddModifier(CATContext context, StatModifier modifier)
		{
			// The modifier is cloned under this stat, so the source stays untouched and each
			// application adds another child.
			var result = Instantiate(modifier, transform);
			// The copy is renamed so the clone does not carry Unity's "(Clone)" suffix, because
			// RemoveModifier finds children by this name.
			result.name = modifier.name;
			MarkChanged(context);
		}

		// Remove a modifier.
		public bool RemoveModifier(CATContext context, string name)
		{
			// Find the object.
            var obj = transform.Find(name);

			// Make sure the object isn't null.
			if (obj == null)
				return false;

			// Make sure the type is StatModifier
			var modifier = obj.GetComponent<StatModifier>();
			if (modifier == null)
				return false;

			// Unity delays Destroy until the end of the frame, so the modifier is taken from
			// under the stat first and reads made in this frame no longer apply it.
			obj.SetParent(null);
			Destroy(obj.gameObject);
			MarkChanged(context);
			return true;
		}

		// Apply modifiers
		public float ApplyModifiers(CATContext context, float input)
		{
			FilterChildren<StatModifier>(delegate (StatModifier mod)
			{
				// Modifiers chain in child order, each taking the previous output. For example,
				// input 10 with +5 then ×2 gives 30.
				input = mod.Apply(context, input);
				// Returning false keeps the filter from collecting anything. It is used only to
				// visit each child.
				return false;
			});

			return input;
		}

		// Can't set for this thing.
		public override void SetValue(CATContext context, float val)
		{
		}
	}
}
