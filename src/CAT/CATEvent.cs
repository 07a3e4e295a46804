/*
 * Defines the event payload and the subscription handles returned when code listens for events. An
 * EventSubscription unsubscribes from its manager, or from the global table when it has none; the
 * delayed and multi variants forward Unsubscribe to one inner handle or to many.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace EldeVia.CAT
{	
	public class CATEvent
    {
        public GameObject source;
        public string name;
        public object data;
		public CATContext context;

        public CATEvent( GameObject src, string nm, object dat )
        {
            source = src;
            name = nm;
            data = dat;
        }

        public CATEvent( GameObject src, string nm, object dat, CATContext ctxt )
        {
            source = src;
            name = nm;
            data = dat;
            context = ctxt;
        }
    }

    public class EventSubscription
    {
        public Action<CATEvent> callback;
        public bool once;
        public string eventName;
        public ICATEventManager manager;
        
        protected EventSubscription(){}
        
        public EventSubscription( Action<CATEvent> cb, bool one, string eName, ICATEventManager mgr )
        {
            callback = cb;
            once = one;
            eventName = eName;
            manager = mgr;
        }

        public virtual void Unsubscribe()
        {
            // A null manager means the subscription belongs to the global table kept by
            // CATEventManager.
            if ( manager == null )
                CATEventManager.UnsubscribeGlobal( eventName, this );
            else
                manager.Unsubscribe( eventName, this );

            // Clearing callback makes a dispatch already in progress skip this subscription, since
            // the fire loops ignore null callbacks.
            manager = null;
            callback = null;
        }
    }

    public class DelayedEventSubscription : EventSubscription
    {
        public EventSubscription subscription;

        public override void Unsubscribe()
        {
            // Does nothing until an inner subscription has been assigned.
            if ( subscription != null )
                subscription.Unsubscribe();
        }
    }

    public class MultiEventSubscription : EventSubscription
    {
        List<EventSubscription> events = new List<EventSubscription>();

        public void AddEvent( EventSubscription evt )
        {
            events.Add( evt );
        }

        public override void Unsubscribe()
        {
            for ( int i = 0; i < events.Count; i++ )
                events[i].Unsubscribe();

            // Clearing the list makes a second Unsubscribe do nothing.
            events.Clear();
        }
    }
}
