/*
 * Keeps the registry of open UI windows, keyed by window name, and creates and destroys them.
 * Initialize must run first: it clones the main canvas and builds one child object per supported
 * resolution. Opening clones the prefab under a mount point, records it, runs the window's open
 * actions and then raises the global Open event. Closing removes the record, runs the close
 * actions, raises Close and destroys the object.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;

namespace EldeVia.UI
{
	[CATegory("Services")]
	public class UIService : ServiceBehaviour, IUIService
	{
		public Canvas MainCanvas;
		public List<GameObject> SupportedResolutionsGO { get; private set; }

		Dictionary<string, UIWindow> _activeUIElements = new Dictionary<string, UIWindow>();

		public void Initialize(Conductor conductor)
		{
			// Instantiate appends "(Clone)" to the name, so the original name is saved and
			// restored.
			string name = MainCanvas.name;
			MainCanvas = GameObject.Instantiate(MainCanvas);
			MainCanvas.name = name;

			SupportedResolutionsGO = new List<GameObject>();
			foreach(Resolution res in Screen.resolutions)
			{
				GameObject go = new GameObject();
				go.transform.parent = transform;
				ResolutionComponent comp = go.AddComponent<ResolutionComponent>();
				comp.Resolution = res;
				go.name = comp.ResolutionString;
				SupportedResolutionsGO.Add(go);
			}
		}

		Transform GetMountPointForWindow(UIWindow screen, Transform parent)
		{
			if (parent != null)
				return parent;

			// Without an explicit parent, the window goes under the canvas child named after its
			// window type; for example, a Panel window goes under the child named Panel. Find
			// returns null if no such child exists.
			return MainCanvas.transform.Find(screen.windowType.ToString());
		}

		public Deferred OpenUIElement(UIWindow screen, CATContext context, Transform parent = null)
		{
			if(screen == null)
			{
				Debug.LogError("Null screen passed to OpenUIElement.");
				return Deferred.Fail(new System.Exception("Screen was null"));
			}

			if(screen.windowType == UIWindowType.Panel)
			{
				// Opening a panel first closes every open window that is not a Dialog, HUD
				// included. The windows are copied into a list first, because closing removes them
				// from the dictionary.
				List<UIWindow> panelElements = new List<UIWindow>();
				foreach(UIWindow open in _activeUIElements.Values)
				{
					if (open != null && open.windowType != UIWindowType.Dialog)
						panelElements.Add(open);
				}

				foreach(UIWindow open in panelElements)
				{
					CloseUIElement(open, context);
				}
			}

			parent = GetMountPointForWindow(screen, parent);


			UIWindow window = GameObject.Instantiate(screen, parent);
			// The clone keeps the prefab's name, which the conditions and triggers look it up by;
			// opening the same prefab again replaces the earlier entry.
			window.name = screen.name;
			_activeUIElements[window.name] = window;

			return window.Open(context).AddCallback((result, args) => {
				CATEventManager.FireGlobalEvent(window.gameObject, window.name + "Open", window);
				return result; }
			);
		}

		public Deferred CloseUIElement(UIWindow window, CATContext context)
		{
			_activeUIElements.Remove(window.name);

			// The entry is removed before the close actions run, so the screen already counts as
			// closed while they play; the Close event and destruction wait for them.
			return window.Close(context).AddCallback((result, args) => {
				CATEventManager.FireGlobalEvent(null, window.name + "Close", window);
				Destroy(window.gameObject);
				return result;
			});
		}

		public Deferred ClosePreviousScreens(UIWindow current, CATContext context)
		{
			List<Deferred> deferreds = new List<Deferred>();
			// Iterates a copy because each CloseUIElement removes an entry; windows that share
			// current's name stay open.
			foreach (UIWindow screen in new List<UIWindow>(_activeUIElements.Values))
			{
				if (screen.name != current.name)
					deferreds.Add(CloseUIElement(screen, context));
			}

			return Deferred.GatherResults(deferreds);
		}

		/// <summary>
		/// Dialogs and the HUD stay open; only the other windows are closed.
		/// </summary>
		public Deferred CloseAllScreens(CATContext context)
		{
			List<Deferred> deferreds = new List<Deferred>();
			List<UIWindow> onlyPanels = new List<UIWindow>();
			foreach (UIWindow open in _activeUIElements.Values)
			{
				if (open != null && open.windowType != UIWindowType.Dialog && open.windowType != UIWindowType.HUD)
					onlyPanels.Add(open);
			}

			foreach (UIWindow open in onlyPanels)
			{
				deferreds.Add(CloseUIElement(open, context));
			}
			return Deferred.GatherResults(deferreds);
		}

		public bool IsUIElementOpen(string screen)
		{
			return _activeUIElements.ContainsKey(screen) ? true : false;
		}

		public UIWindow GetOpenUIElement(string window)
		{
			return _activeUIElements.ContainsKey(window) ? _activeUIElements[window] : null;
		}

		public Deferred DarkenScreen(bool block)
		{
			return null;
		}

		public Deferred Stop()
		{
			return Deferred.Succeed(true);
		}
	}
}
