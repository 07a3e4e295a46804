using System.Collections;
using System.Collections.Generic;
using EldeVia.CAT;
using UnityEngine;

namespace EldeVia.RPG.Abilities
{
	public class AppliedEffectGroup : CATYieldAction
	{
		public float duration;

		public List<CATAction> Actions
		{
			get
			{
				// Effect actions should not have the Stop Action Type
				return this.FilterChildren<CATAction>(
					(act) => { return !act.HasActionType(CATActionType.Stop); }
				);
			}
		}

		public List<CATAction> StopActions
		{
			get
			{
				return this.FilterChildren<CATAction>((act) =>
				{
					return act.HasActionType(CATActionType.Stop);
				});
			}
		}

		protected override IEnumerator DoAction(CATContext context)
		{
			var actions = this.Actions;
			// Run the starter actions.
			this.RunActions(actions, context);

			// If there's a duration, wait x seconds, if set to 0, wait till
			// stop is called.
			if (duration > 0)
			{
				yield return new WaitForSeconds(this.duration);
			}
			else
			{
				// A duration of zero or less polls every half second until the group is stopped.
				while (IsRunning)
				{
					yield return new WaitForSeconds(.5f);
				}
			}

			// The effect actions are stopped before the Stop-type actions run, so the teardown
			// sees the effects ended.
			this.StopTheseActions(this.Actions);
			yield return this.RunActions(StopActions, context);
		}

		public override List<ValidationResult> Validate()
		{
			var results = base.Validate();
			// Always reports an error, because groups are built only at runtime.
			results.Add(ValidationResult.Error(this, string.Empty, "Do not use directly. Runtime only."));
			return results;
		}
	}
}
