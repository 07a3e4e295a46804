/*
 * Two combat actions that change a combatant's state directly through its CombatManager.
 * RessurectAction marks each resolved target alive again, and SetCombatTargetAction points each
 * resolved combatant at a chosen combat target. Both skip objects without a CombatManager and
 * validate only their target fields.
 */
using System.Collections.Generic;
using EldeVia.CAT;
using UnityEngine;

namespace EldeVia.RPG.Combat
{
    [CATegory("Action/RPG/Combat"),
     CATDescription("Reset the alive state on a combatant. This is important to do on the player if they are being brought back from the dead.",new string[]{"target: The target(s) to resurrect."})]
    public class RessurectAction : CATInstantAction
    {
        [Tooltip("The target(s) to resurrect.")]
        public CATarget target;

        protected override void DoAction(CATContext context)
        {
            target.WithTargets(context, (obj) =>
            {
                var cm = obj.GetComponent<CombatManager>();
                if (cm == null) return;

                // Only the alive flag is assigned here; no health value is changed by this action.
                cm.IsAlive = true;
            });
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            results.AddRange(ValidateField("target"));
            return results;
        }
    }

    [CATegory("Action/RPG/Combat"),
     CATDescription("Sets the combat target of a combatant.",new string[]{"target: The combatant(s) to set the target of.","combatTarget: The target to use."})]
    public class SetCombatTargetAction : CATInstantAction
    {
        [Tooltip("The combatant(s) to set the target of.")]
        public CATarget target;
        [Tooltip("The target to use.")]
        public CATarget combatTarget;

        protected override void DoAction(CATContext context)
        {
            target.WithTargets(context, (obj) =>
            {
                var cm = obj.GetComponent<CombatManager>();
                if (cm == null) return;

                // combatTarget is resolved again for each combatant, and only the first object it
                // yields is used, so a target that resolves to several objects still assigns one
                // combat target.
                cm.SetTarget(context, combatTarget.First(context));
            });
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            results.AddRange(ValidateField("target"));
            results.AddRange(ValidateField("combatTarget"));
            return results;
        }
    }
}
