/*
 * Fires when objects come within a radius of the target positions, querying both 3D and 2D physics
 * at each position. StartListening caches the settings and picks a schedule: a positive
 * checkFrequency runs DoCheck from a coroutine at that interval, while zero runs it from Update
 * every frame. DoCheck compares what it finds against the active list, reporting newcomers as on
 * and departures as off. Active is filled only when triggerForNewTargets is set; otherwise the
 * trigger behaves as a single on/off flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT
{
	[CATegory("Trigger/Spatial"), CATDescription("Triggers if any objects get within the specified radius of the target(s).", "target: The objects to check the area of.", "radius: How far from the target should be searched.", "collideTarget: Will only Fire if a specific target is within the radius.", "excludeTarget: Will ignore if a specific target is within the radius. Set to None to disable.", "triggerForNewTargets: Should this trigger for new targets?", "layerMask: The layer to ignore when checking the radius.", "checkFrequency: The frequency in seconds to check. If 0, then check every frame.")]
	public class ProximityTrigger : CATrigger
	{
		[Tooltip("The objects to check the area of.")]
		public CATargetPosition target;
		[Tooltip("How far from the target should be searched.")]
		public Values.FloatValue radius;
		[Tooltip("Will only Fire if a specific target is within the radius. Set to None to disable.")]
		public CATarget collideTarget;
		[Tooltip("Will ignore if a specific target is within the radius. Set to None to disable.")]
		public CATarget excludeTarget = new CATarget(CATargetType.None);
		[Tooltip("The layer to ignore when checking the RayCast.")]
		public Values.LayerMaskValue layerMask = new Values.LayerMaskValue(-1);
		[Tooltip("Should this trigger for new targets?")]
		public Values.BoolValue triggerForNewTargets;
		[Tooltip("The frequency in seconds to check. If 0, then check every frame.")]
		public Values.FloatValue checkFrequency;

		public override CATriggerType TriggerType
		{
			get
			{
				// Reads the stored context, which is only set between StartListening and
				// StopListening.
				return triggerForNewTargets.GetValue(context)? CATriggerType.FiresOnAndOff: CATriggerType.FiresOnOnly;
			}
		}

		CATContext context;
		/// <summary>
		/// True until the first DoCheck finishes, so that check can report off when nothing is in
		/// range and listeners get an initial state.
		/// </summary>
		bool justStarted;
		/// <summary>
		/// Objects currently reported as in range; it only grows when tnt is true.
		/// </summary>
		List<GameObject> active;
		bool tnt;
		/// <summary>
		/// Fixed buffer for the 2D overlap, so at most 20 colliders per position are examined on
		/// the 2D side.
		/// </summary>
		Collider2D[] collisions;
		ContactFilter2D filter;
		float cachedCheckFrequency;

		public override Deferred StartListening(CATContext context, TriggerCallback callback)
		{
			if (IsListening) return base.StartListening(context, callback);

			var defer = base.StartListening(context, callback);
			this.context = context;

			justStarted = true;
			tnt = triggerForNewTargets.GetValue(context);
			active = new List<GameObject>();
			collisions = new Collider2D[20];
			filter = new ContactFilter2D();

			cachedCheckFrequency = checkFrequency.GetValue(context);

			// A negative frequency matches neither this branch nor the zero test in Update, so no
			// check ever runs.
			if (cachedCheckFrequency > 0)
				StartCoroutine(CheckLoop());

			return defer;
		}

		void Update()
		{
			if(IsListening && cachedCheckFrequency == 0)
				DoCheck();
		}

		IEnumerator CheckLoop()
		{
			// Checks once immediately and then waits; the loop ends on the first wake-up after
			// listening stops.
			while(IsListening)
			{
				DoCheck();
				yield return new WaitForSeconds(cachedCheckFrequency);
			}
		}

		void DoCheck()
		{
			var newTargets = new List<GameObject>();
			// Starts as every active object; anything still left here after the scan was not found
			// this time and is reported as leaving.
			var notSeenTargets = new List<GameObject>(active);

			target.WithPositions(context, pos =>
			{
				var colliders = Physics.OverlapSphere(pos, radius.GetValue(context), layerMask.GetValue(context).value);
				// Resolved again for each position, so the exclusions follow the current targets.
				var exc = excludeTarget.GetTargets(context);
				foreach(var l in colliders)
				{
					// Ignore exclusions
					if(exc.Contains(l.gameObject)) continue;

					// If there is no collide target all object are valid
					if(collideTarget.type == CATargetType.None)
					{
						if(!active.Contains(l.gameObject))
						{
							newTargets.Add(l.gameObject);
						}
						else
						{
							if(notSeenTargets.Contains(l.gameObject))
								notSeenTargets.Remove(l.gameObject);
						}
					}
					// Otherwise check here
					else
					{
						collideTarget.WithTargets(context, obj =>
						{
							if(obj == l.gameObject)
							{
								if(!active.Contains(l.gameObject))
								{
									newTargets.Add(l.gameObject);
								}
								else
								{
									if(notSeenTargets.Contains(l.gameObject))
										notSeenTargets.Remove(l.gameObject);
								}
							}
						});
					}
				}


				// The 2D query uses the same radius and layer mask as the 3D one, so either kind
				// of collider is picked up.
				filter.layerMask = layerMask.GetValue(context).value;
				filter.useLayerMask = true;
				int size = Physics2D.OverlapCircle(pos, radius.GetValue(context), filter, collisions);
				for(int li = 0; li < size; li++)
				{
					var l = collisions[li];

					// Ignore exclusions
					if(exc.Contains(l.gameObject)) continue;

					// If there is no collide target all object are valid
					if(collideTarget.type == CATargetType.None)
					{
						if(!active.Contains(l.gameObject))
						{
							newTargets.Add(l.gameObject);
						}
						else
						{
							if(notSeenTargets.Contains(l.gameObject))
								notSeenTargets.Remove(l.gameObject);
						}
					}
					// Otherwise check here
					else
					{
						collideTarget.WithTargets(context, obj =>
						{
							if(obj == l.gameObject)
							{
								if(!active.Contains(l.gameObject))
								{
									newTargets.Add(l.gameObject);
								}
								else
								{
									if(notSeenTargets.Contains(l.gameObject))
										notSeenTargets.Remove(l.gameObject);
								}
							}
						});
					}
				}
			});

			if(notSeenTargets.Count > 0)
			{
				for(int li = 0; li < notSeenTargets.Count; li++)
					active.Remove(notSeenTargets[li]);

				Fire(false, notSeenTargets);
			}

			if(newTargets.Count > 0)
			{
				if(tnt) active.AddRange(newTargets);
				// With tnt false: A enters, newTargets is [A] and the trigger is off, so it fires
				// on. Next check, A counts as new again because active stays empty, but triggered
				// blocks a repeat. When A leaves, the empty result fires off below. With tnt true:
				// A and then B enter, each firing on for itself only; when both go they fire off
				// together above.
				if(tnt || !triggered)
					Fire(true, newTargets);
			}
			else if(justStarted)
			{
				Fire(false, newTargets);
			}
			else if(!tnt && triggered)
				Fire(false, newTargets);

			justStarted = false;
		}

		public override void StopListening()
		{
			// Update and CheckLoop run only while IsListening is true, so the cleared fields are
			// not read once listening ends.
			context = null;
			active = null;

			base.StopListening();
		}

		public override List<ValidationResult> Validate()
		{
			var results = base.Validate();

			results.AddRange(ValidateField("target"));
			results.AddRange(ValidateField("radius"));
			results.AddRange(ValidateField("collideTarget"));
			results.AddRange(ValidateField("triggerForNewTargets"));
			results.AddRange(ValidateField("layerMask"));

			// Only literal radii are checked here; a referenced value is not known until it is
			// resolved at runtime.
			if(!radius.IsReference && radius.value <= 0)
				results.Add(ValidationResult.Warning(this, "radius", "Radius should not be less than or equal to 0."));

			if(target.type == CATargetType.None)
				results.Add(ValidationResult.Warning(this, "target", "No target is specified, nothing will happen."));

			return results;
		}
	}
}
