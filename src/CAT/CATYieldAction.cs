using System.Collections;
using UnityEngine;

namespace EldeVia.CAT
{
    /// <summary>
    /// Abstract base class for CATActions that have continuous effect and can be stopped before they are finished.
    /// Continuous behaviours apply some effect continously until they are stopped.
    /// Sub-classes don't override Run, they override DoAction and iterate in this manner:
    /// 
    /// protected override IEnumerator DoAction(CATContext context)
    ///   {
    ///        while ( someCondition )
    ///        {
    ///            // do some work
    ///            yield return null;
    ///        }
    ///        yield break;
    ///    }
    /// 
    /// </summary>
    public abstract class CATYieldAction : CATAction
    {
        /// <summary>
        /// Kept so the running enumerator can be reached after Run returns; it is replaced on each
        /// fresh run.
        /// </summary>
        protected IEnumerator StoredAction;

        /// <summary>
        /// Sub-classes override this with an Enumerator that will perform a continous action 
        /// </summary>
        /// <param name="context">The context.</param>
        protected abstract IEnumerator DoAction(CATContext context);

        public override Deferred Run(CATContext context)
        {
            // A second Run while running starts no new coroutine and only returns what the base
            // class gives for the current run.
            if ( IsRunning )
            {
                return base.Run(context);
            }

            Deferred def = base.Run(context);

            // The wrapper, not DoAction itself, is stored and started so that Stop runs once
            // DoAction's enumerator finishes.
            StoredAction = RunCoroutine(context);
            
            StartCoroutine(StoredAction);
            return def;
        }

        private IEnumerator RunCoroutine( CATContext context )
        {
            // Yielding the nested enumerator runs DoAction to completion as a sub-coroutine before
            // Stop is reached.
            yield return DoAction(context);
            Stop();
        }
    }
}
