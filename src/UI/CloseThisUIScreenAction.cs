/*
 * Closes the UI window that holds the action's owner, found on the owner or its nearest ancestor,
 * and waits for that close; it does nothing without a UI service or an enclosing window.
 */
namespace EldeVia.UI
{
	using System.Collections;
	using System.Collections.Generic;
	using EldeVia.CAT;
	using UnityEngine;

	[CATegory("Action/UI")]
	[CATDescription("Closes this UI Screen")]
	public class CloseThisUIScreenAction : CATYieldAction
	{

		protected override IEnumerator DoAction(CATContext context)
		{
			IUIService uiService = Conductor.GetConductor().GetLocalServiceByInterface<IUIService>();
			if(uiService == null)
			{
				yield break;
			}

			UIWindow win = context.owner.transform.GetComponentInParent<UIWindow>();
			if(win == null)
			{
				yield break;
			}

			yield return uiService.CloseUIElement(win, context);
		}
		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> ret = base.Validate();
			return ret;
		}
	}
}
