/*
 * Shows an indicator object, spawned as a child of the character, for that character's default
 * interaction while a display condition holds. Run starts one RunIndicator coroutine per target.
 * The coroutine sets up the trigger: always on, mouse enter and exit events, or a proximity check.
 * Then, once a second, it asks the InteractionManager for the default interaction and replaces the
 * indicator when that interaction or its prefab changes. The indicator and its subscriptions are
 * local to the coroutine, which tears them down after the action stops running.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.AI;
using EldeVia.RPG.Interactions;

namespace EldeVia.RPG.NPCs
{
	[System.Serializable]
	public class InteractionPrefab
	{
		public InteractionTypeValue interactionType;
		public GameObjectValue prefab;
	}

	[CATegory("Action/RPG/Abilities")]
	[CATDescription("Show an indicator over the head of the character based on their top interaction.", new string[] {
		"target: The target to show the indicator on.",
		"displayTrigger: What triggers the indicator to show.",
		"proximityTargets: For Proximity triggering, what targets will trigger it.",
		"proximityRange: For Proximity triggering, the range of the trigger."
	})]
	public class OverHeadIndicatorBehavior : CATAction
	{
		[Tooltip("The target to show the indicator on.")]
		public CATarget target;
		// Constant shows the indicator whenever there is a default interaction, MouseOver follows
		// mouse enter and exit events, and Proximity is re-checked on each pass.
		[Tooltip("What triggers the indicator to show.")]
		public IndicatorDisplayTrigger displayTrigger;
		[Tooltip("For Proximity triggering, what targets will trigger it.")]
		public CATarget proximityTargets = new CATarget(CATargetType.Player);
		[Tooltip("For Proximity triggering, the range of the trigger.")]
		public FloatValue proximityRange;

		public OverHeadIndicatorBehavior()
		{

		}

		public override Deferred Run(CATContext context)
		{
			if (IsRunning)
			{
				return base.Run(context);
			}
			var made = base.Run(context);
			target.WithTargets(context, (GameObject obj) => {
				// Don't stop doing this when the run ends. Make sure it stops appropriately itself.
				StartCoroutine(RunIndicator(obj, context));
			});
			return made;
		}

		private IEnumerator RunIndicator(GameObject target, CATContext context)
		{
			// A character without an InteractionManager gets no indicator, and its coroutine ends
			// at once.
			var iman = target.GetComponent<InteractionManager>();
			if (iman == null)
			{
				yield break;
			}
			bool triggered = false;
			List<EventSubscription> subs = new List<EventSubscription>();
			if (displayTrigger == IndicatorDisplayTrigger.Constant)
			{
				triggered = true;
			}
			if (displayTrigger == IndicatorDisplayTrigger.MouseOver)
			{
				// The StateMachine is added if missing so its mouse events can be subscribed to;
				// the handlers only flip the triggered flag that the loop reads.
				var sm = target.GetOrAddComponent<StateMachine>();
				subs.Add(sm.Subscribe("OnMouseEnter", (CATEvent evt) => {
					triggered = true;
				}));
				subs.Add(sm.Subscribe("OnMouseExit", (CATEvent evt) => {
					triggered = false;
				}));
			}
			GameObject indicator = null;
			Interaction currentInteraction = null;
			EventSubscription prefabSubscription = null;
			while (IsRunning)
			{
				if (displayTrigger == IndicatorDisplayTrigger.Proximity)
				{
					// Proximity overwrites triggered on each pass: it is true if any proximity
					// target is strictly closer than the range. Example: with range 5, a player
					// 4.9 units away shows the indicator, and one at 5.0 does not.
					var dist = proximityRange.GetValue(context);
					var inRange = false;
					proximityTargets.WithTargets(context, (GameObject obj) => {
						if ((obj.transform.position - target.transform.position).magnitude < dist)
						{
							inRange = true;
						}
					});
					triggered = inRange;
				}
				if (triggered)
				{
					var dfrd = iman.GetDefaultInteraction(context);
					// Waits for the default interaction lookup to finish before reading its
					// result.
					yield return dfrd;
					var inter = dfrd.result as Interaction;
					if (inter == null)
					{
						if (indicator != null)
						{
							GameObject.Destroy(indicator);
							indicator = null;
						}
						currentInteraction = null;
						if (prefabSubscription != null)
						{
							prefabSubscription.Unsubscribe();
						}
						prefabSubscription = null;
					}
					else if (inter != currentInteraction)
					{
						if (indicator != null)
						{
							GameObject.Destroy(indicator);
							indicator = null;
						}
						if (prefabSubscription != null)
						{
							prefabSubscription.Unsubscribe();
						}
						prefabSubscription = null;
						currentInteraction = inter;
						var prefab = inter.GetPrefab(context, target);
						if (prefab != null)
						{
							indicator = Instantiate(prefab, target.transform);
						}
						// When the interaction's prefab changes, the indicator is rebuilt in
						// place. A null new prefab leaves no indicator while currentInteraction
						// stays set, so the next pass does not respawn one.
						prefabSubscription = inter.Subscribe("OnPrefabChanged", (CATEvent evt) => {
							Destroy(indicator);
							var newPrefab = inter.GetPrefab(context, target);
							indicator = newPrefab != null ? Instantiate(newPrefab, target.transform) : null;
						});
					}
				}
				else
				{
					if (indicator != null)
					{
						GameObject.Destroy(indicator);
						indicator = null;
						currentInteraction = null;
						if (prefabSubscription != null)
						{
							prefabSubscription.Unsubscribe();
						}
						prefabSubscription = null;
					}
				}
				// Re-evaluates once per second, so trigger changes can take up to a second to
				// show.
				yield return new WaitForSeconds(1);
			}
			// Unsubscribe
			if (indicator != null)
			{
				// Reached only after the action stops running, since the loop has no other exit.
				GameObject.Destroy(indicator);
			}
			if (prefabSubscription != null)
			{
				prefabSubscription.Unsubscribe();
			}
			// Removes the mouse event subscriptions made for MouseOver.
			for (int x = 0; x < subs.Count; x++)
			{
				subs[x].Unsubscribe();
			}
		}

		// Checks the target and proximity fields on top of the base results.
		public override List<ValidationResult> Validate()
		{
			var made = base.Validate();
			made.AddRange(ValidateField("target"));
			made.AddRange(ValidateField("proximityTargets"));
			made.AddRange(ValidateField("proximityRange"));
			return made;
		}
	}
}
