/*
 * Sets each target's Toggle to match whether the screen is currently full screen, skipping targets
 * without a Toggle.
 */
using UnityEngine;
using UnityEngine.UI;

namespace EldeVia.CAT
{
	[CATegory("Action/UI")]
	public class SetToggleValueWithCurrentFullScreenAction : CATAction
	{
		public CATarget target;

		public override Deferred Run(CATContext context)
		{
			// A call while already running goes straight to the base without touching the toggles
			// again.
			if (IsRunning)
			{
				return base.Run(context);
			}

			Deferred deferred = base.Run(context);

			target.WithTargets(context, delegate (GameObject obj) {
				Toggle toggle = obj.GetComponent<Toggle>();
				if (toggle == null)
					return;

				toggle.isOn = Screen.fullScreen;
			});
			return deferred;
		}
	}
}
