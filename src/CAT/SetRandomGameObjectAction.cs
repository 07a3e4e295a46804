/*
 * Picks a random GameObject from a list and writes it into a GameObject target, optionally
 * restoring the previous target value when the action stops. An empty or missing list logs an
 * error instead of changing the target. Run saves the original value and context; Stop uses them
 * only when revertOnStop is set and a pick was actually made.
 */
using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;
using UnityEngine.Serialization;

namespace EldeVia.CAT
{
    [CATegory("Action/Random")]
    [CATDescription(
        "Picks a random GameObject from a list and sets it to the targeted value.",
        "target: The value to set the random GameObject to.",
        "gameObjects: The List of GameObjects to randomly pick from.",
        "revertOnStop: Saves the target value and resets it to the target if the Action stops."
    )]
    public class SetRandomGameObjectAction : CATAction
    {
        [FormerlySerializedAs("target")]
        [Tooltip("The value to set the random GameObject to.")]
        public GameObjectValue targetValue = new GameObjectValue(CATargetType.Owner);
        [Tooltip("The List of GameObjects to randomly pick from.")]
        public GameObjectListValue gameObjects;
        [Tooltip("Saves the target value and resets it to the target if the Action stops.")]
        public bool revertOnStop = false;

        private CATContext originalContext;
        private GameObject originalValue;

        public override bool IsContinuous => revertOnStop;
        public override bool IsInstant => !revertOnStop;

        public override Deferred Run(CATContext context)
        {
            // Re-entering while running goes straight to the base, keeping the first pick and the
            // saved original.
            if (IsRunning)
                return base.Run(context);

            Deferred deferredFromBase = base.Run(context);

            List<GameObject> gameObjectsList = gameObjects.GetValue(context);

            // An empty list ends the run early, before the original value is captured, and
            // logs the error.
            if (gameObjectsList == null || gameObjectsList.Count == 0)
            {
                Debug.LogError("Cannot pull a random GameObject from a null or empty List.", this);
                // With revertOnStop on, the action is left running here even though nothing
                // changed; Stop later skips restoring because originalContext was never set.
                if (!revertOnStop)
                    Stop();
                return deferredFromBase;
            }

            originalValue = targetValue.GetValue(context);

            // The int Range excludes its maximum, so with 4 items the index runs from 0 to 3 and
            // every entry can be picked.
            GameObject randomGameObject = gameObjectsList[Random.Range(0, gameObjectsList.Count)];
            targetValue.SetValue(context, randomGameObject);

            if (!revertOnStop)
                Stop();
            else
                originalContext = context;

            return deferredFromBase;
        }

        public override bool Stop()
        {
            if (!IsRunning)
                return false;

            // The null check covers the early exit on an empty list, where no original was
            // captured, so Stop writes nothing when no pick was made.
            if (revertOnStop && originalContext != null)
            {
                targetValue.SetValue(originalContext, originalValue);
                originalContext = null;
            }

            return base.Stop();
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> errorsFromBase = base.Validate();

            errorsFromBase.AddRange(ValidateField("targetValue"));
            errorsFromBase.AddRange(ValidateField(nameof(gameObjects)));

            if (!targetValue.IsReference)
            {
                errorsFromBase.Add(ValidationResult.Error(this, "targetValue",
                    "Target must be a reference or nothing will happen."
                ));
            }

            // Only a literal list is checked for emptiness; a referenced list is read at run time,
            // where Run handles an empty one.
            if (!gameObjects.IsReference)
            {
                if (gameObjects.value == null || gameObjects.value.Count == 0)
                    errorsFromBase.Add(ValidationResult.Error(this, "gameObjects", "GameObjects List cannot be null or empty."));
            }

            return errorsFromBase;
        }
    }
}
