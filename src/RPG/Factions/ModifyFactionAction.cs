/*
 * Adds an amount to each target's disposition toward one faction and remembers the prior value so
 * the change can be undone. DoAction fills the managers and oldValues lists in step, and Revert
 * walks them to restore each value with SetDisposition.
 */
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.RPG.Factions
{
    [CATegory("Action/RPG/Factions")]
    [CATDescription("Modifies the disposition of a target towards a faction.", "target: The target with a FactionManager to modify the disposition of.", "factionName: The name of the faction to modify the disposition of.", "amount: The amount to modify the disposition by.")]
    public class ModifyFactionAction: CATRevertOnStopAction
    {
        // The target with a FactionManager to modify the disposition of.
        [Tooltip("The target with a FactionManager to modify the disposition of.")]
        public CATarget target;
        // The name of the faction to modify the disposition of.
        [Tooltip("The name of the faction to modify the disposition of.")]
        public StringValue factionName;
        // The amount to modify the disposition by.
        [Tooltip("The amount to modify the disposition by.")]
        public IntegerValue amount;

        private List<FactionManager> managers;
        private List<int> oldValues;
        /// <summary>
        /// Read once in DoAction so Revert restores the same entry even if the name's source
        /// changes.
        /// </summary>
        private string fname;

        protected override void DoAction(CATContext context)
        {
            this.fname = this.factionName.GetValue(context);
            this.managers = new List<FactionManager>();
            this.oldValues = new List<int>();
            this.target.WithTargets(context, obj =>
            {
                // Load FactionManager.
                FactionManager mgr = obj.GetComponent<FactionManager>();
                if (mgr == null)
                {
                    return;
                }

                managers.Add(mgr);
                // Recorded before modifying. If the target had no explicit entry, this is the
                // Faction asset's value, so Revert leaves an explicit entry holding it rather than
                // removing the entry.
                oldValues.Add(mgr.GetBaseDisposition(fname));

                // The amount is evaluated for each target.
                mgr.ModifyDisposition(fname, amount.GetValue(context));
            });
        }

        protected override void Cleanup()
        {
            base.Cleanup();
            this.managers = null;
            // The lists are null after this, so Revert has to run before Cleanup.
            this.oldValues = null;
        }

        protected override void Revert()
        {
            for (int i = 0; i < this.managers.Count; i++)
            {
                this.managers[i].SetDisposition(this.fname, this.oldValues[i]);
            }
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            results.AddRange(ValidateField("target"));
            results.AddRange(ValidateField("factionName"));
            results.AddRange(ValidateField("amount"));
            return results;
        }
    }
}
