using EldeVia.CAT;
using EldeVia.CAT.Values;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.RPG.InteractiveObjects
{
    /// <summary>
    /// Open, close, or toggle the state of a Door.
    /// </summary>
    /// <param name="target">The Door to manipulate.</params>
    /// <param name="doorAction">Whether to open, close, or toggle the state.</param>
    [CATegory("Action/RPG/Interactive Objects")]
    [CATDescription(
        "Open, close, or toggle the state of a Door.",
        "target: The Door to manipulate.",
        "chestAction: Whether to open, close, or toggle the state."
    )]
    public class OpenDoorAction : CATYieldAction
    {
        [Tooltip("The Door to manipulate.")]
        public CATarget target;
        [Tooltip("Whether to open, close, or toggle the state.")]
        public DoorActionType doorAction;

        /// <summary>
        /// Try to call the given function on all doors in the target.
        /// </summary>
        /// <param name="context">The context to execute the action from.<param>
        /// <param name="call">The function to call on the gathered doors.<param>
        private List<Deferred> CallOnDoors(CATContext context, Func<DoorBehavior, Deferred> call)
        {
            // One deferred is collected per running door on each target or in its children. Doors
            // that are not running are not touched.
            List<Deferred> dlist = new List<Deferred>();
            target.WithTargets(context, (obj) =>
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

        /// <summary>
        /// Do the action.
        /// </summary>
        /// <param name="context">The context to execute the action from.<param>
        protected override IEnumerator DoAction(CATContext context)
        {
            // Yielding the gathered deferreds keeps this action from completing until the door
            // operations it started have been gathered.
            yield return Deferred.GatherResults(CallOnDoors(context, (door) =>
            {
                // The same doorAction applies to every collected door.
                switch (doorAction)
                {
                    case DoorActionType.Close:
                        return door.Close(context);
                    case DoorActionType.Open:
                        return door.Open(context);
                    case DoorActionType.Toggle:
                        return door.Toggle(context);
                }
                return null;
            }));
        }

        /// <summary>
        /// Only target is validated, because doorAction is a plain enum field.
        /// </summary>
        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            results.AddRange(ValidateField("target"));
            return results;
        }
    }
}
