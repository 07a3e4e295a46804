/*
 * Untyped value contract. It covers naming within a ValueHolder namespace, reading and writing as
 * object under a context, subscribing callbacks to CATEvents, reporting the value type and
 * flagging a change.
 */
using System;

namespace EldeVia.CAT.Values
{
    public interface ICATValue
    {
        void SetNameSpace(ValueHolder ns, string name);
        object GetGenericValue(CATContext context);
        void SetGenericValue(CATContext context, object val);
        /// <summary>
        /// once defaults to false, and the call returns an EventSubscription for the registered
        /// callback.
        /// </summary>
        EventSubscription Subscribe(CATContext context, Action<CATEvent> callback, bool once = false);
        Type GetValueType();
        void MarkChanged(CATContext context);
    }
}
