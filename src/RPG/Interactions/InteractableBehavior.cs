/*
 * While running, a "MouseUp" event on each target's StateMachine starts an interaction through its
 * InteractionManager.
 */
using System.Collections.Generic;
using EldeVia.CAT;

namespace EldeVia.RPG.Interactions
{
	[CATegory("Action/RPG/Interaction")]
	public class InteractableBehavior : CATAction
	{
		public CATarget target;
		public CATarget interactor = new CATarget(CATargetType.Player, null);

		private List<EventSubscription> subs;

		public override Deferred Run(CATContext context)
		{
			if (IsRunning)
				return base.Run(context);

			var d = base.Run(context);

			subs = new List<EventSubscription>();

			// Interactor targets, the player by default, are resolved once here and reused for
			// every later click.
			var newContext = new CATContext(context, interactor.GetTargets(context));
			target.WithTargets(context, obj =>
			{
				var sm = obj.GetComponent<StateMachine>();
				var mgr = obj.GetComponent<InteractionManager>();
				// Both components must sit on the same object.
				if (sm == null || mgr == null)
					return;

				subs.Add(sm.Subscribe("MouseUp", evt =>
				{
					mgr.Interact(newContext, null);
				}));
			});

			return d;
		}
	}
}
