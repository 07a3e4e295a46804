/*
 * Maps the running Unity platform to a coarse device class and passes when it matches the
 * configured deviceType. Each case compares Application.platform against a fixed set of
 * RuntimePlatform values and returns true on the first hit. A case with no hit breaks out, as does
 * a deviceType value that no case handles, and both end in false. The condition reads no values
 * from the context and adds nothing to newTargets.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace EldeVia.CAT
{
    [CATegory("Condition/Utility")]
    [CATDescription(
        "Checks the device type.",
        "deviceType: Build device type to check for."
        )]
    public class DeviceTypeCondition : CATCondition
    {
        /// <summary>
        /// Only Desktop, Browser, Console and Mobile have cases below; any other value always
        /// yields false.
        /// </summary>
        public DeviceType deviceType;

        protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
        {
            switch (deviceType)
            {
                // Desktop covers the macOS, Linux and Windows editors and players plus the three
                // Windows Store player architectures, so running in the editor on those systems
                // counts as Desktop.
                case DeviceType.Desktop:
                    if (Application.platform == RuntimePlatform.OSXEditor)
                    {
                        return Deferred.Succeed(true);
                    }
                    if (Application.platform == RuntimePlatform.OSXPlayer)
                    {
                        return Deferred.Succeed(true);
                    }
                    if (Application.platform == RuntimePlatform.LinuxEditor)
                    {
                        return Deferred.Succeed(true);
                    }
                    if (Application.platform == RuntimePlatform.LinuxPlayer)
                    {
                        return Deferred.Succeed(true);
                    }
                    if (Application.platform == RuntimePlatform.WSAPlayerX64)
                    {
                        return Deferred.Succeed(true);
                    }
                    if (Application.platform == RuntimePlatform.WSAPlayerX86)
                    {
                        return Deferred.Succeed(true);
                    }
                    if (Application.platform == RuntimePlatform.WSAPlayerARM)
                    {
                        return Deferred.Succeed(true);
                    }
                    if (Application.platform == RuntimePlatform.WindowsEditor)
                    {
                        return Deferred.Succeed(true);
                    }
                    if (Application.platform == RuntimePlatform.WindowsPlayer)
                    {
                        return Deferred.Succeed(true);
                    }
                    break;
                // Only the WebGL player counts as Browser.
                case DeviceType.Browser:
                    if (Application.platform == RuntimePlatform.WebGLPlayer)
                    {
                        return Deferred.Succeed(true);
                    }
                    break;
                // Console matches only the six platforms listed here; a console platform absent
                // from this list falls through to false.
                case DeviceType.Console:
                    if (Application.platform == RuntimePlatform.WiiU)
                    {
                        return Deferred.Succeed(true);
                    }
                    if (Application.platform == RuntimePlatform.Switch)
                    {
                        return Deferred.Succeed(true);
                    }
                    if (Application.platform == RuntimePlatform.PS4)
                    {
                        return Deferred.Succeed(true);
                    }
                    if (Application.platform == RuntimePlatform.PSM)
                    {
                        return Deferred.Succeed(true);
                    }
                    if (Application.platform == RuntimePlatform.PSP2)
                    {
                        return Deferred.Succeed(true);
                    }
                    if (Application.platform == RuntimePlatform.XboxOne)
                    {
                        return Deferred.Succeed(true);
                    }
                    break;
                // Mobile includes tvOS alongside the iPhone, Android and Tizen players.
                case DeviceType.Mobile:
                    if (Application.platform == RuntimePlatform.IPhonePlayer)
                    {
                        return Deferred.Succeed(true);
                    }
                    if (Application.platform == RuntimePlatform.Android)
                    {
                        return Deferred.Succeed(true);
                    }
                    if (Application.platform == RuntimePlatform.TizenPlayer)
                    {
                        return Deferred.Succeed(true);
                    }
                    if (Application.platform == RuntimePlatform.tvOS)
                    {
                        return Deferred.Succeed(true);
                    }
                    break;
            }

            // Reached whenever the selected case found no match, or when deviceType has no case at
            // all.
            return Deferred.Succeed(false);
        }
    }
}
