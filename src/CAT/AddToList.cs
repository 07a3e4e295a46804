/*
 * Declares one concrete list-append action per element type by closing the generic AddToList base
 * over three types: the element type, its single-value type and its list-value type. Each
 * constructor assigns the inherited value field a value of the matching type built with
 * CATargetType.Owner, so a newly added action starts out pointed at its owner. The classes differ
 * only in these type arguments. Supporting another element type means adding one more class of the
 * same shape.
 */
using System;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    [CATegory("Action/Values/Lists")]
    public class AddToAudioClipListAction : AddToList<AudioClip, AudioClipValue, AudioClipListValue>
    {
        public AddToAudioClipListAction() : base()
        {
            // This runs after the base constructor, so it overrides any default the base gave
            // value; the other constructors here follow the same order.
            value = new AudioClipValue(CATargetType.Owner);
        }
    }
    [CATegory("Action/Values/Lists")]
    public class AddToFloatListAction : AddToList<float, FloatValue, FloatListValue>
    {
        public AddToFloatListAction() : base()
        {
            value = new FloatValue(CATargetType.Owner);
        }
    }
    [CATegory("Action/Values/Lists")]
    public class AddToGameObjectListAction : AddToList<GameObject, GameObjectValue, GameObjectListValue>
    {
        public AddToGameObjectListAction() : base()
        {
            value = new GameObjectValue(CATargetType.Owner);
        }
    }
    [CATegory("Action/Values/Lists")]
    public class AddToIntegerListAction : AddToList<int, IntegerValue, IntegerListValue>
    {
        public AddToIntegerListAction() : base()
        {
            value = new IntegerValue(CATargetType.Owner);
        }
    }
    [CATegory("Action/Values/Lists")]
    public class AddToScriptableObjectListAction : AddToList<ScriptableObject, ScriptableObjectValue, ScriptableObjectListValue>
    {
        public AddToScriptableObjectListAction() : base()
        {
            value = new ScriptableObjectValue(CATargetType.Owner);
        }
    }
    [CATegory("Action/Values/Lists")]
    public class AddToStringListAction : AddToList<string, StringValue, StringListValue>
    {
        public AddToStringListAction() : base()
        {
            value = new StringValue(CATargetType.Owner);
        }
    }
    [CATegory("Action/Values/Lists")]
    public class AddToUntypedListAction : AddToList<object, UntypedValue, UntypedListValue>
    {
        public AddToUntypedListAction() : base()
        {
            value = new UntypedValue(CATargetType.Owner);
        }
    }
    [CATegory("Action/Values/Lists")]
    public class AddToVector3ListAction : AddToList<Vector3, Vector3Value, Vector3ListValue>
    {
        public AddToVector3ListAction() : base()
        {
            value = new Vector3Value(CATargetType.Owner);
        }

    }
}
