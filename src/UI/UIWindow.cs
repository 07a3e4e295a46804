/*
 * Splits a window's child actions into start and stop actions by the Stop action type. Open hands
 * the caller's context to its DataBindBase children. It then fires OnOpened either at once, when a
 * StateMachine is present, or after the start actions finish. Close runs the stop actions, then
 * notifies the bindings and fires OnClosed.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;

namespace EldeVia.UI
{
	[CATAllowSubObjects(typeof(CATAction))]
	[CATAllowChildActionTypes(CATActionType.Stop)]
	[RequireComponent(typeof(CanvasGroup))]
	public class UIWindow : CATEventManager
	{
		public UIWindowType windowType;

		public List<CATAction> StartActions
		{
			get
			{
				return FilterChildren<CATAction>(act => !act.HasActionType(CATActionType.Stop));
			}
		}
		public List<CATAction> StopActions
		{
			get
			{
				return FilterChildren<CATAction>(act => act.HasActionType(CATActionType.Stop));
			}
		}

		public Deferred Open(CATContext context)
		{
			CATContext newContext = new CATContext(context, gameObject);

			// The filter returns false for every item, so it serves only to visit the bindings;
			// they receive the caller's context, not newContext.
			FilterChildren<DataBindBase>(arg => {
				arg.SetContext(context);
				return false; });

			if(GetComponent<StateMachine>() != null)
			{
				FireEvent("OnOpened");
				return Deferred.Succeed(true);
			}

			return RunActions(StartActions, newContext).AddCallback((result, args) => {
				FireEvent("OnOpened"); 
				return result; 
			});
		}
		public Deferred Close(CATContext context)
		{
			CATContext newContext = new CATContext(context, gameObject);

			return RunActions(StopActions, newContext).AddCallback((result, args) => {
				DataBindBase[] binds = GetComponentsInChildren<DataBindBase>();
				for(int i = 0; i < binds.Length; i++)
				{
					binds[i].OnClose();
				}

				FireEvent("OnClosed"); 
				return result; 
			});
		}
	}
}
