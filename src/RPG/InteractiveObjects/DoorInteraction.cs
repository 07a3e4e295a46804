/*
 * Toggles doors as an interaction. CanInteract is true only when the interaction's own Conditions
 * pass and every running DoorBehavior on or under the target objects reports that it can be
 * opened. Interact toggles those doors and calls the base interaction, gathering all deferreds
 * into one. There is no opener field, so doors receive the caller's context unchanged.
 */
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.RPG.Interactions;
using System;


namespace EldeVia.RPG.InteractiveObjects
{
    [CATegory("Interaction/RPG/Interactive Objects")]
    public class DoorInteraction : Interaction
    {
        public CATarget target;

        /// <summary>
        /// Collects one deferred per running DoorBehavior on each target object, the object itself
        /// included, in the order found.
        /// </summary>
        List<Deferred> CallOnDoors(CATContext context, Func<DoorBehavior, Deferred> call)
        {
            List<Deferred> dlist = new List<Deferred>();
            target.WithTargets(context, delegate (UnityEngine.GameObject obj)
            {
                DoorBehavior[] doors = obj.GetComponentsInChildren<DoorBehavior>();
                for (int i = 0; i < doors.Length; i++)
                {
                    if (doors[i].IsRunning)
                    {
                        dlist.Add(call(doors[i]));
                    }
                }
            });
            return dlist;
        }

        public override Deferred CanInteract(CATContext context)
        {
            List<Deferred> dlist = new List<Deferred>();
            dlist.AddRange(CallOnDoors(context, (door) => door.CanOpen(context)));
            // The Conditions deferred is added last and falls under the same all-must-be-true rule
            // as the doors. It gets an empty new-targets list.
            dlist.Add(CheckConditions(Conditions, context, new List<UnityEngine.GameObject>(), evaluationRequirement));

            return Deferred.GatherResults(dlist).AddCallback((res, obj) =>
            {
                // Returns false at the first false entry. With no running doors, only the
                // Conditions result counts. Each entry must unbox to bool.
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
            // base.Interact is called after every door's Toggle has been started, and its deferred
            // is gathered with theirs.
            dlist.AddRange(CallOnDoors(context, door => door.Toggle(context)));
            dlist.Add(base.Interact(context));
            return Deferred.GatherResults(dlist);
        }
    }
}
