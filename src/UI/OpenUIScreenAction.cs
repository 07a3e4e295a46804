/*
 * Opens the window prefab through the UI service and waits on the returned deferred. If the parent
 * target resolves, it becomes the mount point; otherwise the service picks one by window type. If
 * the binding target resolves, it replaces the owner in a new context built from the current one,
 * so the caller's context keeps its owner.
 */
using UnityEngine;
using EldeVia.CAT;

namespace EldeVia.UI
{
	[CATegory("Action/UI")]
	[CATDescription("Opens a UI Screen")]
	public class OpenUIScreenAction : CATYieldAction
	{
		[Tooltip("The window to open.")]
		public UIWindow window;
		public CATarget parent = new CATarget(CATargetType.None);
		public CATarget bindingTarget = new CATarget(CATargetType.None);

		protected override System.Collections.IEnumerator DoAction(CATContext context)
		{
			IUIService uiService = Conductor.GetConductor().GetLocalServiceByInterface<IUIService>();
			// With no UI service the action ends at once without opening anything.
			if (uiService == null)
				yield break;

			CATContext newContext = new CATContext(context);

			GameObject par = parent.First(context);
			Transform tra = null;
			if (par != null)
			{
				tra = par.transform;
			}

			GameObject newOwner = bindingTarget.First(context);
			if (newOwner != null)
			{
				newContext.owner = newOwner;
			}

			yield return uiService.OpenUIElement(window, newContext, tra);
		}

		public override System.Collections.Generic.List<ValidationResult> Validate()
		{
			var result = base.Validate();

			result.AddRange(ValidateField("window"));

			if (window == null)
				result.Add(ValidationResult.Error(this, "window", "Window must not be none."));

			return result;
		}
	}
}
