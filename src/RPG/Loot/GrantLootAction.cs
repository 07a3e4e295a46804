/*
 * Rolls a weighted loot table and grants each rolled item to the target characters. The roll count
 * is chosen as in GenerateLootAction, and the roll is awaited. Then each item's Grant runs with a
 * context whose targets are those of target, and the action finishes only after every grant has
 * resolved.
 */
namespace EldeVia.RPG.Loot {
    using System.Collections;
    using System.Collections.Generic;
    using CAT;
    using CAT.Values;
    using RPG.Inventory;
    using UnityEngine;

    [CATegory( "Action/RPG/Loot" )]
    [CATDescription("Roll loot and grant it to the target.",
    new string[] {
        "target: The target Character to grant loot to.",
        "lootTable: The table to roll on.",
        "minimumRollCount: The minimum number of rolls.",
        "maximumRollCount: The maximum number of rolls."
    })]
    public class GrantLootAction : CATYieldAction {
        [Tooltip("The target Character to grant loot to.")]
        public CATarget target;
        [Tooltip("The table to roll on.")]
        public WeightedLootTableValue lootTable;
        [Tooltip("The minimum number of rolls.")]
        public IntegerValue minimumRollCount;
        [Tooltip("The maximum number of rolls.")]
        public IntegerValue maximumRollCount;

        protected override IEnumerator DoAction( CATContext context ) {
            int minRoll = minimumRollCount.GetValue( context );
            int maxRoll = maximumRollCount.GetValue( context );

            // Keeps Unity's exclusive-max Random.Range non-empty: min 3 and max 3 become max 4,
            // which always gives 3 rolls.
            if (maxRoll < minRoll + 1) {
                maxRoll = minRoll + 1;
            }

            WeightedLootTable table = lootTable.GetValue( context );
            Deferred dfrd = table.RollLoot( context, Random.Range( minRoll, maxRoll ) );

            yield return dfrd;

            List<LootTableItem> loot = dfrd.result as List<LootTableItem>;
            List<Deferred> dlist = new List<Deferred>();

            // Targets are resolved after the roll, and one shared context is passed to every
            // grant.
            CATContext newContext = new CATContext( context, target.GetTargets( context ) );

            for (int i = 0; i < loot.Count; i++) {
                dlist.Add( loot[i].Grant( newContext ) );
            }

            // Waiting on the gathered grants keeps the action running until all of them are done.
            yield return Deferred.GatherResults( dlist );
        }

        public override List<ValidationResult> Validate() {
            List<ValidationResult> result = base.Validate();
            
            result.AddRange( ValidateField( "target" ) );
            result.AddRange( ValidateField( "lootTable" ) );
            result.AddRange( ValidateField( "minimumRollCount" ) );
            result.AddRange( ValidateField( "maximumRollCount" ) );

            return result;
        }
    }
}
