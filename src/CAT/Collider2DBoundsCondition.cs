/*
 * Tests whether one object's world position lies inside any circle or box 2D collider found on, or
 * under, a set of target objects. DoCheck gathers the colliders from every target first, then
 * tests the circles before the boxes and stops at the first hit. On a hit it adds the tested
 * object to newTargets and succeeds. Validate warns when either target is set to None.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT
{
	[CATegory("Condition/Spatial"),
	 CATDescription(
		 "Evaluates whether the target transform's position is within any 2D colliders specified.",
		 "target: A single GameObject, whose transform will be evaluated",
		 "colliders: One or more GameObjects, all of whose colliders will be included in the evaluation.")]
	public class Collider2DBoundsCondition : CATCondition
	{
		[Tooltip("The object whose position will be checked")]
		public CATarget target;
		[Tooltip("The objects containing colliders to check. Only Box and Circle 2D colliders are supported.")]
		public CATarget colliders;

		protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
		{
			// Only the first resolved target is tested; if there is none, the check fails before
			// any colliders are gathered.
			var tgt = target.First(context);
			if (tgt == null) return Deferred.Succeed(false);

			List<CircleCollider2D> circles = new List<CircleCollider2D>();
			List<BoxCollider2D> boxes = new List<BoxCollider2D>();

			colliders.WithTargets(context, obj =>
			{
				circles.AddRange(obj.GetComponentsInChildren<CircleCollider2D>());
				boxes.AddRange(obj.GetComponentsInChildren<BoxCollider2D>());
			});

			for (var i = 0; i < circles.Count; i++)
			{
				var circle = circles[i];
				// The centre is the collider object's world position plus its raw offset. The
				// distance, z difference included, is compared to the radius as set, so a point
				// exactly 3 units from the centre of a radius-3 circle counts as inside.
				var pos = circle.gameObject.transform.position + (Vector3)circle.offset;

				if ((tgt.transform.position - pos).magnitude <= circle.radius)
				{
					newTargets.Add(tgt);
					return Deferred.Succeed(true);
				}
			}

			for (var i = 0; i < boxes.Count; i++)
			{
				var box = boxes[i];
				// Boxes are tested against the collider's world-space bounds, which form an
				// axis-aligned box.
				if (box.bounds.Contains(tgt.transform.position))
				{
					newTargets.Add(tgt);
					return Deferred.Succeed(true);
				}
			}

			return Deferred.Succeed(false);
		}

		public override List<ValidationResult> Validate()
		{
			var results = base.Validate();
			results.AddRange(ValidateField("target"));
			results.AddRange(ValidateField("colliders"));

			if (target.type == CATargetType.None)
			{
				results.Add(ValidationResult.Warning(this, "target",
					"Must target a GameObject to test whether it is in a collider."));
			}
			if (colliders.type == CATargetType.None)
			{
				results.Add(ValidationResult.Warning(this, "colliders",
					"Must target one or more colliders to check for containment."));
			}

			return results;
		}
	}
}
