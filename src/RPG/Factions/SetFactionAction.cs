/*
 * Sets each target's disposition toward one faction to a fixed value, recording the prior value so
 * the change can be undone. DoAction fills managers and oldValues in step and Revert restores each
 * value with SetDisposition.
 */
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.RPG.Factions
{
    [CATegory("Action/RPG/Factions")]
    [CATDescription("Sets the disposition of a target towards a faction.", "target: The target with a FactionManager to set the disposition of.", "factionName: The name of the faction to set the disposition of.", "amount: The amount to set the disposition to.")]
    public class SetFactionAction: CATRevertOnStopAction
    {
        // The target with a FactionManager to set the disposition of.
        [Tooltip("The target with a FactionManager to set the disposition of.")]
        public CATarget target;
        // The name of the faction to set the disposition of.
        [Tooltip("The name of the faction to set the disposition of.")]
        public StringValue factionName;
        // The amount to set the disposition to.
        [Tooltip("The amount to set the disposition to.")]
        public IntegerValue disposition;

        private List<FactionManager> managers;
        private List<int> oldValues;
        /// <summary>
        /// Captured once in DoAction so Revert writes back to the same faction entry.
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
                // Recorded before overwriting; when no explicit entry existed the Faction asset's
                // value is recorded, so Revert leaves an explicit entry with that value.
                oldValues.Add(mgr.GetBaseDisposition(fname));

                // SetDisposition ignores the Faction asset, so the value is stored as given:
                // setting 10 stores 10 whatever the asset says.
                mgr.SetDisposition(fname, this.disposition.GetValue(context));
            });
        }

        protected override void Cleanup()
        {
            base.Cleanup();
            this.managers = null;
            // Revert must run before this, since the lists are cleared here.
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
            results.AddRange(ValidateField("disposition"));
            return results;
        }
    }
}
