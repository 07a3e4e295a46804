using EldeVia.CAT;
using EldeVia.CAT.Values;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.RPG.InteractiveObjects
{
    /// <summary>
    /// Set the locked state of a Door.
    /// </summary>
    /// <param name="target">The Door(s) to lock/unlock.</param>
    /// <param name="locked">Whether to lock or unlock.</param>
    [CATegory("Action/RPG/Interactive Objects")]
    [CATDescription(
        "Set the locked state of a Door.",
        "target: The Door(s) to lock/unlock.",
        "locked: Whether to lock or unlock."
    )]
    public class LockDoorAction : CATRevertOnStopAction
    {
        [Tooltip("The Door(s) to lock/unlock.")]
        public CATarget target;
        [Tooltip("Whether to lock or unlock.")]
        public BoolValue locked;

        /// <summary>
        /// doors and previousValues are parallel lists, so entry i of each belongs to the same
        /// door.
        /// </summary>
        private List<DoorBehavior> doors;
        private List<bool> previousValues;
        private CATContext cachedContext;

        /// <summary>
        /// Do the action.
        /// </summary>
        /// <param name="context">The context to execute the action from.<param>
        protected override void DoAction(CATContext context)
        {
            doors = new List<DoorBehavior>();
            previousValues = new List<bool>();
            // Revert takes no context, so the one from DoAction is kept for it.
            cachedContext = context;

            target.WithTargets(context, (obj) =>
            {
                // Lock/unlock doors if any exist.
                DoorBehavior[] tempDoors = obj.GetComponentsInChildren<DoorBehavior>();
                for (int i = 0; i < tempDoors.Length; i++)
                {
                    if (tempDoors[i].IsRunning)
                    {
                        doors.Add(tempDoors[i]);
                        // The old state has to be read before SetLocked, or Revert would restore
                        // the new value.
                        previousValues.Add(tempDoors[i].isLocked.GetValue(context));
                        // locked is evaluated again for each door, always with the action's
                        // context.
                        tempDoors[i].SetLocked(context, locked.GetValue(context));
                    }
                }
            });
        }

        protected override void Cleanup()
        {
            base.Cleanup();
            // Dropping the lists releases references to scene components once the action is done.
            doors = null;
            previousValues = null;
            cachedContext = null;
        }

        /// <summary>
        /// Revert the locked values of effected doors to their original values.
        /// </summary>
        protected override void Revert()
        {
            // Only doors that were running when DoAction ran are restored. Doors started later are
            // not changed.
            for (int i = 0; i < doors.Count; i++)
            {
                doors[i].SetLocked(cachedContext, previousValues[i]);
            }
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            results.AddRange(ValidateField("target"));
            results.AddRange(ValidateField("locked"));
            return results;
        }
    }
}
