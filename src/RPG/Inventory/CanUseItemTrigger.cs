/*
 * Polls on a coroutine whether the item targets can be used on the character targets, and fires
 * when that answer changes. Each round DoCheck pairs every target holding an InventoryManager with
 * every item target holding an InventoryItem and asks CanUse for each pair. It gathers the results
 * and reduces them with evaluationRequirement. CheckLoop waits for that result, fires true only on
 * a false-to-true change and false only on a true-to-false change, then sleeps checkFrequency
 * seconds. The loop ends on its own once IsListening turns false.
 */
namespace EldeVia.RPG.Inventory {
    using System.Collections;
    using System.Collections.Generic;
    using CAT;
    using CAT.Values;
    using UnityEngine;

    [CATegory("Trigger/RPG/Inventory")]
    [CATDescription("True if the item can be used on the target.",
    new string[] {
        "target: the character to target the item on.",
        "item: the item to use.",
        "checkFrequency: The frequency to check.",
        "evaluationRequirement: how many matches are required."
    })]
    public class CanUseItemTrigger : CATrigger {
        [Tooltip("the character to target the item on.")]
        public CATarget target;
        [Tooltip("the item to use.")]
        public CATarget item;
        [Tooltip("The frequency to check."),]
        public FloatValue checkFrequency = new FloatValue(1.0f);
        [Tooltip("how many matches are required.")]
        public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

        public override Deferred StartListening( CATContext context, CATrigger.TriggerCallback callback ) {
            if (IsListening) {
                return base.StartListening(context, callback);
            }

            Deferred ret = base.StartListening( context, callback );

            // The loop receives this start context and reuses it for every round.
            StartCoroutine(CheckLoop( context ));

            return ret;
        }

        private IEnumerator CheckLoop(CATContext context) {
            List<GameObject> newTargets = new List<GameObject>();
            while (IsListening) {
                Deferred dfrd = DoCheck( context );

                // The coroutine resumes only after this round's gathered Deferred has a result.
                yield return dfrd;

                // Only changes fire: with triggered false, a true result fires true, and a true
                // result on the next round, with triggered now true, fires nothing.
                if (!triggered && (bool)dfrd.result) {
                    Fire( true, newTargets );
                } else if (triggered && !(bool)dfrd.result) {
                    Fire( false, newTargets );
                }

                // The delay is read again each round, so a referenced value can change the polling
                // rate while listening.
                yield return new WaitForSeconds( checkFrequency.GetValue( context ) );
            }
        }

        private Deferred DoCheck(CATContext context) {
            List<Deferred> dfrds = new List<Deferred>();
            target.WithTargets( context, (obj) => {
                InventoryManager mgr = obj.GetComponent<InventoryManager>();
                // A target without an InventoryManager is skipped and adds no result.
                if (mgr == null) {
                    return;
                }
                // CanUse sees a context whose targets are just this one character.
                CATContext newContext = new CATContext(context, new List<GameObject> { obj });
                // Item targets are resolved with the outer context, so every character is paired
                // with the same items; 2 characters and 3 items give 6 results.
                item.WithTargets( context, (iobj) => {
                    InventoryItem invItem = iobj.GetComponent<InventoryItem>();
                    if (invItem == null) {
                        return;
                    }
                    dfrds.Add( invItem.CanUse( newContext ));
                });
            });
            
            // With no pairs at all the check resolves to false at once.
            if (dfrds.Count == 0) {
                return Deferred.Succeed(false);
            }

            return Deferred.GatherResults(dfrds)
                .AddCallback((object result, object[] args) => {
                    // Continuing that case, 2 true results out of 6 go to Evaluate as 2 successes
                    // of 6.
                    List<object> list = result as List<object>;
                    int success = 0;
                    for (int i = 0, c = list.Count; i < c; i++) {
                        if ((bool)list[i]) { 
                            success++;
                        }
                    }
                    return EvaluationUtilities.Evaluate( evaluationRequirement, success, list.Count );
                });
        }

        public override List<ValidationResult> Validate() {
            List<ValidationResult> result = base.Validate();
            result.AddRange(ValidateField("target"));
            result.AddRange(ValidateField("item"));
            result.AddRange(ValidateField("checkFrequency"));
            // Only a literal value can be checked here; a referenced frequency is read at run
            // time.
            if (!checkFrequency.IsReference && checkFrequency.value <= 0f) {
                result.Add(ValidationResult.Error(this,
                    "checkFrequency", "CheckFrequency must be greater than 0."));
            }
            return result;
        }
    }
}
