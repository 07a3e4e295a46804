using UnityEngine;

namespace EldeVia.CAT
{
    /// <summary>
    /// Sets an Audio Clip to another Audio Clip Value.
    /// </summary>
    /// <param name="value">The Audio Clip to set.</param>
    /// <param name="newValue">The Audio Clip value to set to.</param>
    [CATegory("Action/Values")]
    public class SetAudioClipValueAction : Values.SetValueAction<Values.AudioClipValue, AudioClip>
    {
    }

    /// <summary>
    /// Sets a bool value to another bool value.
    /// </summary>
    /// <param name="value">The value to set.</param>
    /// <param name="newValue">The value to set to.</param>
    [CATegory("Action/Values")]
    public class SetBoolValueAction : Values.SetValueAction<Values.BoolValue, bool>
    {
    }

    /// <summary>
    /// Sets a color value to another color value.
    /// </summary>
    /// <param name="value">The value to set.</param>
    /// <param name="newValue">The value to set to.</param>
    [CATegory("Action/Values")]
    [CATDescription("Sets a color value to another color value.")]
    public class SetColorValueAction : Values.SetValueAction<Values.ColorValue, Color>
    {
    }

    /// <summary>
    /// Sets a Float to a Float Value.
    /// </summary>
    /// <param name="value">The Float to set.</param>
    /// <param name="newValue">The Float value to set to.</param>
    [CATegory("Action/Values")]
    public class SetFloatValueAction : Values.SetValueAction<Values.FloatValue, float>
    {
    }

    /// <summary>
    /// Sets a GameObject List to a GameObject List Value.
    /// </summary>
    /// <param name="value">The GameObject List to set.</param>
    /// <param name="newValue">The GameObject List value to set to.</param>
    [CATegory("Action/Values/Lists")]
    [CATDescription("Sets a GameObject List to a GameObject List Value.")]
    public class SetGameObjectListValueAction : Values.SetValueAction<Values.GameObjectListValue, System.Collections.Generic.List<GameObject>>
    {
    }

    /// <summary>
    /// Sets a GameObject value from a target.
    /// </summary>
    /// <param name="value">The GameObject or GameObject list to set.</param>
    /// <param name="target">The target to set the GameObject value to. If targeting multiple, and the value is not a list, then just the first will be selected.</param>
    /// <param name="revertOnStop">When the action stops, do you want to set the previous GameObject value back onto the target?</param>
    [CATegory("Action/Values")]
    [CATDescription("Sets a GameObject Value to a target.", 
        "value: The GameObject to set.",
        "target: The object to set the value on.",
        "revertOnStop: When the action stops, do you want to set the previous GameObject value back onto the target?")]
        public class SetGameObjectValueFromTargetAction : CATAction
    {
        [Tooltip("The GameObject to set.")]public Values.ValueReference value;
        [Tooltip("The object to set the value on.")]
        public CATarget target;
        [Tooltip("When the action stops, do you want to set the previous GameObject value back onto the target?")]public bool revertOnStop;

        System.Collections.Generic.List<GameObject> originalListValue;
        GameObject originalValue;
        CATContext originalContext;

        public override bool IsContinuous => 
            revertOnStop;

        /// <summary>
        /// The value may hold either a single GameObject or a GameObject list, so both forms are
        /// read before anything is written.
        /// </summary>
        public override Deferred Run(CATContext context)
        {
            if (IsRunning)
	            return base.Run(context);

            var result = base.Run(context);
            
            // Both reads are kept. Stop decides afterwards which of the two forms to write back.
            originalValue = value.GetValue<GameObject>(context);
            originalListValue = value.GetValue<System.Collections.Generic.List<GameObject>>(context);
            // A single-object value, or one that is still empty, receives only the first target.
            // Any other value receives the full target set.
            if (value.GetValue(context) is Values.CATValue<GameObject> || value.GetValue(context) == null)
            {
	            value.SetValue(context, target.First(context));
            }
            else
            {
	            value.SetValue(context, target.GetTargets(context));
            }

            // Without revert, the action ends immediately. With revert, the context is kept for
            // the restore in Stop.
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
                // A list that was read with exactly one entry is restored through the
                // single-object path. Any other non-null list is written back as a list.
                if (originalListValue != null && originalListValue.Count != 1)
                {
	                value.SetValue(originalContext, originalListValue);
                }
                else
                {
	                value.SetValue(originalContext, originalValue);
                }
                // All the captured state is cleared so that a later run starts fresh and holds no
                // scene objects.
                originalValue = null;
                originalListValue = null;
                originalContext = null;
            }

            return base.Stop();
        }

        public override System.Collections.Generic.List<ValidationResult> Validate()
        {
            var validations = base.Validate();
            validations.AddRange(ValidateField("target"));
            validations.AddRange(ValidateField("value"));
            return validations;
        }
    }

    /// <summary>
    /// Sets an integer value to another value.
    /// </summary>
    /// <param name="value">The value to set.</param>
    /// <param name="newValue">The value to set to.</param>
    [CATegory("Action/Values")]
    [CATDescription("Sets an integer value to another value.")]
    public class SetIntegerValueAction : Values.SetValueAction<Values.IntegerValue, int>
    {
    }

    /// <summary>
    /// Sets an scriptable object value to another value.
    /// </summary>
    /// <param name="value">The value to set.</param>
    /// <param name="newValue">The value to set to.</param>
    [CATegory("Action/Values")]
    [CATDescription("Sets an scriptable object value to another value.")]
    public class SetScriptableObjectValueAction : Values.SetValueAction<Values.ScriptableObjectValue, ScriptableObject>
    {
    }

    /// <summary>
    /// Sets a Sprite to a Sprite Value.
    /// </summary>
    /// <param name="value">The Sprite to set.</param>
    /// <param name="newValue">The Sprite value to set to.</param>
    [CATegory("Action/Values")]
    public class SetSpriteValueAction : Values.SetValueAction<Values.SpriteValue, Sprite>
    {
    }

    /// <summary>
    /// Sets a String to a String Value.
    /// </summary>
    /// <param name="value">The String to set.</param>
    /// <param name="newValue">The String value to set to.</param>
    [CATegory("Action/Values")]
    public class SetStringValueAction : Values.SetValueAction<Values.StringValue, string>
    {
    }

    /// <summary>
    /// Sets an untyped value to another value.
    /// </summary>
    /// <param name="value">The value to set.</param>
    /// <param name="newValue">The value to set to.</param>
    [CATegory("Action/Values")]
    [CATDescription("Sets an untyped value to another value.")]
    public class SetUntypedValueAction : Values.SetValueAction<Values.UntypedValue, object>
    {
    }
    
    /// <summary>
    /// Sets a Vector2 to a Vector2 Value.
    /// </summary>
    /// <param name="value">The Vector2 to set.</param>
    /// <param name="newValue">The Vector2 value to set to.</param>
    [CATegory("Action/Values")]
    public class SetVector2ValueAction : Values.SetValueAction<Values.Vector2Value, Vector2>
    {
    }

    /// <summary>
    /// Sets a Vector3 to a Vector3 Value.
    /// </summary>
    /// <param name="value">The Vector3 to set.</param>
    /// <param name="newValue">The Vector3 value to set to.</param>
    [CATegory("Action/Values")]
    [CATDescription("Sets a Vector3 to a Vector3 Value.")]
    public class SetVector3ValueAction : Values.SetValueAction<Values.Vector3Value, Vector3>
    {
    }
}
