/*
 * Computes a colour from a source colour and an operation, writes it to a target value, and can
 * restore the target's earlier colour when the action stops. Operations that take two colours
 * combine the source with modificationAmount channel by channel. Darken, Lighten, Transparent and
 * Opaque use modificationPercentage, read on a scale of 0 to 100. With revertOnStop off, the
 * action stops itself right after writing. With it on, the action stays running and keeps the old
 * colour and the context until Stop writes that colour back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    [CATDescription("Modifies a Color based on a specified amount and sets the modified Color to the target.",
        "sourceValue: The source Color to modify. The source will not actually be modified unless the source is also the target.",
        "operation: What modification to perform on the source.",
        "modificationAmount: How much the source should be modified by.",
        "targetValue: Where to set the result of the modification.",
        "revertOnStop: When this Action stops, should the previous value be reset to the target?")]
    [CATegory("Action/Values")]
    public class ModifyColorValueAction : CATAction
    {

        [Tooltip("The source Color to modify. The source will not actually be modified unless the source is also the target.")]
        [FormerlySerializedAs("source")]
        public ColorValue sourceValue;

        [Tooltip("What modification to perform on the source.")]
        public ColorOperator operation;

        [Tooltip("How much the source should be modified by if the operation requires another color. Used by Add, Subtact, Multiply, Divide, and Average.")]
        public ColorValue modificationAmount;

        [Tooltip("How much the source should be modified by if the operation requires a percentage. Used by Darken and Lighten.")]
        public FloatValue modificationPercentage;

        [FormerlySerializedAs("target")]
        [Tooltip("Where to set the result of the modification.")]
        public ColorValue targetValue;

        [Tooltip("When this Action stops, should the previous value be reset to the target?")]
        public bool revertOnStop;

        /// <summary>
        /// The target's colour captured at the start of a run, which Stop restores in revert mode.
        /// </summary>
        private Color originalValue;
        /// <summary>
        /// The context of the current run, so the restore writes to the same scope; it is cleared
        /// after use.
        /// </summary>
        private CATContext originalContext;

        public override bool IsContinuous { get { return revertOnStop; } }
        public override bool IsInstant    { get { return !revertOnStop; } }

        public override Deferred Run(CATContext context)
        {
            //Don't run if this action is already running.
            if (IsRunning)
            {
                return base.Run(context);
            }
            Deferred deferred = base.Run(context);

            // The colour is captured before any write, so a source that is also the target still
            // reverts to its colour from before the operation.
            originalValue = targetValue.GetValue(context);

            Color original  = sourceValue.GetValue(context);
            // modificationAmount is read for every operation, including those that only use the
            // percentage.
            Color addition  = modificationAmount.GetValue(context);

            // An operation with no matching case leaves the source colour unchanged, and that
            // colour is still written to the target.
            switch(operation)
            {
                case ColorOperator.Add:
                    // The three-argument Color constructor sets alpha to 1, so Add, Divide,
                    // Multiply, Subtract and Average drop the source alpha. Channels are not
                    // clamped; e.g. red 0.8 plus 0.5 gives 1.3.
                    original = new Color(original.r + addition.r, original.g + addition.g, original.b + addition.b);
                break;
                case ColorOperator.Divide:
                    // Each channel of the source is divided by the matching channel of
                    // modificationAmount.
                    original = new Color(original.r /  addition.r, original.g / addition.g, original.b / addition.b);
                break;
                case ColorOperator.Multiply:
                    original = new Color(original.r * addition.r, original.g * addition.g, original.b * addition.b);
                break;
                case ColorOperator.Subtract:
                    original = new Color(original.r - addition.r, original.g - addition.g, original.b - addition.b);
                break;
                case ColorOperator.Average:
                    // Each channel is the midpoint of the two colours; e.g. red 0.2 and 0.6 give
                    // 0.4.
                    original = new Color((original.r + addition.r) /  2 , (original.g + addition.g) / 2, (original.b + addition.b) / 2);
                break;
                case ColorOperator.Invert:
                    float h;
                    float s;
                    float v;
                    // Invert turns the hue half a turn and keeps saturation and value; e.g. hue
                    // 0.8 becomes 1.3 mod 1, which is 0.3. HSVToRGB returns an alpha of 1.
                    Color.RGBToHSV(original, out h, out s, out v);
                    h = ((h + .5f) % 1);
                    original = Color.HSVToRGB(h, s, v);
                break;
                case ColorOperator.Darken:
                    // The percentage over 100 is the lerp factor; e.g. 25 moves a quarter of the
                    // way to black. Color.Lerp clamps the factor to the range 0 to 1 and also
                    // moves alpha toward black's alpha of 1.
                    original = Color.Lerp(original, Color.black, modificationPercentage.GetValue(context)/100f);
                    break;
                case ColorOperator.Lighten:
                    // Lighten works like Darken but moves toward white; e.g. 50 on a mid grey of
                    // 0.5 gives 0.75.
                    original = Color.Lerp(original, Color.white, modificationPercentage.GetValue(context)/100f);
                break;
                case ColorOperator.Transparent:
                    // All four channels are copied, so only alpha changes in the steps below.
                    Color nanext = new Color(original.r, original.g, original.b, original.a);
                    float aperca = modificationPercentage.GetValue(context);
                    // Subtracts the percentage from alpha without clamping. For example, alpha 0.5
                    // minus 30 gives 0.2.
                    nanext.a = nanext.a - aperca/100f;
                    original = nanext;
                break;
                case ColorOperator.Opaque:
                    nanext = new Color(original.r, original.g, original.b, original.a);
                    aperca = modificationPercentage.GetValue(context);
                    // Adds the percentage to alpha without clamping. For example, alpha 0.3 plus
                    // 50 gives 0.8.
                    nanext.a = (aperca/100f) + nanext.a;
                    original = nanext;
                break;
            }

            // The result is written through the target, which only has an effect when the target
            // is a reference, as validation warns.
            targetValue.SetValue(context, original);

            if (!revertOnStop)
            {
                Stop();
            }
            else
            {
                originalContext = context;
            }

            return deferred;
        }

        /// <summary>
        /// Stop this action.
        /// </summary>
        /// <returns>Return false if the action was already stopped. Return false if this action is always instant.</returns>
        public override bool Stop()
        {
            if (!IsRunning)
            {
                return false;
            }
            // Only the revert mode writes the saved colour back; the instant form stopped right
            // after writing.
            if(revertOnStop)
            {
                targetValue.SetValue(originalContext, originalValue);
                originalContext = null;
            }

            return base.Stop();
        }

        /// <summary>
        /// Check for fatal errors and warnings in this action.
        /// </summary>
        /// <returns>The outcome of the validation for this action.</returns>
        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            results.AddRange(ValidateField("sourceValue"));
            results.AddRange(ValidateField("modificationAmount"));
            results.AddRange(ValidateField("targetValue"));
            // The target must be a reference to receive the result; a literal target leads only to
            // a warning, not an error.
            if (!targetValue.IsReference)
            {
                results.Add(ValidationResult.Warning(this, "targetValue", "Target must be a reference, nothing will happen."));
            }
            return results;
        }
    }
}
