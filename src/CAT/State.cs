using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT
{
    //The 'state' CATChild subscribes to events designed to find listeners that are within a certain state
    [CATegory("States")]
    [CATAllowSubObjects(typeof(CATAction))]
    [CATAllowChildActionTypes(CATActionType.Stop)]
    public class State : CATEventManager
    {
        //Optional reference for a state template.
        public State template;

        //Because the run of a state is not all on one frame, and is more of a process. It operates a little differently.
        //When a state is entered, it returns a deferred object that will callback when the state is left.
        //This can allow the execution of a chain of states.
        Deferred runDeferred;

        //Ref to the deferred object of the running start actions.
        public Deferred ActionsDeferred { get; private set; }

        [HideInInspector]
        public bool templateDone = false;

        protected void Awake()
        {
            // templateDone is serialized, so a copy of an already-filled State carries it and
            // skips copying the template's children again. A State naming itself as template is
            // ignored.
            if(template != null && template != this && !templateDone)
            {
                for(int i = 0; i < template.transform.childCount; ++i)
                {
                    // Copied children are parented under this State, so they take part in
                    // StartActions and StopActions.
                    GameObject.Instantiate(template.transform.GetChild(i), transform);
                }

                templateDone = true;
            }
        }

        //Getter for wheather or not we are running.
        public bool IsActive { get { return runDeferred != null; } }

        //Returns a list of the actions in the state
        public virtual List<CATAction> StartActions
        {
            get
            {
                // The name check comes first: an action whose name contains "stop" in any case is
                // never a start action, even if its type is Run. Only an action type equal to Run
                // counts.
                return FilterChildren<CATAction>((action) =>
                {
                    //if the name of the action contains the word Stop, we treat it as an immediate stop
                    if(action.name.ToLower().Contains("stop"))
                        return false;
                    //if the type of action is not Run, it is not a start action.
                    else if(action.actionTypes != CATActionType.None)
                        return false;
                    //otherwise it is for the starting.
                    else
                        return true;
                });
            }
        }

        //Returns a list of actions needed to exit the state.
        public List<CATAction> StopActions
        {
            get
            {
                return FilterChildren<CATAction>((action) =>
                {
                    // Either test is enough. Together with the start filter, no action is both a
                    // start and a stop action.
                    if(action.actionTypes == CATActionType.Stop)
                        return true;

                    //if the name of the action contains the word Stop, we treat it as an immediate stop
                    if(action.name.ToLower().Contains("stop"))
                        return true;

                    return false;
                });
            }
        }

        //Runs the start actions and returns a deferred that completes when the state is left.
        public Deferred Enter(CATContext context)
        {
            //filter our children for actions
            ActionsDeferred = RunActions(StartActions, context);

            //make a new deferred and return it.
            runDeferred = new Deferred();

            // IsActive stays true from here until Leave clears runDeferred.
            return runDeferred;
        }

        //Does cleanup, stops any long running actions.
        public void Leave(CATContext context)
        {
            // Start actions are stopped before any stop action runs.
            ActionsDeferred = null;

            //Stop all of the running actions.
            foreach(CATAction action in StartActions)
            {
                // Stop is called on every start action, whether or not it is still running.
                action.Stop();
            }

            //Run all the exit actions
            foreach(CATAction action in StopActions)
            {
                action.Run(context);
            }

            //Cache the variable foor the null check, because a called callback can
            //call this method, so it needs to be cached to prevent an infinite loop.
            var def = runDeferred;
            // Clearing runDeferred before the callback makes IsActive false. A Leave reached from
            // inside the callback finds nothing left to complete.
            runDeferred = null;

            //Signal the external objects that we are done.
            if(def != null)
                def.Callback(true);
        }

        /// <summary>
        /// Checks that this State is placed under a State Machine
        /// </summary>
        /// <returns>The list of validation results</returns>
        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();

            // A State without a StateMachine parent only raises a warning.
            if(transform.parent == null || transform.parent.GetComponent<StateMachine>() == null)
            {
                results.Add(ValidationResult.Warning(this, string.Empty, "Please move this State to be a child of a State Machine."));
            }

            return results;
        }
    }
}
