using System.Collections.Generic;
using EldeVia.Storage;
using UnityEngine;

namespace EldeVia.CAT.Values
{
    /// <summary>
    /// A CATValue component with a generic variable of a specific type.
    /// </summary>
    /// <example>
    /// StringValueComponent.cs
    /// namespace EldeVia.CAT.Values
    /// {
    ///    [Description("A string variable.", "This string variable is keyed to the variable name.")]
    ///    [CATegory] // StringValueComponent will get placed in the same category as its base class
    ///    public class StringValueComponent : CATGenericValueComponent<string>
    ///    {
    ///    }
    /// }
    /// </example>
    /// <typeparam name="T">The type of this generic variable.</typeparam>
    [CATegory("Generic")]
    public class CATGenericValueComponent<T> : CATCustomValueComponent<T>
    {
        /// <summary>
        /// The value for this generic variable to hold.
        /// </summary>
        public T value;

        public override T GetValue(CATContext context)
        {
            return value;
        }

        public override void SetValue(CATContext context, T val)
        {
            // Events and saves are only raised when a holder is set; without one this just stores
            // the value.
            value = val;
            if (valueHolder != null)
            {
                valueHolder.FireEvent(nameSpaceName, val);
                valueHolder.FireEvent("ValueChanged", nameSpaceName);
                // The state machine is only asked to save when the holder has a storage level
                // other than None.
                valueHolder.QueueSave();
                if (valueHolder.storageLevel != StorageLevel.None) {
                    StateMachine sm;
                    if ((sm = valueHolder.GetComponent<StateMachine>()) != null)
                        sm.QueueSave();
                }
            }
        }

        public override Dictionary<string, object> GetState(IStorageService service)
        {
            Dictionary<string, object> result = base.GetState(service);
            result["value"] = value;
            if (valueHolder != null)
                valueHolder.FireEvent(nameSpaceName, value);
            return result;
        }

        public override void SetState(IStorageService service, Dictionary<string, object> state)
        {
            // A missing key or a value of the wrong type throws.
            value = (T)FromSaved(state["value"], typeof(T));
        }

        /// <summary>
        /// Turns a value back into the type that GetState saved it from: the storage service gives
        /// numbers back in their widest form and a struct (Vector3, Quaternion, Color...) as a
        /// dictionary of its fields.
        /// </summary>
        protected static object FromSaved(object saved, System.Type type)
        {
            if (saved == null || type.IsInstanceOfType(saved))
                return saved;
            Dictionary<string, object> fields = saved as Dictionary<string, object>;
            if (fields == null)
                return System.Convert.ChangeType(saved, type);
            object result = System.Activator.CreateInstance(type);
            foreach (KeyValuePair<string, object> field in fields)
            {
                System.Reflection.FieldInfo info = type.GetField(field.Key);
                if (info != null)
                    info.SetValue(result, FromSaved(field.Value, info.FieldType));
            }
            return result;
        }
    }
}
