/*
 * An interaction that gates and performs the toggling of switches on its targets. CanInteract
 * combines the CanSwitch answer of each running switch with the interaction's own conditions.
 * Interact toggles each running switch alongside the base interaction. Both methods wait on all
 * their deferred results together.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using EldeVia.CAT;

namespace EldeVia.RPG.InteractiveObjects {
    public class SwitchInteraction : EldeVia.RPG.Interactions.Interaction {
        public CATarget target;

        /// <summary>
        /// Calls the given function on every running SwitchBehavior in each target and its children
        /// and collects the returned deferreds; stopped switches contribute nothing.
        /// </summary>
        private List<Deferred> CallOnSwitches(CATContext context, Func<SwitchBehavior, Deferred> call) {
            List<Deferred> dlist = new List<Deferred>();
            target.WithTargets(context, (GameObject obj) => {
                var switches = obj.GetComponentsInChildren<SwitchBehavior>();
                for(var i = 0; i < switches.Length; i++) {
                    if(switches[i].IsRunning) {
                        dlist.Add(call(switches[i]));
                    }
                }
            });
            return(dlist);
        }

        public override Deferred CanInteract(CATContext context) {
            var dlist = new List<Deferred>();
            dlist.AddRange(CallOnSwitches(context, (SwitchBehavior sw) => {
                return(sw.CanSwitch(context));
            }));
            // The conditions check is always included, so with no running switches the answer
            // depends on the conditions alone.
            dlist.Add(CheckConditions(Conditions, context, new List<GameObject>(), evaluationRequirement));
            return(Deferred.GatherResults(dlist).AddCallback((object res, object[] p) => {
                var reslist = res as List<object>;
                // Each gathered result is unboxed as a bool, and the first false makes the whole
                // answer false.
                for(var i = 0; i < reslist.Count; i++) {
                    if(!(bool)reslist[i]) {
                        return(false);
                    }
                }
                return(true);
            }));
        }

        public override Deferred Interact(CATContext context) {
            var dlist = new List<Deferred>();
            dlist.AddRange(CallOnSwitches(context, (SwitchBehavior sw) => {
                return(sw.Toggle(context));
            }));
            // The base interaction is gathered with the toggles, so the returned deferred
            // completes only after all of them have.
            dlist.Add(base.Interact(context));
            return(Deferred.GatherResults(dlist));
        }
    }
}
