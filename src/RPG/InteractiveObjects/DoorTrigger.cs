/*
 * Tracks whether the doors under a set of target objects are in the chosen open or closed state,
 * and fires the trigger when that count meets the evaluation requirement. StartListening first
 * counts the running DoorBehavior components and records which targets match. It can then check at
 * once, and it subscribes to each target's OnOpen and OnClose events. Those handlers update the
 * shared match list and call Check, which fires true or false only when the evaluated state
 * changes.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.RPG.InteractiveObjects {
    [CATegory("Trigger/RPG/Interactive Objects")]
    [CATDescription("Trigger that fires when target Door is open.", new string[] {
        "target: The Door(s) to check.",
        "isOpen: Whether to listen for opening or closing.",
        "evaluationRequirement: How many Doors must be in the state to fire.",
    })]
    public class DoorTrigger : CATrigger {
        [Tooltip("The Door(s) to check.")]
        public CATarget target;
        [Tooltip("Whether to listen for opening or closing.")]
        public BoolValue isOpen;
        [Tooltip("How many Doors must be in the state to fire.")]
        public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

        // Event subscriptions created in StartListening, one OnClose and one OnOpen for each
        // CATEventManager on each target.
        List<EventSubscription> subs;
        // Target objects counted as matching; an object appears once per matching door beneath it,
        // and each event handler adds or removes one entry at a time.
        List<GameObject> match;
        // Number of running doors found by the last CallOnDoors pass; Check compares match.Count
        // against it.
        int total;

        // Walks every DoorBehavior on each target and its children, skipping any that are not
        // running, and returns the owning object once for each door the predicate accepts. It
        // resets total as a side effect, so it must run before Check.
        List<GameObject> CallOnDoors(CATContext context, Func<DoorBehavior, bool> call) {
            List<GameObject> res = new List<GameObject>();
            total = 0;
            target.WithTargets(context, (GameObject obj) => {
                var doors = obj.GetComponentsInChildren<DoorBehavior>();
                for(var i = 0; i < doors.Length; i++) {
                    if(doors[i].IsRunning) {
                        total++;
                        if(call(doors[i])) {
                            res.Add(obj);                            
                        }
                    }
                }
            });
            return(res);
        }

        public override Deferred StartListening(CATContext context, TriggerCallback callback) {
            // A second call while already listening only forwards to the base, so the event
            // handlers are not subscribed twice.
            if(IsListening) { return(base.StartListening(context, callback)); }
            var defrd = base.StartListening(context, callback);
            subs = new List<EventSubscription>();
            match = CallOnDoors(context, (DoorBehavior door) => {
                if(isOpen.GetValue(context)) {
                    return(door.isOpen.GetValue(context));
                } else {
                    return(!door.isOpen.GetValue(context));
                }
            });
            // Runs before the subscriptions below exist, so it reflects only the initial scan.
            if(checkOnStart) { Check(context); }
            target.WithTargets(context, (GameObject obj) => {
                var containers = obj.GetComponents<CATEventManager>();
                for(var i = 0; i < containers.Length; i++) {
                    // isOpen is read again on every event, so a closing door leaves the list when
                    // listening for open and joins it when listening for closed.
                    subs.Add(containers[i].Subscribe("OnClose", (CATEvent evt) => {
                        if(isOpen.GetValue(context)) {
                            match.Remove(obj);
                        } else {
                            match.Add(obj);
                        }
                        Check(context);
                    }));
                    subs.Add(containers[i].Subscribe("OnOpen", (CATEvent evt) => {
                        if(isOpen.GetValue(context)) {
                            match.Add(obj);
                        } else {
                            match.Remove(obj);
                        }
                        Check(context);
                    }));
                }
            });
            return(defrd);
        }

        void Check(CATContext context) {
            // With 4 running doors and 1 of them matching, Evaluate receives 1 and 4 along with
            // the requirement.
            var state = EvaluationUtilities.Evaluate(evaluationRequirement, match.Count, total);
            // Fires only on a change; events that leave the evaluated state the same do nothing,
            // because triggered already reflects that state.
            if(state && !triggered) {
                Fire(true, match);
            } else if(!state && triggered) {
                Fire(false, match);
            }
        }
        
        public override List<ValidationResult> Validate() {
            var res = base.Validate();
            res.AddRange(ValidateField("target"));
            res.AddRange(ValidateField("isOpen"));
            return(res);
        }
    }
}
