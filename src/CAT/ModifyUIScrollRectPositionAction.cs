/*
 * Scrolls each target's Scroll Rect continuously until the action is stopped, with one coroutine
 * per target visit. Run records each Scroll Rect's starting normalized position. Every frame, the
 * coroutine advances along scrollRamp at a rate set by scrollSpeed and adds the curve value,
 * scaled by frame time, to the enabled axes. Stop optionally writes the recorded positions back
 * and clears the map, and the coroutines exit once they see IsRunning turn false. Validate warns
 * when no target is set or both axes are fixed off.
 */
using EldeVia.CAT.Values;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Collections;

namespace EldeVia.CAT
{
    [CATegory("Action/UI")]
    [CATDescription(
        "Modifies the scroll position of a Scroll Rect.",

        "target: The object where the Scroll Rect component can be found.",
        "scrollHorizontal: Should the horizontal position of the Scroll Rect be modified?",
        "scrollVertical: Should the vertical position of the Scroll Rect be modified?",
        "scrollSpeed: How fast and in what direction should the scroll position be modified. Use a negative value to have the scroll position go down or left.",
        "scrollRamp: A curve to change how fast the scroll position is modified over time.",
        "revertOnStop: If true, the original value will be restored when the action is stopped.")]
    public class ModifyUIScrollRectPositionAction : CATAction
    {
        [Tooltip("The object where the Scroll Rect component can be found.")]
        public CATarget target;

        [Tooltip("Should the horizontal position of the Scroll Rect be modified?")]
        public BoolValue scrollHorizontal;

        [Tooltip("Should the vertical position of the Scroll Rect be modified?")]
        public BoolValue scrollVertical = new BoolValue(true);

        [Tooltip("How fast and in what direction should the scroll position be modified. Use a negative value to have the scroll position go down or left.")]
        public FloatValue scrollSpeed = new FloatValue(0.1f);

        [Tooltip("A curve to change how fast the scroll position is modified over time.")]
        public AnimationCurve scrollRamp = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 1.0f);

        [Tooltip("If true, the original value will be restored when the action is stopped.")]
        public bool revertOnStop;

        /// <summary>
        /// This map is cleared on Stop, so a restore returns to the position each Scroll Rect had
        /// when that run began.
        /// </summary>
        private Dictionary<ScrollRect, Vector2> originalScrollValues = new Dictionary<ScrollRect, Vector2>();

        /// <summary>
        /// Always continuous and never instant, so the scrolling runs until something outside calls
        /// Stop.
        /// </summary>
        public override bool IsContinuous
        {
            get
            {
                return true;
            }
        }

        public override bool IsInstant
        {
            get
            {
                return false;
            }
        }

        public override Deferred Run(CATContext context)
        {
            if (IsRunning)
            {
                return base.Run(context);
            }
            Deferred deferred = base.Run(context);

            // Each visited Scroll Rect starts its own coroutine, and an object without one is
            // skipped.
            target.WithTargets(context, (tg) =>
            {
                ScrollRect scroll = tg.GetComponent<ScrollRect>();
                if (scroll == null)
                {
                    return;
                }

                // Only the first position of a run is recorded, so a Scroll Rect targeted twice
                // cannot overwrite the restore point.
                if (!originalScrollValues.ContainsKey(scroll))
                {
                    originalScrollValues.Add(scroll, scroll.normalizedPosition);
                }

                StartCoroutine(ScrollingRoutine(context, scroll));
            });

            return deferred;
        }

        private IEnumerator ScrollingRoutine(CATContext context, ScrollRect scroll)
        {
            float curvePos = 0;
            // Speed is read once per coroutine, while the axis switches are read every frame and
            // can change mid-scroll.
            float speed = scrollSpeed.GetValue(context);
            do
            {
                // Only the speed's size moves along the ramp: with speed 0.5 or -0.5, the ramp is
                // at 0.5 after one second and at 1 after two.
                curvePos += Time.deltaTime * Mathf.Abs(speed);
                float mod = scrollRamp.Evaluate(curvePos);

                Vector2 newPos = scroll.normalizedPosition;

                if (scrollHorizontal.GetValue(context))
                {
                    // The curve value is the scroll per second, so the offset grows with the ramp.
                    // With the default linear ramp and speed 0.1, about one second in it scrolls
                    // around 0.1 a second.
                    newPos.x = newPos.x + (speed > 0 ? mod : -mod) * Time.deltaTime;
                }

                // The vertical axis uses the same signed offset, so a negative speed moves every
                // enabled axis toward lower normalized values.
                if (scrollVertical.GetValue(context))
                {
                    newPos.y = newPos.y + (speed > 0 ? mod : -mod) * Time.deltaTime;
                }

                // Both axes are written back at once, and a disabled axis keeps the value it was
                // read with.
                scroll.normalizedPosition = newPos;

                // After the yield, the loop tests IsRunning before moving again, so once Stop has
                // run no further step lands on top of a restored position.
                yield return null;
            } while (IsRunning);
        }

        public override bool Stop()
        {
            if(!IsRunning)
            {
                return false;
            }

            // Restoring writes each recorded position back; without revertOnStop the Scroll Rects
            // stay where they scrolled to.
            if (revertOnStop)
            {
                foreach (KeyValuePair<ScrollRect, Vector2> pair in originalScrollValues)
                {
                    pair.Key.normalizedPosition = pair.Value;
                }
            }
            originalScrollValues.Clear();

            return base.Stop();
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            results.AddRange(ValidateField("target", target));
            results.AddRange(ValidateField("scrollHorizontal", scrollHorizontal));
            results.AddRange(ValidateField("scrollVertical", scrollVertical));
            results.AddRange(ValidateField("scrollSpeed", scrollSpeed));

            if (target.type == CATargetType.None)
            {
                results.Add(ValidationResult.Warning(this, "target", "No target is specified, so nothing will happen."));
            }

            // Only literal values can be checked here, because a reference may be true at run
            // time, so any reference suppresses the warning.
            if (!scrollHorizontal.IsReference && !scrollHorizontal.value && !scrollVertical.IsReference && !scrollVertical.value)
            {
                results.Add(ValidationResult.Warning(this, "scrollHorizontal", "Scrolling for both directions is disabled, so nothing will happen."));
                results.Add(ValidationResult.Warning(this, "scrollVertical", "Scrolling for both directions is disabled, so nothing will happen."));
            }

            return results;
        }
    }
}
