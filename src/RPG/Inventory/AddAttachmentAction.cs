/*
 * Adds one attachment object to the inventory item on each target, then waits until every addition
 * has completed.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.RPG.Inventory {
    [CATegory("Action/RPG/Inventory")]
    [CATDescription("Add an attachment to an item.", new string[] {
        "item: The item to add the attachment to.",
        "attachment: The attachment to add.",
    })]
    public class AddAttachmentAction : CATYieldAction {
        [Tooltip("The item to add the attachment to.")]
        public CATarget item;
        [Tooltip("The attachment to add.")]
        public GameObjectValue attachment;

        // Runs as a coroutine, and stops without doing anything if the attachment has no value or
        // lacks an Attachment component.
        protected override IEnumerator DoAction(CATContext context) {
            var dlist = new List<Deferred>();
            var attgo = attachment.GetValue(context);
            if(attgo == null) {
                yield break;
            }
            var att = attgo.GetComponent<Attachment>();
            if(att == null) {
                yield break;
            }
            item.WithTargets(context, (GameObject obj) => {
                // Targets without an InventoryItem are skipped, and the same Attachment is passed
                // to every remaining item.
                var itm = obj.GetComponent<InventoryItem>();
                if(itm == null) {
                    return;
                }
                dlist.Add(itm.AddAttachment(context, att));
            });
            // Yielding the gathered deferred keeps the action running until all the AddAttachment
            // calls resolve; with no matching items, the list is empty.
            yield return(Deferred.GatherResults(dlist));
        }

        public override List<ValidationResult> Validate() {
            var res = base.Validate();
            res.AddRange(ValidateField("item"));
            res.AddRange(ValidateField("attachment"));
            return(res);
        }
    }
}
