/*
 * Opens a new UI window first and waits for it, then closes the targeted windows and waits for all
 * of those closes. The new window can be parented and bound to another owner through a new
 * context, while the closes use the original context.
 */
namespace EldeVia.UI
{
	using System.Collections;
	using System.Collections.Generic;
	using EldeVia.CAT;
	using UnityEngine;

	[CATegory("Action/UI")]
	[CATDescription("Closes a UI Screen, and after the close transition is completed, another screen is opened.")]
	public class OpenAndCloseUIAction : CATYieldAction
	{
		[Tooltip("The Screen to open after screenName is closed.")]
		public UIWindow windowToOpen;
		[Tooltip("The Screen to close.")]
		public CATarget windowToClose;
		public CATarget parent = new CATarget(CATargetType.None);
		public CATarget bindingTarget = new CATarget(CATargetType.None);

		protected override IEnumerator DoAction(CATContext context)
		{
			IUIService uiService = Conductor.GetConductor().GetLocalServiceByInterface<IUIService>();
			if(uiService == null)
			{
				yield break;
			}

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
			// Close targets are resolved only after the open has finished.
			yield return uiService.OpenUIElement(windowToOpen, newContext, tra);

			List<Deferred> dlist = new List<Deferred>();
			// Targets without a UIWindow are skipped, and the remaining closes run together.
			windowToClose.WithTargets (context, delegate(GameObject obj) {
				
				UIWindow win = obj.GetComponent<UIWindow>();
				if(win == null)
				{
					return;
				}
				dlist.Add(uiService.CloseUIElement(win, context));
			});
			yield return Deferred.GatherResults(dlist);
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
			// A missing window to open is an error, while an empty close target is only a warning.
			if(windowToOpen == null) 
			{
				ret.Add(ValidationResult.Error(this, "windowToOpen", "Must set the window to open!"));
			}
			return ret;
		}
	}
}
