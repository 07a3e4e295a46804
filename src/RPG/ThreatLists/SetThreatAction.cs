/*
 * Sets the threat each source holds on every target that has a ThreatManager to an amount read
 * from the context, and can undo it. DoAction records each pair's earlier threat, Revert restores
 * those values, and Cleanup discards them. The structure matches the threat-removal action,
 * differing only in calling SetThreat where that one calls RemoveThreat.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.RPG.ThreatLists {

        [CATegory("Action/RPG/ThreatList"), CATDescription("Directly set the amount of threat from a source.",
        "target: The character with a Threat Manager to set Threat of.",
        "source: The source of the threat.",
        "amount: The amount of threat to set."
        )]
        public class SetThreatAction : CATRevertOnStopAction {
            [Tooltip("The character with a Threat Manager to set Threat of.")]
            public CATarget target;
            [Tooltip("The source of the threat.")]
            public CATarget source;
            [Tooltip("The amount of threat to set.")]
            public FloatValue amount;

            /// <summary>
            /// Index-aligned records: managers[i], sources[i] and oldValues[i] together identify
            /// one change to undo.
            /// </summary>
            List<ThreatManager> managers;
            List<float> oldValues;
            List<GameObject> sources;

            protected override void DoAction(CATContext context) {
                managers = new List<ThreatManager>();
                oldValues = new List<float>();
                sources = new List<GameObject>();
                target.WithTargets(context, obj => {
                    var mgr = obj.GetComponent<ThreatManager>();
                    if (mgr == null) return;
                    // amount is evaluated once per target/source pair, inside the inner loop.
                    source.WithTargets(context, src => {
                        managers.Add(mgr);
                        // Captured before SetThreat overwrites it, otherwise Revert would restore
                        // the new value.
                        oldValues.Add(mgr.GetThreat(src));
                        sources.Add(src);
                        mgr.SetThreat(src, amount.GetValue(context));
                    });
                });
            }

            protected override void Cleanup() {
                base.Cleanup();
                managers = null;
                oldValues = null;
                sources = null;
            }

            /// <summary>
            /// Depends on the lists DoAction filled, so it must run before Cleanup sets them to
            /// null.
            /// </summary>
            protected override void Revert() {
                for (var i = 0; i < managers.Count; i++) {
                    managers[i].SetThreat(sources[i], oldValues[i]);
                }
            }

            public override List<ValidationResult> Validate() {
                var results = base.Validate();
                results.AddRange(ValidateField("target"));
                results.AddRange(ValidateField("source"));
                results.AddRange(ValidateField("amount"));
                return results;
            }
        }
    }
