/*
 * Dispatches named events to subscribers, both per manager object and through one static table
 * shared by the whole program. Subscribe adds a handle to the list for an event name, FireEvent
 * calls every handle in a snapshot of that list and then removes the ones marked once, and
 * Unsubscribe removes a handle. On Start the object also registers its game object with the name
 * service found through the Conductor, and removes it again on destroy if that service still
 * exists.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace EldeVia.CAT
{		
	public abstract class CATEventManager : CATComponent, ICATEventManager
	{
		/// <summary>
		/// Held weakly so this component does not keep the name service alive; OnDestroy only acts
		/// if the target still exists.
		/// </summary>
		private System.WeakReference weakNameService;
		
		protected Dictionary<string, List<EventSubscription>> callbacks = new Dictionary<string, List<EventSubscription>>();
		
		protected virtual void Start()
		{
			RegisterWithNameService();
		}

        protected virtual void OnDestroy()
        {
			if ( weakNameService == null )
				return;

			EldeVia.Name.INameService nameService;
            if ( ( nameService = weakNameService.Target as EldeVia.Name.INameService ) == null )
                return;

			nameService.Remove( this.gameObject );
        }
		
		private void RegisterWithNameService()
		{
			Conductor conductor = Conductor.GetConductor();
			EldeVia.Name.INameService nameService = null;
			if ( conductor != null )
			{
				// Nothing is registered when there is no conductor or it has no name service.
				weakNameService = new System.WeakReference( conductor.GetLocalServiceByInterface<EldeVia.Name.INameService>() );
				nameService = weakNameService.Target as EldeVia.Name.INameService;
				if ( nameService != null )
					nameService.Register( this.gameObject );
			}
		}
        
        #region Entity
        
        public EventSubscription Subscribe( string eventName, Action<CATEvent> callback, bool once = false )
        {
            if ( !callbacks.ContainsKey( eventName ) )
                callbacks[eventName] = new List<EventSubscription>();
            
            EventSubscription holder = new EventSubscription( callback, once, eventName, this );
            callbacks[eventName].Add( holder );
            
            return holder;
        }
        
        public void Unsubscribe( string eventName, EventSubscription callbackHolder )
        {
            if ( !callbacks.ContainsKey( eventName ) )
                return;
                
            callbacks[eventName].Remove( callbackHolder );
            // Empty lists are dropped so FireEvent's key check exits early for names nobody
            // listens to.
            if ( callbacks[eventName].Count == 0 )
                callbacks.Remove( eventName );
        }
        
        public void FireEvent( string eventName )
        {
            FireEvent( eventName, null );
        }
        
        public void FireEvent( string eventName, object data )
        {
            // Events fired without a context get a new one owned by this game object.
            FireEvent( eventName, data, new CATContext( this.gameObject ) );
        }
        
        public void FireEvent( string eventName, object data, CATContext context )
        {
            if ( !callbacks.ContainsKey( eventName ) )
                return;
            
            CATEvent evt = new CATEvent( this.gameObject, eventName, data, context );
            List<EventSubscription> onceCallbacks = new List<EventSubscription>();
            
            // Callbacks iterate over a copy, so a callback that subscribes or unsubscribes during
            // dispatch does not disturb this loop; newly added handles are first called on the
            // next fire.
            List<EventSubscription> cloneCallback = new List<EventSubscription>( callbacks[eventName] );
            for ( int i = 0; i < cloneCallback.Count; i++ )
            {
                if ( cloneCallback[i].callback == null )
                    continue;
                
                if ( cloneCallback[i].once )
                    onceCallbacks.Add( cloneCallback[i] );

				// An exception in one callback is logged against this object and the remaining
				// callbacks still run.
				try
				{
	                cloneCallback[i].callback( evt );
				}
				catch ( System.Exception e )
				{
					Debug.LogError( e, gameObject );
				}
            }
            
            // Once-only handles are removed after every callback has run, including ones that
            // threw.
            for ( int i = 0; i < onceCallbacks.Count; i++ )
            {
                Unsubscribe( eventName, onceCallbacks[i] );
            }
        }
        
        #endregion
        
        #region Global


        /// <summary>
        /// Static, so every manager and caller share these subscriptions.
        /// </summary>
        static Dictionary<string, List<EventSubscription>> globalCallbacks = new Dictionary<string, List<EventSubscription>>();

        public static EventSubscription SubscribeGlobal( string eventName, Action<CATEvent> callback, bool once = false )
        {
            if ( !globalCallbacks.ContainsKey( eventName ) )
                globalCallbacks[eventName] = new List<EventSubscription>();

            EventSubscription holder = new EventSubscription( callback, once, eventName, null );
            globalCallbacks[eventName].Add( holder );

            return holder;
        }

        public static void UnsubscribeGlobal( string eventName, EventSubscription callbackHolder )
        {
            if ( !globalCallbacks.ContainsKey( eventName ) )
                return;

            // Unlike the per-manager version, an emptied list stays in the table.
            globalCallbacks[eventName].Remove( callbackHolder );
        }

        public static void FireGlobalEvent( GameObject source, string eventName )
        {
            FireGlobalEvent( source, eventName, null );
        }

        public static void FireGlobalEvent( GameObject source, string eventName, object data )
        {
            // Checked before building a default context so nothing is allocated when no one
            // listens.
            if ( !globalCallbacks.ContainsKey( eventName ) )
                return;

            FireGlobalEvent( source, eventName, data, new CATContext( source ) );
        }

        public static void FireGlobalEvent( GameObject source, string eventName, object data, CATContext context )
        {
            if ( !globalCallbacks.ContainsKey( eventName ) )
                return;

            CATEvent evt = new CATEvent( source, eventName, data, context );
            List<EventSubscription> onceCallbacks = new List<EventSubscription>();

            // Same snapshot, error and once-removal rules as FireEvent, with errors logged against
            // source.
            List<EventSubscription> cloneCallback = new List<EventSubscription>( globalCallbacks[eventName] );
            for ( int i = 0; i < cloneCallback.Count; i++ )
            {
                if (cloneCallback[i].callback == null)
                    continue;

                if (cloneCallback[i].once)
                    onceCallbacks.Add(cloneCallback[i]);

				try
				{
	                cloneCallback[i].callback( evt );
				}
				catch ( System.Exception e )
				{
					Debug.LogError( e, source );
				}
            }

            for ( int i = 0; i < onceCallbacks.Count; i++ )
            {
                UnsubscribeGlobal( eventName, onceCallbacks[i] );
            }
        }


        #endregion
	}
}
