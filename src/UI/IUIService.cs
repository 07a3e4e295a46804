/*
 * UI service contract. Opening and closing UIWindow elements, closing earlier or all screens, and
 * darkening the screen each return a Deferred. The window calls take a CATContext, and open
 * elements are queried by a string name.
 */
using UnityEngine;
using EldeVia.CAT;
using UnityEngine.UI;
using EldeVia.CAT.Values;

namespace EldeVia.UI
{
    /// <summary>
    /// HUD is the zero member, so a default UIWindowType reads as HUD.
    /// </summary>
    public enum UIWindowType { HUD, Dialog, Panel, Popup }

    public interface IUIService : IService, ICATEventManager
    {
        /// <summary>
        /// parent defaults to null.
        /// </summary>
        Deferred OpenUIElement(UIWindow screen, CATContext context, Transform parent = null);
        Deferred CloseUIElement(UIWindow screen, CATContext context);
        Deferred DarkenScreen(bool block);
        Deferred ClosePreviousScreens(UIWindow current, CATContext context);
        Deferred CloseAllScreens(CATContext context);
        bool IsUIElementOpen(string screen);
        UIWindow GetOpenUIElement(string screen);
    }
}
