/*
 * Lets a character open or toggle chests as an interaction. CanInteract works in a context whose
 * targets are the openers. There it asks each running ChestBehavior under the targets whether it
 * can be opened, and also runs the interaction's own Conditions. It reports true only if every
 * answer is true. Interact either opens or toggles the same chests, depending on openOnly, then
 * calls the base interaction and gathers all resulting deferreds into one. Validate requires
 * target and opener.
 */
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.RPG.Interactions;
using System;


namespace EldeVia.RPG.InteractiveObjects
{
    [CATegory("Interaction/RPG/Interactive Objects")]
    public class ChestInteraction : Interaction
    {
        [UnityEngine.Tooltip("The target chest(s) to interact with.")]
        public CATarget target;
        [UnityEngine.Tooltip("The character opening the chest.")]
        public CATarget opener;

        [UnityEngine.Tooltip("Only open the chest.")]
        public BoolValue openOnly;

        /// <summary>
        /// Returns one deferred per running ChestBehavior on or under each target object, in the
        /// order found. Components whose IsRunning is false are skipped entirely.
        /// </summary>
        List<Deferred> CallOnChests(CATContext context, Func<ChestBehavior, Deferred> call)
        {
            List<Deferred> dlist = new List<Deferred>();
            target.WithTargets(context, delegate (UnityEngine.GameObject obj)
            {
                ChestBehavior[] components = obj.GetComponentsInChildren<ChestBehavior>();
                for (int i = 0; i < components.Length; i++)
                {
                    if (components[i].IsRunning)
                    {
                        dlist.Add(call(components[i]));
                    }
                }
            });
            return dlist;
        }

        public override Deferred CanInteract(CATContext context)
        {
            List<Deferred> dlist = new List<Deferred>();
            CATContext newContext = new CATContext(context, opener.GetTargets(context));
            dlist.AddRange(CallOnChests(context, (chest) => chest.CanOpen(newContext)));
            // The Conditions check is appended as the last deferred, so it is gathered with the
            // chest answers. It is given the opener context and an empty new-targets list.
            dlist.Add(CheckConditions(Conditions, newContext, new List<UnityEngine.GameObject>(), evaluationRequirement));

            return Deferred.GatherResults(dlist).AddCallback((res, obj) =>
            {
                // Returns false at the first false entry, so one unopenable chest or failing
                // Conditions blocks the interaction. With no running chests, only the Conditions
                // result decides. Each entry must unbox to bool.
                List<object> results = res as List<object>;
                for (int i = 0; i < results.Count; i++)
                {
                    if (!(bool)results[i])
                    {
                        return false;
                    }
                }

                return true;
            });
        }

        public override Deferred Interact(CATContext context)
        {
            List<Deferred> dlist = new List<Deferred>();
            CATContext newContext = new CATContext(context, opener.GetTargets(context));
            // openOnly is read from the outer context. When it is false, Toggle is called on every
            // running chest instead of Open.
            if (openOnly.GetValue(context))
            {
                dlist.AddRange(CallOnChests(context, (chest) => chest.Open(newContext)));
            }
            else
            {
                dlist.AddRange(CallOnChests(context, (chest) => chest.Toggle(newContext)));
            }
            // base.Interact is called only after the chest calls have been started. It gets the
            // outer context, not the opener context, and its deferred is gathered together with
            // theirs.
            dlist.Add(base.Interact(context));
            return Deferred.GatherResults(dlist);
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> v = base.Validate();
            v.AddRange(ValidateField("target"));
            v.AddRange(ValidateField("opener"));
            return v;
        }
    }
}
