/*
 * Fires true when a watched character enters combat and false when it leaves, by subscribing to
 * OnInCombat and OnLeftCombat on each target's CombatManager. Targets are resolved once, when
 * listening starts, and StopListening releases every subscription.
 */
using System.Collections.Generic;
using EldeVia.CAT;
using UnityEngine;

namespace EldeVia.RPG.Combat
{
	[CATDescription("Fires while the target is in combat.",
		"target: The target to check.")]
    [CATegory("Trigger/RPG/Combat")]
	public class InCombatTrigger : CATrigger
    {
		[Tooltip("The target to check.")]
		public CATarget target;

        public override CATriggerType TriggerType { get { return CATriggerType.FiresOnOnly; } }

		public override Deferred StartListening(CATContext context, TriggerCallback callback)
		{
			// Starting again only forwards to the base, so no duplicate subscriptions are made.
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
				this.subs.Add(cm.Subscribe("OnInCombat", delegate (CATEvent evt)
				{
					// Each firing passes the event source as the trigger's target list.
					this.Fire(true, new List<GameObject> { evt.source });
				}, false));
				this.subs.Add(cm.Subscribe("OnLeftCombat", delegate (CATEvent evt)
				{
					this.Fire(false, new List<GameObject> { evt.source });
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
		/// Holds the subscriptions made by StartListening; it is null before the first start and
		/// again after StopListening.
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
