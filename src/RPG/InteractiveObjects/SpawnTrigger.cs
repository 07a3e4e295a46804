/*
 * Fires whenever a target's StateMachine reports that it spawned objects, and passes along the
 * spawned objects. StartListening subscribes to OnSpawned on each target, and StopListening
 * removes those subscriptions.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using EldeVia.CAT;

namespace EldeVia.RPG.InteractiveObjects {
    [CATegory("Trigger/RPG/Interactive Objects")]
    [CATDescription("Fires when a target spawns something using a SpawnerBehavior.", new string[] {
        "target: The target to check for spawns.",
    })]
    public class SpawnTrigger : CATrigger {
        [Tooltip("The target to check for spawns.")]
        public CATarget target;

        List<EventSubscription> subs;

        // Reported as fire-on-only, which matches Fire(true, ...) being the only fire call here.
        public override CATriggerType TriggerType {
            get { return CATriggerType.FiresOnOnly; }
        }

        public override Deferred StartListening(CATContext context, TriggerCallback callback) {
            if(IsListening) { return(base.StartListening(context, callback)); }
            var res = base.StartListening(context, callback);
            subs = new List<EventSubscription>();
            target.WithTargets(context, (GameObject obj) => {
                // Only the first StateMachine on the target object itself is used; targets without
                // one are skipped.
                var sim = obj.GetComponent<StateMachine>();
                if(sim == null) { return; }
                subs.Add(sim.Subscribe("OnSpawned", (CATEvent ev) => {
                    // The event data becomes the fired objects; if it is not a List<GameObject>,
                    // null is passed instead.
                    Fire(true, ev.data as List<GameObject>);
                }));
            });
            return(res);
        }
        
        public override void StopListening() {
            // The guard keeps a second stop from touching the subscription list after it has been
            // cleared.
            if(!IsListening) { return; }
            for(var i = 0; i < subs.Count; i++) { subs[i].Unsubscribe(); }
            subs = null;
            base.StopListening();
        }

        public override List<ValidationResult> Validate() {
            var res = base.Validate();
            res.AddRange(ValidateField("target"));
            return(res);
        }
    }
}
