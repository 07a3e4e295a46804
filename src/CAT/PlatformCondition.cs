/*
 * Passes only when the running Unity platform is exactly the RuntimePlatform chosen in platform;
 * it reads nothing from the context and adds no targets.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace EldeVia.CAT
{
    [CATegory("Condition/Utility")]
    [CATDescription(
        "Checks the platform against the current running platform.",
        "platform: Build platform to check for."
        )]
    public class PlatformCondition : CATCondition
    {
        public RuntimePlatform platform;

        protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
        {
            // This is an exact enum match, so the editor and the player for the same system are
            // distinct values.
            if(Application.platform.Equals(platform))
            {
                return Deferred.Succeed(true);
            }

            return Deferred.Succeed(false);
        }
    }
}
