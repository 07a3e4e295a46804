/*
 * Collects objects whose 3D or 2D colliders overlap a sphere or circle of the given radius around
 * each target position, optionally keeping only those that belong to collideTarget. For each
 * position, a 3D OverlapSphere runs first and then a 2D OverlapCircle, both with the same radius
 * and layer mask. The check succeeds if anything was added to newTargets. Validate warns about a
 * literal radius of zero or less and about a None target.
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
		 "Checks all targets for any other objects in a given radius.",
		 "target: The objects to check the area of.",
		 "radius: How far from the target should be searched.",
		 "collideTarget: Will only be true if a specific target is within the radius.",
		 "layerMask: The layer to ignore when checking the radius.")]
	public class ProximityCondition : CATCondition
	{
		[Tooltip("The object(s) to check the area of.")]
		public CATargetPosition target;
		[Tooltip("How far from the target should be searched.")]
		public FloatValue radius;
		[Tooltip("Will only be true if a specific target is within the radius. Set to None to disable.")]
		public CATarget collideTarget;
		[Tooltip("The layer to ignore when checking the radius.")]
		public LayerMaskValue layerMask = new LayerMaskValue(-1);

		protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
		{
			int start = newTargets.Count;
			target.WithPositions(context, pos =>
			{
				Collider[] hits = Physics.OverlapSphere(pos, radius.GetValue(context), layerMask.GetValue(context).value);
				foreach (var collider in hits)
				{
					// With collideTarget set to None every hit is kept. Otherwise collideTarget is
					// resolved again for each hit, and the hit is kept only when it equals one of
					// the resolved objects.
					if (collideTarget.type == CATargetType.None)
					{
						// There is no duplicate check, so an object hit from two positions, or by
						// both the 3D and the 2D query, is added more than once.
						newTargets.Add(collider.gameObject);
					}
					else
					{
						collideTarget.WithTargets(context, obj =>
						{
							if (obj == collider.gameObject)
							{
								newTargets.Add(collider.gameObject);
							}
						});
					}
				}
				ContactFilter2D filter = new ContactFilter2D();
				// The 2D query fills a fixed buffer of 20, so at most 20 2D colliders are seen per
				// position; num tells how many slots were filled. The Vector3 position converts to
				// a Vector2, which drops z.
				Collider2D[] colliders = new Collider2D[20];
				filter.layerMask = layerMask.GetValue(context).value;
				filter.useLayerMask = true;
				int num = Physics2D.OverlapCircle(pos, radius.GetValue(context), filter, colliders);
				for (int i = 0; i < num; i++)
				{
					var collider = colliders[i];
					if (collideTarget.type == CATargetType.None)
					{
						newTargets.Add(collider.gameObject);
					}
					else
					{
						collideTarget.WithTargets(context, obj =>
						{
							if (obj == collider.gameObject)
							{
								newTargets.Add(collider.gameObject);
							}
						});
					}
				}
			});

			if (start < newTargets.Count)
			{
				return Deferred.Succeed(true);
			}

			return Deferred.Succeed(false);
		}

		public override List<ValidationResult> Validate()
		{
			var results = base.Validate();
			results.AddRange(ValidateField("target"));
			results.AddRange(ValidateField("radius"));
			results.AddRange(ValidateField("collideTarget"));
			results.AddRange(ValidateField("layerMask"));
			if (!radius.IsReference && radius.value <= 0)
			{
				results.Add(ValidationResult.Warning(this, "radius", "Radius should not be less than or equal to 0."));
			}
			if (target.type == CATargetType.None)
			{
				results.Add(ValidationResult.Warning(this, "target", "No target is specified, nothing will happen."));
			}
			return results;
		}
	}
}
