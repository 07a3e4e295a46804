/*
 * Fires on whenever a target's UIImageEvents component raises its EventName event. Each target
 * with an Image gets that component, and OnImageSpriteChanged is subscribed to it. The handles are
 * kept so StopListening can unsubscribe them, and the trigger never fires off.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace EldeVia.CAT
{
	[CATegory("Trigger/UI"), CATDescription("Triggers when the sprite value on a UI Image component changes.", "target: The object where the UI Image can be found.")]
	public class UIImageChangedTrigger : CATrigger
	{
		public override CATriggerType TriggerType
		{
			get { return CATriggerType.FiresOnOnly; }
		}

		[Tooltip("The object where the UI Image can be found.")]
		public CATarget target;

		public override Deferred StartListening(CATContext context, TriggerCallback callback)
		{
			if(IsListening) return base.StartListening(context, callback);

			subscriptions = new List<EventSubscription>();
			target.WithTargets(context, obj =>
			{
				var b = obj.GetComponent<Image>();
				// Targets without an Image component are skipped and get no subscription.
				if(b != null)
				{
					var bh = b.gameObject.GetOrAddComponent<UIImageEvents>();
					subscriptions.Add(bh.Subscribe(bh.EventName, OnImageSpriteChanged, false));
				}
				return;
			});

			return base.StartListening(context, callback);
		}

		public override void StopListening()
		{
			if(!IsListening) return;

			base.StopListening();

			for(int i = 0; i < subscriptions.Count; i++)
				subscriptions[i].Unsubscribe();

			subscriptions = null;
		}

		List<EventSubscription> subscriptions;

		public override List<ValidationResult> Validate()
		{
			var results = base.Validate();

			results.AddRange(ValidateField("target", target));

			if(target.type == CATargetType.None)
				results.Add(ValidationResult.Warning(this, "target", "Target is set to None, which will cause this trigger to have no effect."));

			return results;
		}

		void OnImageSpriteChanged(CATEvent evt)
		{
			// Only events whose payload is an Image fire; that Image's own object becomes the
			// single target, and any other payload is ignored.
			var img = evt.data as Image;
			if(img != null)
			{
				var targets = new List<GameObject>();
				targets.Add(img.gameObject);

				Fire(true, targets);
			}
		}
	}
}
