/*
 * Rolls a weighted loot table a random number of times and writes the result into storeIn.
 * DoAction picks the roll count from minimumRollCount and maximumRollCount, waits for the table's
 * Deferred roll, and optionally swaps each item for a new instance. It then stores either the
 * items' GameObjects or the items themselves, chosen by the kind of list storeIn currently holds.
 */
namespace EldeVia.RPG.Loot {
    using System.Collections;
    using System.Collections.Generic;
    using CAT;
    using CAT.Values;
    using UnityEngine;

    [CATegory( "Action/RPG/Loot" )]
    [CATDescription("Roll some loot on a table and store it in a value.",
    new string[] {
        "lootTable: The loot table to roll on.",
        "minimumRollCount: The minimum loot rolls to make.",
        "maximumRollCount: The maximum loot rolls to make.",
        "instantiate: Create a new instance of the loot.",
        "storeIn: Value to store the new loot in. Must be a list."
    })]
    public class GenerateLootAction : CATYieldAction {
        [Tooltip("The loot table to roll on.")]
        public WeightedLootTableValue lootTable;
        [Tooltip("The minimum loot rolls to make.")]
        public IntegerValue minimumRollCount;
        [Tooltip("The maximum loot rolls to make.")]
        public IntegerValue maximumRollCount;
        [Tooltip("Create a new instance of the loot.")]
        public BoolValue instantiate;
        [Tooltip("Value to store the new loot in. Must be a list.")]
        public ValueReference storeIn;

        protected override IEnumerator DoAction( CATContext context ) {
            int minRoll = minimumRollCount.GetValue( context );
            int maxRoll = maximumRollCount.GetValue( context );

            // Unity's integer Random.Range excludes its maximum, so this keeps at least one
            // possible count. Min 2 and max 2 become max 3 and always roll 2, while min 1 and max
            // 4 roll 1 to 3.
            if (maxRoll < minRoll + 1) {
                maxRoll = minRoll + 1;
            }

            WeightedLootTable table = lootTable.GetValue( context );
            Deferred dfrd = table.RollLoot( context, Random.Range( minRoll, maxRoll ) );

            // The coroutine resumes after the roll's Deferred has a result.
            yield return dfrd;

            List<LootTableItem> loot = dfrd.result as List<LootTableItem>;
            if (instantiate.GetValue( context )) {
                for (int i = 0; i < loot.Count; i++) {
                    // Each entry is replaced in place by its copy, so the stored list holds the
                    // new instances.
                    loot[i] = Object.Instantiate( loot[i] );
                }
            }

            ICATValue val = storeIn.GetValue( context );
            // A GameObject list receives each item's gameObject, a LootTableItem list receives the
            // item list itself, and any other value is left unchanged.
            if (val is ICATListValue<GameObject>) { 
                List<GameObject> storeList = new List<GameObject>();

                for (int i = 0; i < loot.Count; i++) {
                    storeList.Add( loot[i].gameObject );
                }

                storeIn.SetValue( context, storeList );
            } else if (val is ICATListValue<LootTableItem>) {
                storeIn.SetValue( context, loot );
            }
        }

        public override List<ValidationResult> Validate() {
            List<ValidationResult> result = base.Validate();

            result.AddRange( ValidateField( "lootTable" ) );
            result.AddRange( ValidateField( "minimumRollCount" ) );
            result.AddRange( ValidateField( "maximumRollCount" ) );
            result.AddRange( ValidateField( "instantiate" ) );
            result.AddRange( ValidateField( "storeIn" ) );

            return result;
        }
    }
}
