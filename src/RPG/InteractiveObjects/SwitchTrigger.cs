/*
 * Tracks whether the switches under a set of target objects are in the chosen on or off state, and
 * fires the trigger when that count meets the evaluation requirement. StartListening counts the
 * running SwitchBehavior components, records which targets match, can check at once, and
 * subscribes to each target's OnSwitchOn and OnSwitchOff events. Those handlers update the shared
 * match list and call Check. Check fires true or false only when the evaluated state changes.
 * StopListening removes the subscriptions and drops the list.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.RPG.InteractiveObjects {
    [CATegory("Trigger/RPG/Interactive Objects")]
    [CATDescription("Fires when a Switch is in a specific state.", new string[] {
        "target: The Switch(es) to check the state of.",
        "state: The state to check for.",
        "evaluationRequirement: How many switches must be in the state to fire.",
    })]
    public class SwitchTrigger : CATrigger {
        [Tooltip("The Switch(es) to check the state of.")]
        public CATarget target;
        [Tooltip("The state to check for.")]
        public BoolValue state;
        [Tooltip("How many switches must be in the state to fire.")]
        public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

        // Event subscriptions created in StartListening, one OnSwitchOff and one OnSwitchOn for
        // each CATEventManager on each target.
        List<EventSubscription> subs;
        // Target objects counted as matching; an object appears once per matching switch beneath
        // it, and each event handler adds or removes one entry at a time.
        List<GameObject> match;
        // Number of running switches found by the last CallOnSwitches pass; Check compares
        // match.Count against it.
        int total;

        // Walks every SwitchBehavior on each target and its children, skipping any that are not
        // running, and returns the owning object once for each switch the predicate accepts. It
        // resets total as a side effect, so it must run before Check.
        List<GameObject> CallOnSwitches(CATContext context, Func<SwitchBehavior, bool> call) {
            List<GameObject> res = new List<GameObject>();
            total = 0;
            target.WithTargets(context, (GameObject obj) => {
                var switches = obj.GetComponentsInChildren<SwitchBehavior>();
                for(var i = 0; i < switches.Length; i++) {
                    if(switches[i].IsRunning) {
                        total++;
                        if(call(switches[i])) {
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
            match = CallOnSwitches(context, (SwitchBehavior sw) => {
                if(state.GetValue(context)) {
                    return(sw.state.GetValue(context));
                } else {
                    return(!sw.state.GetValue(context));
                }
            });
            // Runs before the subscriptions below exist, so it reflects only the initial scan.
            if(checkOnStart) { Check(context); }
            target.WithTargets(context, (GameObject obj) => {
                var containers = obj.GetComponents<CATEventManager>();
                for(var i = 0; i < containers.Length; i++) {
                    // state is read again on every event, so a switch turning off leaves the list
                    // when listening for on and joins it when listening for off.
                    subs.Add(containers[i].Subscribe("OnSwitchOff", (CATEvent evt) => {
                        if(state.GetValue(context)) {
                            match.Remove(obj);
                        } else {
                            match.Add(obj);
                        }
                        Check(context);
                    }));
                    subs.Add(containers[i].Subscribe("OnSwitchOn", (CATEvent evt) => {
                        if(state.GetValue(context)) {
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
        
        public override void StopListening() {
            // The guard keeps a second stop from touching the subscription list after it has been
            // cleared.
            if(!IsListening) { return; }
            for(var i = 0; i < subs.Count; i++) { subs[i].Unsubscribe(); }
            subs = null;
            match = null;
            base.StopListening();
        }

        void Check(CATContext context) {
            // This local state hides the BoolValue field of the same name for the rest of Check.
            // With 5 running switches and 3 matching, Evaluate receives 3 and 5.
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
            res.AddRange(ValidateField("state"));
            return(res);
        }
    }
}
