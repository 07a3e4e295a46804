using System;
using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;
using EldeVia.Areas;

namespace EldeVia.CAT
{
    /// <summary>
    /// Payload passed to the listen deferred when listening ends: the last fired state, before
    /// negation, and its targets.
    /// </summary>
    public class TriggerResults
    {
        public bool state;
        public List<GameObject> targets;

        public TriggerResults(bool state_, List<GameObject> targets_)
        {
            state = state_;
            targets = targets_;
        }
    }
    /// <summary>
    /// A base class respresenting a CATrigger, this can be added as a child of a ManualActionStateMachine to provide triggers
    /// </summary>
    [CATegory("Trigger")]
    [CATAllowSubObjects]
    public abstract class CATrigger : CATComponent
    {
        public delegate void TriggerCallback(CATrigger trigger, bool state, List<GameObject> targets );

        /// <summary>
        /// If true, this CATrigger will start with a check of the state. This is automatic if the trigger allows it.
        /// </summary>
        [Tooltip("Check the state when the trigger starts and immediately fire if the state is true.")]
        public bool checkOnStart = true;

        /// <summary>
        /// If true, this CATrigger will negate the state it is listening to.
        /// </summary>
        [Tooltip("Negate the output of this trigger")]
        public bool negate       = false;

        /// <summary>
        /// If true, this CATrigger will only fire once. This will generally trigger the StateMachineBehaviour to
        /// stop listening to the trigger. 
        /// </summary>
        [Tooltip("Only fire the trigger once and then stop listening.")]
        public bool fireOnce     = false;

        /// <summary>
        /// Set at the end of StartListening, after the area subscription is made.
        /// </summary>
        protected TriggerCallback callback;
        protected Deferred        listenDeferred = null;
        protected bool            triggered      = false;
        protected List<GameObject> newTargets    = null;

        private EventSubscription areaChange = null;

        /// <summary>
        /// Returns true if the trigger is listening.
        /// </summary>
        public virtual bool        IsListening
        {
            // Listening is defined solely by a pending deferred; StopListening clears it before
            // invoking its callback.
            get { return listenDeferred != null; }
        }

        public virtual CATriggerType TriggerType
        {
            get { return CATriggerType.FiresOnAndOff; }
        }

        public virtual bool ReloadOnAreaChange
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Reports the last fired state with negate applied, matching what the callback received.
        /// </summary>
        public bool Triggered
        {
            get
            {
                if (negate)
                    return !triggered;
                return triggered;
            }
        }

        public virtual Deferred StartListening(CATContext context, TriggerCallback callback)
        {
            // Repeated calls return the same deferred without resetting state or replacing the
            // callback.
            if (IsListening)
                return listenDeferred;

            triggered     = false;
            listenDeferred = new Deferred();
            Conductor cond = Conductor.GetConductor();
            if (cond != null)
            {
                IAreaService area = cond.GetLocalServiceByInterface<IAreaService>();
                if (area != null && ReloadOnAreaChange)
                {
                    // On area change the trigger restarts with the same context and callback;
                    // StopListening resolves the old deferred and StartListening creates a new
                    // one.
                    areaChange = CATEventManager.SubscribeGlobal("OnAreaChange", (evt) =>
                    {
                        StopListening();
                        StartListening(context, callback);
                    }, false);
                }
            }

            this.callback = callback;
            return listenDeferred;
        }

        /// <summary>
        /// Fires are ignored unless listening, so nothing reaches the callback after StopListening.
        /// </summary>
        protected void Fire(bool state, List<GameObject> targets )
        {
            if (!IsListening)
                return;

            // The raw state is stored; negation is applied only to the callback argument and to
            // Triggered.
            triggered = state;
            newTargets = targets;
            if (callback != null)
                if (negate)
                    callback(this, !state, targets);
                else
                    callback(this, state, targets);

            // Stopping after the callback lets the callback see the trigger still listening during
            // the fire.
            if (fireOnce)
                StopListening();
        }

        /// <summary>
        /// Fires on with no targets, for triggers whose event names no object.
        /// </summary>
        protected void Fire()
        {
            Fire(true, new List<GameObject>());
        }

        public virtual void StopListening()
        {
            if (!IsListening)
                return;

            if (areaChange != null)
                areaChange.Unsubscribe();

            // The field is cleared before Callback runs, so anything the callback does sees
            // IsListening as false and a re-entrant StopListening returns early.
            Deferred ret = listenDeferred;
            listenDeferred = null;
            ret.Callback(new TriggerResults( triggered,newTargets));
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> ret = base.Validate();
            if ( transform.parent == null )
            {
                ret.Add(ValidationResult.Warning(this, string.Empty, "Please move this Trigger to be a child of a Game Object that will run it (such as a State Machine, State, or Quest)"));
            }

            // With no parent an empty array is used so the type checks below still run without a
            // null check.
            CATAction[] parentActions = transform.parent == null ? _emptyCatActions : transform.parent.GetComponentsInChildren<CATAction>();
            switch( TriggerType )
            {
                case CATriggerType.FiresOnAndOff:
                    //We are all good, this is the case we want
                    break;

                // A trigger that only fires on gives no off signal, so continuous actions under
                // the same parent would never be stopped.
                case CATriggerType.FiresOnOnly:
                    //We have a potentially continutous action
                    for ( int i = 0; i < parentActions.Length; i++ )
                    {
                        if ( parentActions[i].IsContinuous )
                        {
                            ret.Add(ValidationResult.Warning(this, string.Empty, string.Format("CATAction [{0}] is continuous and will never be turned off when this trigger is fired as it only fires ON", parentActions[i].name)));
                        }
                    }
                    break;

                case CATriggerType.TargetedTrigger:
                    break;
            }
            return ret;
        }
        private static readonly CATAction[] _emptyCatActions = new CATAction[0];

        /// <summary>
        /// Disabling the component ends listening and resolves the deferred, also dropping the area
        /// subscription.
        /// </summary>
        protected virtual void OnDisable()
        {
            if ( IsListening )
            {
                StopListening();
            }
        }
    }
}
