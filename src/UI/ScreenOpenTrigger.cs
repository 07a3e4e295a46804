/*
 * Fires on when a named screen opens, with that window's GameObject as the target. It fires off
 * with no targets when the screen closes, driven by global events that UIService raises under the
 * screen's name. The UI service and context are cached in StartListening so the event handlers can
 * look up the open window later. The handlers check the inherited triggered flag: an open is
 * ignored while it is set, and a close while it is not.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using Values = EldeVia.CAT.Values;

namespace EldeVia.UI
{
	/// <summary>
	/// Listens for the global "&lt;name&gt;Open" and "&lt;name&gt;Close" events, firing on when
	/// the screen opens and off when it closes.
	/// </summary>
	public class ScreenOpenTrigger : CATrigger
	{
		[Tooltip("The name of the Screen to open.")]
		public Values.StringValue screenName;

		IUIService _uiService;
		CATContext _context;
		List<EventSubscription> subs;

		public override Deferred StartListening(CATContext context, TriggerCallback callback)
		{
			_uiService = Conductor.GetConductor().GetLocalServiceByInterface<IUIService>();
			_context = context;
			Deferred deferred = base.StartListening(context, callback);

			subs = new List<EventSubscription>();
			// With checkOnStart, a screen that is already open fires immediately, before the
			// subscriptions exist, so an earlier open still counts.
			if (checkOnStart && _uiService.IsUIElementOpen(screenName.GetValue(context)))
			{
				List<GameObject> targets = new List<GameObject>();
				targets.Add(_uiService.GetOpenUIElement(screenName.GetValue(context)).gameObject);
				Fire(true, targets);
			}

			// Event names are the resolved screen name plus Open or Close, the same names
			// UIService fires after opening or closing a window.
			subs.Add(CATEventManager.SubscribeGlobal(screenName.GetValue(context) + "Open", OnOpen));
			subs.Add(CATEventManager.SubscribeGlobal(screenName.GetValue(context) + "Close", OnClose));

			return deferred;
		}

		void OnOpen(CATEvent evt)
		{
			if (triggered)
				return;

			List<GameObject> targets = new List<GameObject>();
			// UIService records the window in its registry before raising the Open event, so this
			// lookup finds the new window.
			targets.Add(_uiService.GetOpenUIElement(screenName.GetValue(_context)).gameObject);
			Fire(true, targets);
		}

		void OnClose(CATEvent evt)
		{
			// A close only counts after an open has triggered, and it fires off with no targets.
			if (!triggered)
				return;

			List<GameObject> targets = new List<GameObject>();
			Fire(false, targets);
		}

		public override void StopListening()
		{
			// The guard keeps a second stop from unsubscribing the same list again.
			if (!IsListening)
				return;

			foreach(EventSubscription sub in subs)
			{
				sub.Unsubscribe();
			}

			base.StopListening();
		}

		public override List<ValidationResult> Validate()
		{
			var result = base.Validate();

			result.AddRange(ValidateField("screenName"));
			if (screenName.referenceTarget.type == CATargetType.None && string.IsNullOrEmpty(screenName.value))
				result.Add(ValidationResult.Error(this, "screenName", "Screen Name must not be empty."));

			return result;
		}
	}
}
