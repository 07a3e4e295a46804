/*
 * Finds colliders within maxDistance of each target, using both a 3D sphere overlap and a 2D
 * circle overlap. It keeps those that CheckAngle places in front of the target, within angle
 * degrees and no nearer than minDistance. When collideTarget is set, only colliders whose
 * GameObject is one of its resolved targets are kept. Each kept collider's GameObject is appended
 * to newTargets, and the check succeeds if anything was appended.
 */
using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.CAT
{
	[CATegory("Condition/Spatial")]
	public class WithinConeCondition : CATCondition
	{

		[Tooltip("The positions(s) to check a cone around.")]
		public CATarget target;
		public FloatValue minDistance;
		public FloatValue maxDistance;
		public FloatValue angle;
		[Tooltip("Will only be true if a specific target is within the radius. Set to None to disable.")]
		public CATarget collideTarget;
		[Tooltip("The layer to ignore when checking the radius.")]
		public LayerMaskValue layerMask = new LayerMaskValue(-1);

		protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
		{

			// Baseline, so that only additions from this check count toward success.
			int currentCount = newTargets.Count;

			target.WithTargets(context, (obj) =>
			{

				Vector3 targetPosition = obj.transform.position;
				Collider[] nearColliders = Physics.OverlapSphere(targetPosition, maxDistance.GetValue(context), layerMask.GetValue(context).value);
				foreach(var collider in nearColliders)
				{

					// The 3D and 2D branches work alike, and the same GameObject can be added more
					// than once: once per collider it has, per target that finds it, and per
					// physics system.
					if(collideTarget.type == CATargetType.None)
					{

						if(CheckAngle(obj, collider.gameObject, context) == true)
						{
							newTargets.Add(collider.gameObject);
						}

					}
					else
					{

						// collideTarget is resolved again for every collider, and a match is added
						// once for each resolved target equal to it.
						collideTarget.WithTargets(context, (obj2) =>
						{

							if(obj2 == collider.gameObject)
							{

								if(CheckAngle(obj, collider.gameObject, context) == true)
								{
									newTargets.Add(collider.gameObject);
								}

							}

						});

					}

				}

				// Holds at most 20 2D results; OverlapCircle returns how many it wrote, and
				// colliders beyond that are not seen.
				Collider2D[] cache = new Collider2D[20];
				ContactFilter2D filter = new ContactFilter2D
				{
					layerMask = layerMask.GetValue(context).value,
					useLayerMask = true,
				};
				int count = Physics2D.OverlapCircle(targetPosition, maxDistance.GetValue(context), filter, cache);
				for(int i = 0; i < count; i++)
				{

					var collider = cache[i];

					if(collideTarget.type == CATargetType.None)
					{


						if(CheckAngle(obj, collider.gameObject, context) == true)
						{
							newTargets.Add(collider.gameObject);
						}

					}
					else
					{

						collideTarget.WithTargets(context, (obj2) =>
						{

							if(obj2 == collider.gameObject)
							{

								if(CheckAngle(obj, collider.gameObject, context) == true)
								{
									newTargets.Add(collider.gameObject);
								}

							}

						});

					}

				}

			});

			if(currentCount < newTargets.Count)
			{
				return Deferred.Succeed(true);
			}
			else
			{
				return Deferred.Succeed(false);
			}

		}

		/// <summary>
		/// Two tests: the distance must be at least minDistance, then the angle between the from
		/// object's forward axis and the direction to the other object must be no more than angle.
		/// The angle is measured from the centre line, so angle 45 admits a cone 90 degrees wide;
		/// e.g. an object 30 degrees off forward passes.
		/// </summary>
		private bool CheckAngle(GameObject from, GameObject to, CATContext context)
		{

			Vector3 targetDir = to.transform.position - from.transform.position;

			if(targetDir.magnitude < minDistance.GetValue(context))
			{
				return false;
			}

			float angle = Vector3.Angle(from.transform.forward, targetDir);

			if(angle <= this.angle.GetValue(context))
			{
				return true;
			}
			else
			{
				return false;
			}

		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> results = base.Validate();

			results.AddRange(ValidateField(nameof(target)));
			results.AddRange(ValidateField(nameof(minDistance)));
			results.AddRange(ValidateField(nameof(maxDistance)));
			results.AddRange(ValidateField(nameof(angle)));
			results.AddRange(ValidateField(nameof(collideTarget)));
			results.AddRange(ValidateField(nameof(layerMask)));

			// This check applies only when angle is not a reference, and it reads the stored
			// value.
			if(angle.IsReference == false && this.angle.value <= 0)
			{
				results.Add(ValidationResult.Warning(this, nameof(angle), "Angle should not be less than or equal to 0."));
			}

			if(target.type == CATargetType.None)
			{
				results.Add(ValidationResult.Warning(this, nameof(target), "No target is specified, nothing will happen."));
			}

			return results;

		}

	}

}
