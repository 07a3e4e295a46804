/*
 * Carries the owner, target list and named value scope that actions, conditions and events
 * evaluate against.
 */
using UnityEngine;
using System.Collections.Generic;

namespace EldeVia.CAT
{
	using Values;

    public class CATContext
    {
        public GameObject owner;
        public List<GameObject> targets;
        /// <summary>
        /// Copying a context copies the dictionary but not the values in it, so new keys stay local
        /// while the ICATValue objects are shared.
        /// </summary>
        public Dictionary<string, ICATValue> scope = new Dictionary<string, ICATValue>();

        public CATContext()
        {
			targets = new List<GameObject>();
			scope = new Dictionary<string, ICATValue>();
        }
        
        public CATContext( GameObject owner )
        {
            this.owner = owner;
			targets = new List<GameObject>();
			scope = new Dictionary<string, ICATValue>();
        }

        public CATContext( CATContext context )
        {
            owner = context.owner;
            targets = new List<GameObject>( context.targets );
            scope = new Dictionary<string, ICATValue>(context.scope);
        }

        public CATContext( CATContext context, GameObject owner )
        {
            this.owner = owner;
            targets = new List<GameObject>( context.targets );
            scope = new Dictionary<string, ICATValue>(context.scope);
        }

        /// <summary>
        /// Constructors that take an existing context or a plain target list copy the list, whereas
        /// the newTargets constructors keep the caller's list itself, so later changes to that list
        /// show up in the context.
        /// </summary>
        public CATContext(CATContext context, List<GameObject> newTargets)
        {
            owner = context.owner;
            targets = newTargets;
            scope = new Dictionary<string, ICATValue>(context.scope);
        }

        public CATContext(CATContext context, GameObject owner, List<GameObject> newTargets)
        {
            this.owner = owner;
            targets = newTargets;
            scope = new Dictionary<string, ICATValue>(context.scope);
        }

        public CATContext(GameObject owner, List<GameObject> targets)
        {
            this.owner = owner;
            this.targets = new List<GameObject>( targets );
            scope = new Dictionary<string, ICATValue>();
        }

		/// <summary>
		/// Calls callback once per target in list order; does nothing when there are no targets.
		/// </summary>
		public void WithTargets( System.Action<GameObject> callback )
		{
			for ( int i = 0; i < targets.Count; i++ )
				callback( targets[i] );
		}
    }
}
