/*
 * Replaces the current targets with the top threat of each given target's ThreatManager and runs
 * the nested actions against that list, optionally storing the first one found.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.RPG.ThreatLists {

        [CATegory("Action/RPG/ThreatList"), CATDescription("Sets the target to the biggest threat of a target.",
        "target: The target to get the biggest threat of.",
        "storeIn: The optional value to store the threat in."
        )]
        public class TargetBiggestThreatAction : ActionList {
            [Tooltip("The target to get the biggest threat of.")]
            public CATarget target;
            [Tooltip("The optional value to store the threat in.")]
            public ValueReference storeIn;

            public override Deferred Run(CATContext context) {
                // The copy carries the caller's context but gets its own targets list, so the
                // outer context's targets field is left unchanged.
                var newContext = new CATContext(context);
                newContext.targets = new List<GameObject>();
                target.WithTargets(context, obj => {
                    var mgr = obj.GetComponent<ThreatManager>();
                    if (mgr == null) return;
                    if(mgr.TopThreat != null) {
                        newContext.targets.Add(mgr.TopThreat);
                    }
                });
                // Only the first top threat is stored; with none found, storeIn keeps its value
                // and the nested actions still run with an empty target list.
                if (newContext.targets.Count > 0) {
                    storeIn.SetValue(context, newContext.targets[0]);
                }
                return base.Run(newContext);
            }

            public override List<ValidationResult> Validate() {
                var results = base.Validate();
                results.AddRange(ValidateField("target"));
                results.AddRange(ValidateField("storeIn"));
                return results;
            }
        }

    }
