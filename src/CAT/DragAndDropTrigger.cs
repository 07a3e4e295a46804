/*
 * Turns each target into a drop target and fires on whenever a dropped item passes the child
 * conditions. Each target gets a DropTarget component whose "OnDrop" event carries the dropped
 * object. The handler evaluates the child CATConditions against that object. Only on success does
 * it optionally reparent the item, forward "OnDrop" to the item's DragHandler and fire.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT
{
	[CATegory("Trigger/UI"), CATAllowSubObjects(typeof(CATCondition))]
	[CATDescription("Allows target(s) to be a drop target and will trigger on when something is dropped on them. Conditions childed to this trigger will be checked when an item is dropped (with the item as the target) and if they do not succeed, the drop will fail.", "target: The drop target(s).", "setParentOnDrop: If checked, the parent of the dropped item will be set to the target when it is successfully dropped on it.", "evaluationRequirement: Specifies how many conditions must be true for a drop to be successful.")]
	public class DragAndDropTrigger : CATrigger
	{
		public override CATriggerType TriggerType
		{
			get { return CATriggerType.FiresOnOnly; }
		}

		[Tooltip("The drop target(s).")]
		public CATarget target;
		[Tooltip("Specifies how many conditions must be true for a drop to be successful.")]
		public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;
		[Tooltip("If checked, the parent of the dropped item will be set to the target when it is successfully dropped on it.")]
		public Values.BoolValue setParentOnDrop;

		public override Deferred StartListening(CATContext context,TriggerCallback callback)
		{
			if(IsListening) return base.StartListening(context, callback);

			var b = base.StartListening(context, callback);
			subs = new List<EventSubscription>();

			target.WithTargets(context, obj =>
			{
				var dt = obj.GetOrAddComponent<DropTarget>();

				subs.Add(dt.Subscribe("OnDrop", evt =>
				{
					// The child conditions run in a context whose only target is the dropped
					// object, so they test the item rather than the drop target.
					var np = new CATContext(context, new List<GameObject>() { evt.data as GameObject });

					CheckConditions(this.FilterChildren<CATCondition>(), np, new List<GameObject>(), evaluationRequirement)
					.AddCallback((res, p) =>
					{
						// Only a true result acts: a failed check leaves the item untouched and
						// fires nothing. res is returned unchanged so the rest of the deferred
						// chain sees the same outcome.
						if((bool)res == true)
						{
							var go = evt.data as GameObject;

							if(setParentOnDrop.GetValue(context))
							{
								// evt.source is the object carrying the DropTarget, so a
								// successful drop moves the item under the target it landed on.
								go.transform.SetParent(evt.source.transform);
							}

							var drgHndlr = go.GetComponent<DragHandler>();
							if(drgHndlr != null)
								drgHndlr.FireEvent("OnDrop", evt.source);

							// The dropped item, not the drop target, is the object passed on when
							// firing.
							Fire(true, new List<GameObject>() { go });
						}
						return res;
					});
				}, false));
			});

			return b;
		}

		public override void StopListening()
		{
			if(!IsListening) return;

			for(int i = 0; i < subs.Count; i++)
				subs[i].Unsubscribe();

			subs = null;

			base.StopListening();
		}

		List<EventSubscription> subs;

		public override List<ValidationResult> Validate()
		{
			var results = base.Validate();

			results.AddRange(ValidateField("target"));
			results.AddRange(ValidateField("setParentOnDrop"));

			return results;
		}
	}
}
