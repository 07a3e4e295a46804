/*
 * Selects targets whose positions relate to one or more reference positions in the chosen way,
 * axis by axis. DoCheck pairs every target object with every reference position and tests each
 * enabled axis of the difference, target minus reference, against the comparison. A target is
 * added to newTargets once if any pair passes, and the result is true only if newTargets grew.
 * Validate warns about a None target, a negative literal range, and all three axes disabled as
 * literals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.CAT
{
	[CATegory("Condition/Spatial"),
	 CATDescription(
		 "Evaluates the target's position and compares it against the specified position.",
		 "target: The object(s) to check the position of.",
		 "position: The position to compare the target position(s) against.",
		 "comparison: How to compare the two positions.",
		 "x: Include X Position values in the evaluation?",
		 "y: Include Y Position values in the evaluation?",
		 "z: Include Z Position values in the evaluation?",
		 "range: If using the Range Comparison, the range that the target position should be in compared to the position to be considered valid.")]
	public class PositionCondition : CATCondition
	{
		[Tooltip("The object(s) to check the position of.")]
		public CATarget target;
		[Tooltip("The position to compare the target position(s) against.")]
		public CATargetPosition position;
		[Tooltip("Include X Position values in the evaluation?")]
		public BoolValue x = new BoolValue(true);
		[Tooltip("Include Y Position values in the evaluation?")]
		public BoolValue y = new BoolValue(true);
		[Tooltip("Include Z Position values in the evaluation?")]
		public BoolValue z = new BoolValue(true);
		[Tooltip("How to compare the two positions.")]
		public ComparisonType comparison;
		[Tooltip("If using the Range Comparison, the range that the target position should be in compared to the position to be considered valid.")]
		public FloatValue range;

		protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
		{
			// The count is taken before the loops so the end can tell whether this call added
			// anything. A passing target that was already in newTargets beforehand is not added
			// again, so on its own it cannot make the result true.
			int start = newTargets.Count;

			target.WithTargets(context, obj =>
			{
				// Each reference position is tested on its own, and the target passes if any
				// single position satisfies every enabled axis. The tobj argument is not used.
				position.WithTargetsAndPositions(context, (tobj, pos) =>
				{
					Vector3 objPos = obj.transform.position;
					// The difference is target minus reference, so GreaterThan means the target
					// lies on the positive side: a target x of 5 against a reference x of 2 gives
					// a diff.x of 3, which passes.
					Vector3 diff = objPos - pos;

					// A failing axis returns from the inner lambda, which abandons only this pair,
					// and the next reference position is still tried. A disabled axis never
					// rejects a pair, so with all three axes off every pair passes.
					if (x.GetValue(context))
					{
						switch (comparison)
						{
							case ComparisonType.Equal:
								// Equal and NotEqual compare floats exactly, so a drift as small
								// as 0.0001 counts as different.
								if (diff.x != 0) return;
								break;
							case ComparisonType.GreaterThan:
								if (diff.x <= 0) return;
								break;
							case ComparisonType.GreaterThanOrEqualTo:
								if (diff.x < 0) return;
								break;
							case ComparisonType.InRange:
								// InRange is strict and symmetric: with a range of 2, a diff.x of
								// 1.9 or -1.9 passes and a diff.x of 2 fails. A range of 0 or less
								// fails every InRange check.
								if (Mathf.Abs(diff.x) >= range.GetValue(context)) return;
								break;
							case ComparisonType.LessThan:
								if (diff.x >= 0) return;
								break;
							case ComparisonType.LessThanOrEqualTo:
								if (diff.x > 0) return;
								break;
							case ComparisonType.NotEqual:
								if (diff.x == 0) return;
								break;
						}
					}

					// The y and z blocks apply the same rules as x to their own axis, and every
					// enabled axis must pass for the pair to count.
					if (y.GetValue(context))
					{
						switch (comparison)
						{
							case ComparisonType.Equal:
								if (diff.y != 0) return;
								break;
							case ComparisonType.GreaterThan:
								if (diff.y <= 0) return;
								break;
							case ComparisonType.GreaterThanOrEqualTo:
								if (diff.y < 0) return;
								break;
							case ComparisonType.InRange:
								if (Mathf.Abs(diff.y) >= range.GetValue(context)) return;
								break;
							case ComparisonType.LessThan:
								if (diff.y >= 0) return;
								break;
							case ComparisonType.LessThanOrEqualTo:
								if (diff.y > 0) return;
								break;
							case ComparisonType.NotEqual:
								if (diff.y == 0) return;
								break;
						}
					}

					if (z.GetValue(context))
					{
						switch (comparison)
						{
							case ComparisonType.Equal:
								if (diff.z != 0) return;
								break;
							case ComparisonType.GreaterThan:
								if (diff.z <= 0) return;
								break;
							case ComparisonType.GreaterThanOrEqualTo:
								if (diff.z < 0) return;
								break;
							case ComparisonType.InRange:
								if (Mathf.Abs(diff.z) >= range.GetValue(context)) return;
								break;
							case ComparisonType.LessThan:
								if (diff.z >= 0) return;
								break;
							case ComparisonType.LessThanOrEqualTo:
								if (diff.z > 0) return;
								break;
							case ComparisonType.NotEqual:
								if (diff.z == 0) return;
								break;
						}
					}

					// The checked target is added, and duplicates are skipped.
					if (!newTargets.Contains(obj))
					{
						newTargets.Add(obj);
					}
				});
			});

			// True only when this call added at least one object that was not already in the list.
			if (newTargets.Count != start)
			{
				return Deferred.Succeed(true);
			}
			return Deferred.Succeed(false);
		}

		public override List<ValidationResult> Validate()
		{
			var results = base.Validate();
			results.AddRange(ValidateField("target"));
			results.AddRange(ValidateField("position"));
			results.AddRange(ValidateField("x"));
			results.AddRange(ValidateField("y"));
			results.AddRange(ValidateField("z"));
			results.AddRange(ValidateField("range"));
			if (target.type == CATargetType.None)
			{
				results.Add(ValidationResult.Warning(this, "target",
					"No target is specified, nothing will happen."));
			}
			if (!range.IsReference && range.value < 0)
			{
				results.Add(ValidationResult.Warning(this, "range", "Range should not be less than 0."));
			}

			// The all-disabled warning is given only when every flag is a literal, since a
			// referenced flag may resolve to true at check time.
			if (!x.IsReference && !y.IsReference && !z.IsReference)
			{
				if (!x.value && !y.value && !z.value)
				{
					results.Add(ValidationResult.Warning(this, "x",
						"X, Y, and Z position evaluations are all disabled. Nothing will happen."));
					results.Add(ValidationResult.Warning(this, "y",
						"X, Y, and Z position evaluations are all disabled. Nothing will happen."));
					results.Add(ValidationResult.Warning(this, "z",
						"X, Y, and Z position evaluations are all disabled. Nothing will happen."));
				}
			}

			return results;
		}
	}
}
