/*
 * Gives the analytics actions a shared way to attach extra event parameters: each visited child
 * component that is an ICATValue becomes a dictionary entry keyed by its object name.
 */
using System;
using System.Collections.Generic;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    [CATegory("Action/Analytics")]
    public abstract class BaseAnalyticsAction : CATInstantAction
    {
        protected BaseAnalyticsAction()
        {

        }

        protected Dictionary<string, object> GetEventData(CATContext context)
        {    
            var res = new Dictionary<string, object>();
            FilterChildren<CATCustomMonoBehaviour>(delegate(CATCustomMonoBehaviour arg)
            {
                var value = arg as ICATValue;
                if (value == null)
                {
                    return false;
                }
                // Assigning through the indexer means that if two children share a name, only the
                // value visited last is kept.
                res[arg.name] = value.GetGenericValue(context);
                return false;
            }, false);
            return res;
        }
    }
}
