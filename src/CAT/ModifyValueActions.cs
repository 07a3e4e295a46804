using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace EldeVia.CAT
{
    /// <summary>
    /// Modifies a Float based on a specified amount and sets the modified Float to the target.
    /// </summary>
    /// <param name="sourceValue">The source Float to modify. The source will not actually be modified unless the source is also the target.</param>
    /// <param name="operation">What modification to perform on the source.</param>
    /// <param name="modificationAmount">How much the source should be modified by.</param>
    /// <param name="targetValue">Where to set the result of the modification.</param>
    /// <param name="revertOnStop">When this Action stops, should the previous value be reset to the target?</param>
    [CATegory("Action/Values")]
    [CATDescription("Modifies a Float based on a specified amount and sets the modified Float to the target.",
        "sourceValue: The source Float to modify. The source will not actually be modified unless the source is also the target.",
        "operation: What modification to perform on the source.",
        "modificationAmount: How much the source should be modified by.",
        "targetValue: Where to set the result of the modification.",
        "revertOnStop: When this Action stops, should the previous value be reset to the target?")]
    public class ModifyFloatValueAction : CATAction
    {
        [FormerlySerializedAs("source")]
        [Tooltip("The source Float to modify. The source will not actually be modified unless the source is also the target.")]
        public Values.FloatValue sourceValue;
        [Tooltip("What modification to perform on the source.")] public Values.Operator operation;
        [Tooltip("How much the source should be modified by.")]
        public Values.FloatValue modificationAmount;
        [FormerlySerializedAs("target")]
        [Tooltip("Where to set the result of the modification.")]
        public Values.FloatValue targetValue;
        [Tooltip("When this Action stops, should the previous value be reset to the target?")] public bool revertOnStop;

        [NonSerialized]
        float originalValue;

        [NonSerialized]
        CATContext originalContext;

        public override bool IsContinuous =>
            revertOnStop;

        public override bool IsInstant =>
            !revertOnStop;

        /// <summary>
        /// A second Run while this action is already running goes straight to the base class. The
        /// original value is therefore not captured again, and a revert restores the value from
        /// before the first run.
        /// </summary>
        public override Deferred Run(CATContext context)
        {
            if (IsRunning)
                return base.Run(context);

            var result = base.Run(context);

            // The target is read before anything is written. When the source and the target are
            // the same value, this is the only copy of the old value that revert can use.
            originalValue = targetValue.GetValue(context);
            var source = sourceValue.GetValue(context);
            var modifyAmount = modificationAmount.GetValue(context);
            // Every operator puts the source on the left. For example, Subtract with source 10 and
            // amount 3 gives 7, not -7. An operator with no case here writes the amount to the
            // target unchanged.
            switch (operation)
            {
                case Values.Operator.Add:
                    modifyAmount += source; 
                    break;
                // This is float division, so a zero amount gives infinity or NaN rather than
                // throwing.
                case Values.Operator.Divide:
                    modifyAmount = source / modifyAmount; 
                    break;
                // The C# remainder takes the sign of the source. For example, -7 % 3 gives -1 and
                // 7.5 % 2 gives 1.5.
                case Values.Operator.Divmod:
                    modifyAmount = source % modifyAmount;
                    break;
                case Values.Operator.Exponent: 
                    modifyAmount = (float)Math.Pow(source, modifyAmount); 
                    break;
                // This rounds toward negative infinity. For example, 7 / 2 gives 3 and -7 / 2
                // gives -4, so the result always holds a whole number.
                case Values.Operator.Floordiv:
                    modifyAmount = (int)Math.Floor((double)source / modifyAmount);
                    break;
                case Values.Operator.Multiply:
                    modifyAmount *= source;
                    break;
                case Values.Operator.Subtract: 
                    modifyAmount = source - modifyAmount; 
                    break;
            }
            targetValue.SetValue(context, modifyAmount);
            // Without revert, the action ends in the same call it started in. With revert, the
            // context is kept so Stop can write the old value back into the same place.
            if (!revertOnStop)
                Stop();
            else
                originalContext = context;

            return result;
        }

        /// <summary>
        /// This returns false when the action was not running, so calling Stop twice restores at
        /// most once.
        /// </summary>
        public override bool Stop()
        {
            if (!IsRunning)
                return false;

            // The restore goes through the context captured at Run, not any later context.
            // Clearing it afterwards drops the reference once the action has stopped.
            if (revertOnStop)
            {
                targetValue.SetValue(originalContext, originalValue);
                originalContext = null;
            }

            return base.Stop();
        }

        public override List<ValidationResult> Validate()
        {
            var validations = base.Validate();
            validations.AddRange(ValidateField("sourceValue"));
            validations.AddRange(ValidateField("modificationAmount"));
            validations.AddRange(ValidateField("targetValue"));
            // The check reads IsReference on the target only.
            if(!targetValue.IsReference)
                validations.Add(ValidationResult.Warning(this, "targetValue", "Target must be a reference, nothing will happen."));
            return validations;
        }
    }

    /// <summary>
    /// Modifies an Integer based on a specified amount and sets the modified Integer to the target.
    /// </summary>
    /// <param name="sourceValue">The source Integer to modify. The source will not actually be modified unless the source is also the target.</param>
    /// <param name="operation">What modification to perform on the source.</param>
    /// <param name="modificationAmount">How much the source should be modified by.</param>
    /// <param name="targetValue">Where to set the result of the modification.</param>
    /// <param name="revertOnStop">When this Action stops, should the previous value be reset to the target?</param>
    [CATegory("Action/Values")]
    [CATDescription("Modifies an Integer based on a specified amount and sets the modified Integer to the target.",
        "sourceValue: The source Integer to modify. The source will not actually be modified unless the source is also the target.",
        "operation: What modification to perform on the source.",
        "modificationAmount: How much the source should be modified by.",
        "targetValue: Where to set the result of the modification.",
        "revertOnStop: When this Action stops, should the previous value be reset to the target?")]
    public class ModifyIntegerValueAction : CATAction
    {
        [FormerlySerializedAs("source")]
        [Tooltip("The source Integer to modify. The source will not actually be modified unless the source is also the target.")]
        public Values.IntegerValue sourceValue;
        [Tooltip("What modification to perform on the source.")] public Values.Operator operation;
        [Tooltip("How much the source should be modified by.")]
        public Values.IntegerValue modificationAmount;
        [FormerlySerializedAs("target")]
        [Tooltip("Where to set the result of the modification.")]
        public Values.IntegerValue targetValue;
        [Tooltip("When this Action stops, should the previous value be reset to the target?")] public bool revertOnStop;

        [NonSerialized]
        int originalValue;

        [NonSerialized]
        CATContext originalContext;

        public override bool IsContinuous =>
            revertOnStop;

        public override bool IsInstant =>
            !revertOnStop;

        /// <summary>
        /// Works like the Float version. The one difference is that the arithmetic below is integer
        /// arithmetic, which changes the results of Divide and Divmod.
        /// </summary>
        public override Deferred Run(CATContext context)
        {
            if (IsRunning)
                return base.Run(context);

            var result = base.Run(context);

            // This is captured before the write so that revert still works when the source is also
            // the target.
            originalValue = targetValue.GetValue(context);
            var source = sourceValue.GetValue(context);
            var modifyAmount = modificationAmount.GetValue(context);
            switch (operation)
            {
                case Values.Operator.Add:
                    modifyAmount += source; 
                    break;
                // Integer division truncates toward zero. For example, 7 / 2 gives 3 and -7 / 2
                // gives -3. A zero amount throws DivideByZeroException.
                case Values.Operator.Divide:
                    modifyAmount = source / modifyAmount; 
                    break;
                // The remainder takes the sign of the source. For example, -7 % 3 gives -1. A zero
                // amount throws.
                case Values.Operator.Divmod:
                    modifyAmount = source % modifyAmount;
                    break;
                case Values.Operator.Exponent: 
                    modifyAmount = (int)Math.Pow(source, modifyAmount); 
                    break;
                // Unlike Divide, this rounds down through double. For example, -7 / 2 gives -4
                // here, while Divide gives -3.
                case Values.Operator.Floordiv:
                    modifyAmount = (int)Math.Floor((double)source / modifyAmount);
                    break;
                case Values.Operator.Multiply:
                    modifyAmount *= source;
                    break;
                case Values.Operator.Subtract: 
                    modifyAmount = source - modifyAmount; 
                    break;
            }
            targetValue.SetValue(context, modifyAmount);
            // This follows the same end-or-keep-context rule as the Float action.
            if (!revertOnStop)
                Stop();
            else
                originalContext = context;

            return result;
        }

        public override bool Stop()
        {
            if (!IsRunning)
                return false;

            if (revertOnStop)
            {
                targetValue.SetValue(originalContext, originalValue);
                originalContext = null;
            }

            return base.Stop();
        }

        public override List<ValidationResult> Validate()
        {
            var validations = base.Validate();
            validations.AddRange(ValidateField("sourceValue"));
            validations.AddRange(ValidateField("modificationAmount"));
            validations.AddRange(ValidateField("targetValue"));
            if(!targetValue.IsReference)
                validations.Add(ValidationResult.Warning(this, "targetValue", "Target must be a reference, nothing will happen."));
            return validations;
        }
    }

    /// <summary>
    /// Modifies a String based on a specified operation and sets the modified String to the target.
    /// </summary>
    /// <param name="sourceValue">The source String to modify. The source will not actually be modified unless the source is also the target.</param>
    /// <param name="operation">What modification to perform on the source.</param>
    /// <param name="modification">What to modify the source with.</param>
    /// <param name="toReplace">If using the Replace operation, the targeted characters in the source to replace with the modification.</param>
    /// <param name="targetValue">Where to set the result of the modification.</param>
    /// <param name="revertOnStop">When this Action stops, should the previous value be reset to the target?</param>
    [CATegory("Action/Values")]
    [CATDescription("Modifies a String based on a specified operation and sets the modified String to the target.",
        "sourceValue: The source String to modify. The source will not actually be modified unless the source is also the target.",
        "operation: What modification to perform on the source.",
        "modification: What to modify the source with.",
        "toReplace: If using the Replace operation, the targeted characters in the source to replace with the modification.",
        "targetValue: Where to set the result of the modification.",
        "revertOnStop: When this Action stops, should the previous value be reset to the target?")]
    public class ModifyStringValueAction : CATAction
    {
        [FormerlySerializedAs("source")][Tooltip("The source String to modify. The source will not actually be modified unless the source is also the target.")] 
        public Values.StringValue sourceValue;
        [Tooltip("What modification to perform on the source.")] public StringOperation operation;
        [Tooltip("What to modify the source with.")]
        public Values.StringValue modification;
        [Tooltip("If using the Replace operation, the targeted characters in the source to replace with the modification.")] 
        public Values.StringValue toReplace;
        [FormerlySerializedAs("target")][Tooltip("Where to set the result of the modification.")]
        public Values.StringValue targetValue;
        [Tooltip("When this Action stops, should the previous value be reset to the target?")] public bool revertOnStop;

        [NonSerialized]
        string originalValue;

        [NonSerialized]
        CATContext originalContext;

        public override bool IsContinuous =>
            revertOnStop;

        public override bool IsInstant =>
            !revertOnStop;

        public override Deferred Run(CATContext context)
        {
            if (IsRunning)
                return base.Run(context);

            var result = base.Run(context);

            DoOperation(context);
            if (!revertOnStop)
                Stop();
            else
                originalContext = context;

            return result;
        }

        /// <summary>
        /// Every case writes the target directly. Clear and Swap ignore the source entirely. An
        /// operation with no case leaves the target untouched, although the original value has
        /// still been captured.
        /// </summary>
        void DoOperation(CATContext context)
        {
            // This must be read before any SetValue call, because the source and the target may be
            // the same value.
            originalValue = targetValue.GetValue(context);
            var source = sourceValue.GetValue(context);
            var appendModification = modification.GetValue(context);
            // This is read for every operation, but only Replace uses it.
            var toReplaceModification = toReplace.GetValue(context);
            switch (operation)
            {
                case StringOperation.Append: 
                    targetValue.SetValue(context, source + appendModification);
                    break;
                // Inserting at index 0 places the modification in front. For example, "world" with
                // "hello " gives "hello world".
                case StringOperation.Prepend:
                    targetValue.SetValue(context, source.Insert(0, appendModification));
                    break;
                case StringOperation.Clear: 
                    targetValue.SetValue(context, string.Empty);
                    break;
                // Every occurrence is replaced, not just the first. For example, "a-b-c" with "-"
                // replaced by "+" gives "a+b+c".
                case StringOperation.Replace: 
                    targetValue.SetValue(context, source.Replace(toReplaceModification, appendModification));
                    break;
                // These case changes use the current culture of the running process.
                case StringOperation.ToLowerCase: 
                    targetValue.SetValue(context, source.ToLower()); 
                    break;
                case StringOperation.ToUpperCase: 
                    targetValue.SetValue(context, source.ToUpper());
                    break;
                // Swap writes the modification value as it is, whatever the source holds.
                case StringOperation.Swap: 
                    targetValue.SetValue(context, appendModification); 
                    break;
            }
        }

        public override bool Stop()
        {
            if (!IsRunning)
                return false;

            // This restores the string captured in DoOperation, using the context from Run.
            if (revertOnStop)
            {
                targetValue.SetValue(originalContext, originalValue);
                originalContext = null;
            }

            return base.Stop();
        }

        public override List<ValidationResult> Validate()
        {
            var validations = base.Validate();
            validations.AddRange(ValidateField("sourceValue"));
            validations.AddRange(ValidateField("modification"));
            validations.AddRange(ValidateField("toReplace"));
            validations.AddRange(ValidateField("targetValue"));
            if(!targetValue.IsReference)
                validations.Add(ValidationResult.Warning(this, "targetValue", "Target must be a reference, nothing will happen."));
            return validations;
        }
    }
    
    /// <summary>
    /// Modifies a Vector2 based on a specified amount and sets the modified Vector2 to the target.
    /// </summary>
    /// <param name="sourceValue">The source Vector2 to modify. The source will not actually be modified unless the source is also the target.</param>
    /// <param name="operation">What modification to perform on the source.</param>
    /// <param name="modificationAmount">How much the source should be modified by.</param>
    /// <param name="targetValue">Where to set the result of the modification.</param>
    /// <param name="revertOnStop">When this Action stops, should the previous value be reset to the target?</param>
    [CATegory("Action/Values")]
    [CATDescription("Modifies a Vector2 based on a specified amount and sets the modified Vector2 to the target.",
        "sourceValue: The source Vector2 to modify. The source will not actually be modified unless the source is also the target.",
        "operation: What modification to perform on the source.",
        "modificationAmount: How much the source should be modified by.",
        "targetValue: Where to set the result of the modification.",
        "revertOnStop: When this Action stops, should the previous value be reset to the target?")]
    public class ModifyVector2ValueAction : CATAction
    {
        [FormerlySerializedAs("source")]
        [Tooltip("The source Vector2 to modify. The source will not actually be modified unless the source is also the target.")]
        public Values.Vector2Value sourceValue;
        [Tooltip("What modification to perform on the source.")] public Values.Operator operation;
        [Tooltip("How much the source should be modified by.")]
        public Values.Vector2Value modificationAmount;
        [FormerlySerializedAs("target")]
        [Tooltip("Where to set the result of the modification.")]
        public Values.Vector2Value targetValue;
        [Tooltip("When this Action stops, should the previous value be reset to the target?")] public bool revertOnStop;

        [NonSerialized]
        Vector2 originalValue;

        [NonSerialized]
        CATContext originalContext;

        public override bool IsContinuous =>
            revertOnStop;

        public override bool IsInstant =>
            !revertOnStop;

        public override Deferred Run(CATContext context)
        {
            // A repeated Run while active is handed to the base class without a new capture.
            if (IsRunning)
                return base.Run(context);

            var result = base.Run(context);

            // This is captured before the write so that the revert can restore it even when the
            // source and the target are the same.
            originalValue = targetValue.GetValue(context);
            var source = sourceValue.GetValue(context);
            var modifyAmount = modificationAmount.GetValue(context);
            switch (operation)
            {
                case Values.Operator.Add:
                    modifyAmount += source;
                    break;
                // The division is done per component. For example, (6, 9) / (2, 3) gives (3, 3). A
                // zero component gives infinity or NaN for that component only.
                case Values.Operator.Divide:
                    modifyAmount = new Vector2(source.x / modifyAmount.x, source.y / modifyAmount.y);
                    break;
                case Values.Operator.Divmod:
                    modifyAmount = new Vector2(source.x % modifyAmount.x, source.y % modifyAmount.y);
                    break;
                case Values.Operator.Exponent:
                    modifyAmount = new Vector2((float)Math.Pow(source.x, modifyAmount.x),
                        (float)Math.Pow(source.y, modifyAmount.y));
                    break;
                // This floors per component through double. For example, (-7, 7) / (2, 2) gives
                // (-4, 3).
                case Values.Operator.Floordiv:
                    modifyAmount = new Vector2((int)Math.Floor((double)source.x / modifyAmount.x), (int)Math.Floor((double)source.y / modifyAmount.y));
                    break;
                // This is a per-component product. For example, (2, 3) * (4, 5) gives (8, 15). It
                // is not a dot product.
                case Values.Operator.Multiply:
                    modifyAmount = new Vector2(source.x * modifyAmount.x, source.y * modifyAmount.y);
                    break;
                // The source is on the left. For example, (5, 5) - (1, 2) gives (4, 3).
                case Values.Operator.Subtract:
                    modifyAmount = source - modifyAmount;
                    break;
            }

            targetValue.SetValue(context, modifyAmount);
            if (!revertOnStop)
                Stop();
            else
                originalContext = context;

            return result;
        }

        public override bool Stop()
        {
            if (!IsRunning)
                return false;

            if (revertOnStop)
            {
                targetValue.SetValue(originalContext, originalValue);
                originalContext = null;
            }

            return base.Stop();
        }

        public override List<ValidationResult> Validate()
        {
            var validations = base.Validate();
            validations.AddRange(ValidateField("sourceValue"));
            validations.AddRange(ValidateField("modificationAmount"));
            validations.AddRange(ValidateField("targetValue"));
            if(!targetValue.IsReference)
                validations.Add(ValidationResult.Warning(this, "targetValue", "Target must be a reference, nothing will happen."));
            return validations;
        }
    }

    /// <summary>
    /// Modifies a Vector3 based on a specified amount and sets the modified Vector3 to the target.
    /// </summary>
    /// <param name="sourceValue">The source Vector3 to modify. The source will not actually be modified unless the source is also the targetValue.</param>
    /// <param name="operation">What modification to perform on the source.</param>
    /// <param name="modificationAmount">How much the source should be modified by.</param>
    /// <param name="targetValue">Where to set the result of the modification.</param>
    /// <param name="revertOnStop">When this Action stops, should the previous value be reset to the target?</param>
    [CATegory("Action/Values")]
    [CATDescription("Modifies a Vector3 based on a specified amount and sets the modified Vector3 to the target.",
        "sourceValue: The source Vector3 to modify. The source will not actually be modified unless the source is also the target.",
        "operation: What modification to perform on the source.",
        "modificationAmount: How much the source should be modified by.",
        "targetValue: Where to set the result of the modification.",
        "revertOnStop: When this Action stops, should the previous value be reset to the target?")]
    public class ModifyVector3ValueAction : CATAction
    {
        [FormerlySerializedAs("source")]
        [Tooltip("The source Vector3 to modify. The source will not actually be modified unless the source is also the targetValue.")]
        public Values.Vector3Value sourceValue;
        [Tooltip("What modification to perform on the source.")] public Values.Operator operation;
        [Tooltip("How much the source should be modified by.")]
        public Values.Vector3Value modificationAmount;
        [FormerlySerializedAs("target")]
        [Tooltip("Where to set the result of the modification.")]
        public Values.Vector3Value targetValue;
        [Tooltip("When this Action stops, should the previous value be reset to the target?")] public bool revertOnStop;

        [NonSerialized]
        Vector3 originalValue;

        [NonSerialized]
        CATContext originalContext;

        public override bool IsContinuous =>
            revertOnStop;

        public override bool IsInstant =>
            !revertOnStop;

        public override Deferred Run(CATContext context)
        {
            // Same lifecycle as the Vector2 version, with a third component.
            if (IsRunning)
                return base.Run(context);

            var result = base.Run(context);

            // This is captured before any write so that revert works when the source is also the
            // target.
            originalValue = targetValue.GetValue(context);
            var source = sourceValue.GetValue(context);
            var modifyAmount = modificationAmount.GetValue(context);
            switch (operation)
            {
                case Values.Operator.Add:
                    modifyAmount += source;
                    break;
                // Each of x, y and z is divided on its own. A zero component gives infinity or NaN
                // only in that component.
                case Values.Operator.Divide:
                    modifyAmount = new Vector3(source.x / modifyAmount.x, source.y / modifyAmount.y,
                        source.z / modifyAmount.z);
                    break;
                case Values.Operator.Divmod:
                    modifyAmount = new Vector3(source.x % modifyAmount.x, source.y % modifyAmount.y,
                        source.z % modifyAmount.z);
                    break;
                case Values.Operator.Exponent:
                    modifyAmount = new Vector3((float)Math.Pow(source.x, modifyAmount.x),
                        (float)Math.Pow(source.y, modifyAmount.y), (float)Math.Pow(source.z, modifyAmount.z));
                    break;
                // This floors each component through double. For example, (-7, 7, 1) / (2, 2, 2)
                // gives (-4, 3, 0).
                case Values.Operator.Floordiv:
                    modifyAmount = new Vector3((int)Math.Floor((double)source.x / modifyAmount.x), (int)Math.Floor((double)source.y / modifyAmount.y), (int)Math.Floor((double)source.z / modifyAmount.z));
                    break;
                // This is a per-component product, not a dot or cross product. For example, (1, 2,
                // 3) * (4, 5, 6) gives (4, 10, 18).
                case Values.Operator.Multiply:
                    modifyAmount = new Vector3(source.x * modifyAmount.x, source.y * modifyAmount.y, source.z * modifyAmount.z);
                    break;
                case Values.Operator.Subtract:
                    modifyAmount = source - modifyAmount;
                    break;
            }

            targetValue.SetValue(context, modifyAmount);
            // With revertOnStop set, the action stays running until Stop, and the captured context
            // is used for the restore.
            if (!revertOnStop)
                Stop();
            else
                originalContext = context;

            return result;
        }

        public override bool Stop()
        {
            if (!IsRunning)
                return false;

            if (revertOnStop)
            {
                targetValue.SetValue(originalContext, originalValue);
                originalContext = null;
            }

            return base.Stop();
        }

        public override List<ValidationResult> Validate()
        {
            var validations = base.Validate();
            validations.AddRange(ValidateField("sourceValue"));
            validations.AddRange(ValidateField("modificationAmount"));
            validations.AddRange(ValidateField("targetValue"));
            if(!targetValue.IsReference)
                validations.Add(ValidationResult.Warning(this, "targetValue", "Target must be a reference, nothing will happen."));
            return validations;
        }
    }

    /// <summary>
    /// Removes the audio from an Audio Clip list.
    /// </summary>
    /// <param name="value">The Audio Clip to remove from the list.</param>
    /// <param name="valueList">The Audio Clip list.</param>
    [CATegory("Action/Values/Lists")]
    public class RemoveFromAudioClipListAction : Values.RemoveFromList<AudioClip, Values.AudioClipValue, Values.AudioClipListValue>
    {
    }
    
    /// <summary>
    /// Removes an amount from a Float list.
    /// </summary>
    /// <param name="value">The amount to remove from the list.</param>
    /// <param name="valueList">The Float list.</param>
    [CATegory("Action/Values/Lists")]
    public class RemoveFromFloatListAction : Values.RemoveFromList<float, Values.FloatValue, Values.FloatListValue>
    {
    }

    /// <summary>
    /// Removes an object from a GameObject list.
    /// </summary>
    /// <param name="value">The object to remove from the list.</param>
    /// <param name="valueList">The GameObject list.</param>
    [CATegory("Action/Values/Lists")]
    public class RemoveFromGameObjectListAction : Values.RemoveFromList<GameObject, Values.GameObjectValue, Values.GameObjectListValue>
    {
    }

    /// <summary>
    /// Removes a number from an integer list.
    /// </summary>
    /// <param name="value">The amount to remove from the list.</param>
    /// <param name="valueList">The Integer list.</param>
    [CATegory("Action/Values/Lists")]
    public class RemoveFromIntegerListAction : Values.RemoveFromList<int, Values.IntegerValue, Values.IntegerListValue>
    {
    }
    
    /// <summary>
    /// Removes a scriptable object from a scriptable object list.
    /// </summary>
    /// <param name="value">The object to remove from the list.</param>
    /// <param name="valueList">The scriptable object list.</param>
    [CATegory("Action/Values/Lists")]
    public class RemoveScriptableObjectListAction : Values.RemoveFromList<ScriptableObject, Values.ScriptableObjectValue, Values.ScriptableObjectListValue>
    {
    }

    /// <summary>
    /// Removes a string from a string list.
    /// </summary>
    /// <param name="value">The string to remove from the list.</param>
    /// <param name="valueList">The string list.</param>
    [CATegory("Action/Values/Lists")]
    public class RemoveFromStringListAction : Values.RemoveFromList<string, Values.StringValue, Values.StringListValue>
    {
    }

    /// <summary>
    /// Removes an object from an untyped list.
    /// </summary>
    /// <param name="value">The object to remove from the list.</param>
    /// <param name="valueList">The untyped list.</param>
    [CATegory("Action/Values/Lists")]
    public class RemoveFromUntypedListAction : Values.RemoveFromList<object, Values.UntypedValue, Values.UntypedListValue>
    {
    }

    /// <summary>
    /// Removes a vector3 from a Vector3 list.
    /// </summary>
    /// <param name="value">The vector3 to remove from the list.</param>
    /// <param name="valueList">The Vector3 list.</param>
    [CATegory("Action/Values/Lists")]
    public class RemoveFromVector3ListAction : Values.RemoveFromList<Vector3, Values.Vector3Value, Values.Vector3ListValue>
    {
    }

    /// <summary>
    /// Removes a target from a GameObject list.
    /// </summary>
    /// <param name="target">The value to remove from the list.</param>
    /// <param name="valueList">The list to remove from.</param>
    [CATegory("Action/Values/Lists")]
    [CATDescription("Removes a value from a list.",
        "target: The value to add to the list.",
        "valueList: The list to remove from.")]
    public class RemoveTargetsFromGameObjectListValueAction : CATInstantAction
    {
        public CATarget target;
        public Values.GameObjectListValue valueList;

        /// <summary>
        /// This runs once per call. A list that returns null is reported and skipped, not created.
        /// </summary>
        protected override void DoAction(CATContext context)
        {
            var list = valueList.GetValue(context);
            if (list == null)
            {
                Debug.LogError("List was not initialized!", gameObject);
                return;
            }
            // Each object yielded by the target is handled on its own. List.Remove drops only the
            // first matching entry, so an object listed twice loses one copy per yield.
            target.WithTargets(context, obj =>
            {
                if (!list.Contains(obj)) return;
                list.Remove(obj);
            });
        }

        public override List<ValidationResult> Validate()
        {
            var baseValidations = base.Validate();
            baseValidations.AddRange(ValidateField("target"));
            // A null target skips this check. Only an explicit None type produces the warning.
            if (target!=null && target.type == CATargetType.None) baseValidations.Add(ValidationResult.Warning(this, "target", "No target is specified, so nothing will happen."));

            return baseValidations;
        }
    }
}
