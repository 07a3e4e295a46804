/*
 * Fires whenever a watched character blocks, by subscribing to OnBlock on each target's
 * CombatManager, the event that BlockCondition raises on the defender after a successful block
 * roll. Targets are resolved once when listening starts, so objects that become targets later are
 * not watched, and StopListening releases every subscription.
 */
using System.Collections.Generic;
using EldeVia.CAT;
using UnityEngine;

namespace EldeVia.RPG.Combat
{
	[CATDescription("Fires when the target blocks.",
		"target: The target to check.")]
    [CATegory("Trigger/RPG/Combat")]
	public class OnBlockTrigger : CATrigger
    {
		[Tooltip("The target to check.")]
		public CATarget target;

        public override CATriggerType TriggerType { get { return CATriggerType.FiresOnOnly; } }

		public override Deferred StartListening(CATContext context, TriggerCallback callback)
		{
			// Starting again only forwards to the base, so handlers are not subscribed twice.
			if (IsListening)
			{
				return base.StartListening(context, callback);
			}
			var b = base.StartListening(context, callback);
			this.subs = new List<EventSubscription>();
			this.target.WithTargets(context, delegate (GameObject obj) {
				var cm = obj.GetComponent<CombatManager>();
				if (cm == null)
				{
					return;
				}
				this.subs.Add(cm.Subscribe("OnBlock", delegate (CATEvent evt)
				{
					// Only true is ever fired, matching the FiresOnOnly trigger type.
					this.Fire(true, new List<GameObject> { evt.source });
				}, false));
			});
			return b;
		}

		public override void StopListening()
		{
			if (!IsListening)
			{
				return;
			}
			for (int i = 0; i < this.subs.Count; i++)
			{
				this.subs[i].Unsubscribe();
			}
			this.subs = null;
			base.StopListening();
		}

		/// <summary>
		/// Null until listening starts, and null again after StopListening.
		/// </summary>
		List<EventSubscription> subs;
		public override List<ValidationResult> Validate()
		{
			var results = base.Validate();
			results.AddRange(ValidateField("target"));
			return results;
		}
    }
}
