/*
 * Closes the targeted UI windows, waits for every close to finish, then opens a new window. The
 * opened window can be placed under a parent object and bound to a different owner through a new
 * context, while the close calls use the original context.
 */
namespace EldeVia.UI
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using EldeVia;
	using EldeVia.CAT;
	using UnityEngine;

	[CATegory("Action/UI")]
	[CATDescription("Closes a UI Screen, and after the close transition is completed, another screen is opened.")]
	public class CloseAndOpenUIAction : CATYieldAction
	{
		[Tooltip("The Screen to close.")]
		public CATarget windowToClose;
		[Tooltip("The Screen to open after screenName is closed.")]
		public UIWindow windowToOpen;
		public CATarget parent = new CATarget(CATargetType.None);
		public CATarget bindingTarget = new CATarget(CATargetType.None);

		protected override IEnumerator DoAction(CATContext context)
		{
			IUIService uiService = Conductor.GetConductor().GetLocalServiceByInterface<IUIService>();
			if(uiService == null)
			{
				yield break;
			}

			List<Deferred> dlist = new List<Deferred>();
			// Targets without a UIWindow are skipped; the closes run together and are awaited as
			// one group before anything opens.
			windowToClose.WithTargets (context, delegate(GameObject obj) {
				
				UIWindow win = obj.GetComponent<UIWindow>();
				if(win == null)
				{
					return;
				}
				dlist.Add(uiService.CloseUIElement(win, context));
			});
			yield return Deferred.GatherResults(dlist);

			// The owner is changed only on a new context built from the current one; when
			// bindingTarget yields no object, the new context's owner is left as it was built.
			CATContext newContext = new CATContext(context);
			GameObject par = parent.First (context);
			Transform tra = null;
			if (par != null) 
			{
				tra = par.transform;
			}
			GameObject newOwner = bindingTarget.First (context);
			if(newOwner != null)
			{
				newContext.owner = newOwner;
			}
			yield return uiService.OpenUIElement(windowToOpen, newContext, tra);
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> ret = base.Validate();
			ret.AddRange(ValidateField("windowToClose"));
			ret.AddRange(ValidateField("parent"));
			ret.AddRange(ValidateField("bindingTarget"));
			if(windowToClose.type == CATargetType.None)
			{
				ret.Add(ValidationResult.Warning(this, "windowToClose", "Window to close is None, so nothing will close."));
			}
			// A missing window to open is an error, while an empty close target is only a warning
			// because opening still works.
			if(windowToOpen == null) 
			{
				ret.Add(ValidationResult.Error(this, "windowToOpen", "Must set the window to open!"));
			}
			return ret;
		}
	}
}
