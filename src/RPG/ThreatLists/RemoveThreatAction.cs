/*
 * Lowers the threat each source holds on every target that has a ThreatManager, by an amount read
 * from the context. DoAction records each pair's threat before changing it, Revert writes those
 * recorded values back with SetThreat, and Cleanup drops the records.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.RPG.ThreatLists {

    [CATegory("Action/RPG/ThreatList"), CATDescription("Removes threat from a source from a target.",
        "target: The character with a Threat Manager to remove Threat from.",
        "source: The source of the threat.",
        "amount: The amount of threat to remove."
        )]
    public class RemoveThreatAction : CATRevertOnStopAction {
        [Tooltip("The character with a Threat Manager to remove Threat from.")]
        public CATarget target;
        [Tooltip("The source of the threat.")]
        public CATarget source;
        [Tooltip("The amount of threat to remove.")]
        public FloatValue amount;

        /// <summary>
        /// Parallel lists: entry i of managers, oldValues and sources describes one target/source
        /// pair, so all three must be appended together.
        /// </summary>
        List<ThreatManager> managers;
        List<float> oldValues;
        List<GameObject> sources;

        protected override void DoAction(CATContext context) {
            managers = new List<ThreatManager>();
            oldValues = new List<float>();
            sources = new List<GameObject>();
            // Every target is paired with every source; two targets with managers and three
            // sources give six entries, while a target lacking a ThreatManager adds none.
            target.WithTargets(context, obj => {
                var mgr = obj.GetComponent<ThreatManager>();
                if (mgr == null) return;
                source.WithTargets(context, src => {
                    managers.Add(mgr);
                    // Read before RemoveThreat so the saved value is the threat from before the
                    // removal.
                    oldValues.Add(mgr.GetThreat(src));
                    sources.Add(src);
                    mgr.RemoveThreat(src, amount.GetValue(context));
                });
            });
        }

        protected override void Cleanup() {
            base.Cleanup();
            managers = null;
            oldValues = null;
            sources = null;
        }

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
