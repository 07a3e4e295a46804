/*
 * Gives every action a run/stop lifecycle built on one Deferred: Run creates it and hands it out,
 * Stop clears it and calls it back with true, and IsRunning is simply whether it exists.
 * CATRevertOnStopAction layers a DoAction, Revert and Cleanup sequence on top, so a subclass
 * either finishes at once or stays running until Stop undoes its effect.
 */
using UnityEngine;
using System.Collections.Generic;

namespace EldeVia.CAT
{
    using Values;

    [CATAllowSubObjects, CATegory("Action")]
    public abstract class CATAction : CATComponent
    {
        /// <summary>
        /// Non-null exactly while the action runs; a second Run while running returns this same
        /// object instead of starting again.
        /// </summary>
        protected Deferred runDeferred;

        public CATActionType actionTypes;

        public virtual bool IsRunning { get { return runDeferred != null; } }
        public virtual bool IsContinuous { get; set; } // still running until explicitly stopped
        public virtual bool IsInstant { get { return false; } } // done after first run

        public virtual Deferred Run(CATContext context)
        {
            if (IsRunning)
                return runDeferred;

            runDeferred = new Deferred();

            return runDeferred;
        }

        /// <summary>
        /// Stop the action.  Returns if the action was running.
        /// </summary>
        public virtual bool Stop()
        {
            if (!IsRunning)
                return false;

            // The field is cleared before the callback runs, so code reacting to the callback sees
            // the action as stopped and may Run it again with a fresh Deferred.
            Deferred deferred = runDeferred;
            runDeferred = null;
            deferred.Callback(true);
            return true;
        }

        protected virtual void OnDisable()
        {
            if (IsRunning)
                Stop();
        }
        /// <summary>
        /// True if any bit of type is set in actionTypes, so a combined mask matches when it shares
        /// even one flag.
        /// </summary>
        public bool HasActionType(CATActionType type)
        {
            return (actionTypes & type) != 0;
        }

        public void AddActionType(CATActionType type)
        {
            actionTypes |= type;
        }

        public void RemoveActionType(CATActionType type)
        {
            actionTypes &= ~type;
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> result = base.Validate();

            if (transform.parent == null)
                result.Add(ValidationResult.Warning(this, "", "Please move this Action to be a child of a Game Object that will run it (such as a State Machine, State, or Quest)"));

            return result;
        }
    }

    public abstract class CATRevertOnStopAction : CATAction
    {
        [Tooltip("Revert the effects when this action stops.")]
        public bool revertOnStop;

        public override bool IsContinuous { get { return revertOnStop; } }

        /// <summary>
        /// When revertOnStop is false the action applies DoAction and stops straight away, so the
        /// returned Deferred has already been called back; otherwise it keeps running until
        /// something calls Stop.
        /// </summary>
        public override Deferred Run( CATContext context )
        {
            if ( IsRunning )
                return base.Run( context );

			Deferred deferred = base.Run( context );

            DoAction( context );

            if ( !revertOnStop )
                Stop();

			return deferred;
        }

        public override bool Stop()
        {
            if ( !IsRunning )
                return base.Stop();

            // Revert runs only in revert mode, but Cleanup runs on every real stop, including the
            // immediate one that Run makes.
            if ( revertOnStop )
                Revert();

            Cleanup();

            return base.Stop();
        }

        protected abstract void DoAction( CATContext context );
        protected abstract void Revert();
        
        protected virtual void Cleanup()
        {
        }
    }

}
