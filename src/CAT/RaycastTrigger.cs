/*
 * Fires when colliders lie on the segment from each start position to each end position, casting
 * on every frame from Update. Every start is paired with every end, and is2D chooses between a
 * filtered Physics2D cast and a 3D RaycastAll. Hits feed the same newcomer and departure
 * bookkeeping as ProximityTrigger. Active tracks reported objects only when triggerForNewTargets
 * is set; otherwise the trigger acts as one on/off flag.
 */
using System.Collections.Generic;
using UnityEngine;
using Values = EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	[CATegory("Trigger/Spatial"), CATDescription("Fires whenever a Collide Target's collider is hit by the ray between Start and End.", "start: The start position of the ray", "end: The end position of the ray", "layerMask: A layer mask to apply to the raycast", "collideTarget: The target to test for. Set to None for any target.", "triggerForNewTargets: Should this trigger re-trigger with true if a new collide target is hit by the ray.", "is2D: Determines whether to do the raycast in 2D or 3D.")]
	public class RaycastTrigger : CATrigger
	{
		[Tooltip("The start position of the ray")]
		public CATargetPosition start;
		[Tooltip("The end position of the ray")]
		public CATargetPosition end;
		[Tooltip("A layer mask to apply to the raycast")]
		public Values.LayerMaskValue layerMask = new Values.LayerMaskValue(-1);
		[Tooltip("The target to test for. Set to None for any target.")]
		public CATarget collideTarget;
		[Tooltip("Should this trigger re-trigger with true if a new collide target is hit by the ray.")]
		public Values.BoolValue triggerForNewTargets;
		[Tooltip("Determines whether to do the raycast in 2D or 3D.")]
		public Values.BoolValue is2D;

		public override CATriggerType TriggerType
		{
			get
			{
				return triggerForNewTargets.GetValue(context)? CATriggerType.FiresOnAndOff: CATriggerType.FiresOnOnly;
			}
		}

		CATContext context;
		bool justStarted;
		List<GameObject> active;
		bool tnt;

		public override Deferred StartListening(CATContext context, TriggerCallback callback)
		{
			// Resets the tracking state on every call, then delegates to the base class for the
			// listening state itself.
			this.context = context;
			justStarted = true;
			// Cached here, so a referenced value that changes mid-session does not alter the
			// firing rules until the next start.
			tnt = triggerForNewTargets.GetValue(context);
			active = new List<GameObject>();

			return base.StartListening(context, callback);
		}

		void Update()
		{
			if(IsListening)
			{
				var newTargets = new List<GameObject>();
				var notSeenTargets = new List<GameObject>(active);

				// Every start is cast to every end: for example, two starts and three ends give
				// six rays per frame.
				start.WithPositions(context, spos => {

					end.WithPositions(context, epos => {

						if(is2D.GetValue(context))
						{
							// Hits beyond this 20-entry buffer are not examined.
							var hits = new RaycastHit2D[20];
							ContactFilter2D filter = new ContactFilter2D();
							filter.layerMask = (int)layerMask.GetValue(context);
							filter.useLayerMask = true;
							// The cast length is the start-to-end distance, so only colliders
							// between the two points count, and the origin uses just x and y.
							var hitSize = Physics2D.Raycast(new Vector2(spos.x, spos.y), (epos-spos).normalized, filter, hits, (epos-spos).magnitude);
							for(int i = 0; i < hitSize; i++)
							{
								var hit = hits[i];
								if(hit.collider != null)
								{
									if(collideTarget.type == CATargetType.None)
									{
										if(!active.Contains(hit.collider.gameObject))
										{
											newTargets.Add(hit.collider.gameObject);
										}
										else
										{
											if(notSeenTargets.Contains(hit.collider.gameObject))
												notSeenTargets.Remove(hit.collider.gameObject);
										}
									}
									// Otherwise check here
									else
									{
										collideTarget.WithTargets(context, obj =>
										{
											if(obj == hit.collider.gameObject)
											{
												if(!active.Contains(hit.collider.gameObject))
												{
													newTargets.Add(hit.collider.gameObject);
												}
												else
												{
													if(notSeenTargets.Contains(hit.collider.gameObject))
														notSeenTargets.Remove(hit.collider.gameObject);
												}
											}
										});
									}
								}
							}
						}
						else
						{
							var ray = new Ray(spos, (epos-spos).normalized);
							// RaycastAll returns every hit along the segment, not only the first,
							// so objects lined up behind one another are all reported.
							var hits = Physics.RaycastAll(ray, (epos-spos).magnitude, (int)layerMask.GetValue(context));
							foreach(var hit in hits)
							{
								if(collideTarget.type == CATargetType.None)
								{
									if(!active.Contains(hit.collider.gameObject))
									{
										newTargets.Add(hit.collider.gameObject);
									}
									else
									{
										if(notSeenTargets.Contains(hit.collider.gameObject))
											notSeenTargets.Remove(hit.collider.gameObject);
									}
								}
								// Otherwise check here
								else
								{
									collideTarget.WithTargets(context, obj =>
									{
										if(obj == hit.collider.gameObject)
										{
											if(!active.Contains(hit.collider.gameObject))
											{
												newTargets.Add(hit.collider.gameObject);
											}
											else
											{
												if(notSeenTargets.Contains(hit.collider.gameObject))
													notSeenTargets.Remove(hit.collider.gameObject);
											}
										}
									});
								}
							}
						}
					});
				});

				// Objects reported earlier that no ray hit this frame are dropped from active and
				// fired off together.
				if(notSeenTargets.Count > 0)
				{
					for(int i = 0; i < notSeenTargets.Count; i++)
						active.Remove(notSeenTargets[i]);

					Fire(false, notSeenTargets);
				}

				if(newTargets.Count > 0)
				{
					if(tnt) active.AddRange(newTargets);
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
		}

		public override void StopListening()
		{
			context = null;
			active = null;

			base.StopListening();
		}

		public override List<ValidationResult> Validate()
		{
			var results = base.Validate();

			results.AddRange(ValidateField("start", start));
			results.AddRange(ValidateField("end", end));
			results.AddRange(ValidateField("collideTarget", collideTarget));
			results.AddRange(ValidateField("triggerForNewTargets", triggerForNewTargets));

			return results;
		}
	}
}
