/*
 * Closes the targeted UI windows, or all open screens when the target is None, and finishes once
 * every close has settled.
 */
namespace EldeVia.UI
{
	using System.Collections;
	using System.Collections.Generic;
	using EldeVia.CAT;
	using UnityEngine;

	[CATegory("Action/UI")]
	[CATDescription("Closes a UI Screen")]
	public class CloseUIScreenAction : CATYieldAction
	{
		[Tooltip("The window to close. If the target is set to none it will close all open screens besides the HUD.")]
		public CATarget window;

		protected override IEnumerator DoAction(CATContext context)
		{
			IUIService uiService = Conductor.GetConductor().GetLocalServiceByInterface<IUIService>();
			if(uiService == null)
			{
				yield break;
			}

			List<Deferred> dlist = new List<Deferred>();
			// A target of None closes all screens but the HUD and dialogs; any other target closes
			// only the matching windows.
			if(window.type != CATargetType.None)
			{
				window.WithTargets (context, delegate(GameObject obj) {
					
					UIWindow win = obj.GetComponent<UIWindow>();
					if(win == null)
					{
						return;
					}
					
					dlist.Add (uiService.CloseUIElement(win, context));
				});
			}
			else
			{
				dlist.Add (uiService.CloseAllScreens(context));
			}

			// Waiting on the gathered list lets several windows close at once, while the action
			// still ends only after the last close.
			yield return Deferred.GatherResults(dlist);
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> ret = base.Validate();
			// There is no warning for a None target, since None is a valid choice here.
			ret.AddRange(ValidateField("window"));
			return ret;
		}
	}
}
