/*
 * Collects the active child actions and conditions that make up a damage stack, rebuilding the
 * list on every read of Stack.
 */
using System.Collections.Generic;
using EldeVia.CAT;

namespace EldeVia.RPG.Combat
{
    [CATAllowSubObjects(typeof(CATAction), typeof(CATCondition))]
    public class DamageApplicationStack : CATComponent
    {
        public List<CATComponent> Stack
        {
            get
            {
                return FilterChildren<CATComponent>(delegate (CATComponent arg)
                {
                    // Children switched off themselves are skipped, whatever the active state of
                    // their parents.
                    if (!arg.gameObject.activeSelf)
                    {
                        return false;
                    }
                    if ((arg as CATAction) == null && (arg as CATCondition) == null)
                    {
                        return false;
                    }
                    return true;
                }, false);
            }
        }
    }
}
