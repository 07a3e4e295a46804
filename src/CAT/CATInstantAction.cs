using UnityEngine;

namespace EldeVia.CAT
{
    /// <summary>  
    /// Specialized CATAction base class for actions that last only a single logical frame.
    /// Sub-classes don't override Run, they override DoAction.
    /// </summary>
    public abstract class CATInstantAction : CATAction
    {
        /// <summary>
        /// Sub-classes override this with the action to take.
        /// </summary>
        /// <param name="context">The context.</param>
        protected abstract void DoAction(CATContext context);

        /// <summary>
        /// Returns true; instant action can never be called "continuous", they always last only a single logical frame.
        /// </summary>
        public override bool IsInstant { get { return true; } }

        /// <summary>
        /// Performs the action, stops and returns the deferred.
        /// </summary>
        /// <param name="context">The context.</param>
        public override Deferred Run(CATContext context)
        {
            // The deferred is taken before DoAction so Stop can complete it; callers receive it
            // already resolved by the time Run returns.
            Deferred def = base.Run(context);
            DoAction(context);
            // Stop always follows DoAction in the same call, which is why an instant action never
            // stays running.
            Stop();
            return def;
        }
    }
}
