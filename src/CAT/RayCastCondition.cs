/*
 * Casts a ray from each source toward each destination position, trying 3D physics first and 2D
 * physics only when the 3D cast hits nothing. A source counts as a hit when at least one of its
 * rays hits something collideTarget allows, and each accepted hit object goes into newTargets. The
 * number of hitting sources and the number of sources go to EvaluationUtilities.Evaluate under
 * evaluationRequirement.
 */
using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.CAT
{

	[CATegory("Condition/Spatial")]
	[CATDescription("Checks to see if there are any objects between the target(s) and the destination(s).", new string[] { "source: The object(s) to shoot the ray from.", "collideTarget: The object to collide with. If none, any object will trigger.", "destination: The position(s) where the ray should end.", "layerMask: The layer to ignore when checking the RayCast." })]
	public class RayCastCondition : CATCondition
	{

		[Tooltip("The object(s) to shoot the ray from.")]
		public CATarget source;
		[Tooltip("The object(s) to hit with the RayCast. If none, any object will trigger it.")]
		public CATarget collideTarget;
		[Tooltip("The position(s) where the ray should end.")]
		public CATargetPosition destination;
		[Tooltip("The layer to ignore when checking the RayCast.")]
		public LayerMaskValue layerMask = new LayerMaskValue(-1);
		[Tooltip("For multiple target positions, how many need to hit something in order to fire.")]
		public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

		protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
		{

			// Count of sources with at least one accepted hit, kept in a one-element array that
			// the lambda updates.
			int[] current = new int[1];
			int total = 0;

			// Resolved once up front and reused for every ray.
			List<GameObject> targets = collideTarget.GetTargets(context);

			source.WithTargets(context, (obj) =>
			{
				bool sourceHit = false;

				destination.WithPositions(context, (dest) =>
				{

					RaycastHit rayHit;
					// Starts empty, so the checks below see a null 2D collider when only the 3D
					// cast ran.
					RaycastHit2D rayHit2D = new RaycastHit2D();
					Vector3 forward = dest - obj.transform.position;
					// Draws each ray in the editor view for 5 seconds on every check.
					Debug.DrawLine(obj.transform.position, dest, Color.red, 5);

					// The ray's length is the distance to dest, so objects beyond the destination
					// are not hit; e.g. a source at (0,0,0) and dest at (0,0,10) give direction
					// (0,0,1) and length 10.
					if(!Physics.Raycast(new Ray(obj.transform.position, forward.normalized), out rayHit, forward.magnitude, layerMask.GetValue(context).value))
					{
						rayHit2D = Physics2D.Raycast(obj.transform.position, forward.normalized, forward.magnitude, layerMask.GetValue(context).value);
						if(rayHit2D.collider == null)
						{
							return;
						}
					}

					// With collideTarget set, the hit is rejected unless a collider from the 3D or
					// 2D cast belongs to the resolved targets.
					if(collideTarget.type != CATargetType.None && (rayHit.collider == null || targets.Contains(rayHit.collider.gameObject) == false) && (rayHit2D.collider == null || targets.Contains(rayHit2D.collider.gameObject) == false))
					{
						return;
					}

					if(rayHit.collider != null)
					{
						newTargets.Add(rayHit.collider.gameObject);
					}

					if(rayHit2D.collider != null)
					{
						newTargets.Add(rayHit2D.collider.gameObject);
					}

					sourceHit = true;

				});

				// Incremented once per source, after all its destinations, as are hits.
				if(sourceHit)
				{
					current[0]++;
				}
				total++;

			});

			// Clamped so hits never exceed the number of sources.
			current[0] = Mathf.Clamp(current[0], 0, total);
			return Deferred.Succeed(EvaluationUtilities.Evaluate(evaluationRequirement, current[0], total));

		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> results = base.Validate();

			results.AddRange(ValidateField(nameof(source)));
			results.AddRange(ValidateField(nameof(destination)));
			results.AddRange(ValidateField(nameof(layerMask)));

			if(source.type == CATargetType.None)
			{
				results.Add(ValidationResult.Warning(this, nameof(source), "No source is specified, nothing will happen."));
			}

			return results;

		}

	}

}
