/*
 * Resolves a named value in one of three stores: the static ValueHolder.Globals, the context's
 * local scope, or the ValueHolder on the first object the target selects. It then reads, writes or
 * subscribes to that value. The global store is checked before the local one, so a reference with
 * both flags set, or with a Global target type, uses the global store. Reads and writes pass
 * through coercion helpers that convert between the requested type T and the stored type, such as
 * string to int or one element to or from a list. Writes create a missing entry as CATValue<T>,
 * and global writes then fire two global events.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

namespace EldeVia.CAT.Values
{
    [Serializable]
    public class ValueReference : IValidatable
    {
        /// <summary>
        /// Picks the object whose ValueHolder is used when neither flag is set; a target type of
        /// Global or Local instead selects those stores.
        /// </summary>
        public CATarget target = new CATarget(CATargetType.None);
        public string referenceName;
        /// <summary>
        /// Either flag overrides the target's type; isGlobal is tested first, so it wins if both
        /// flags are set.
        /// </summary>
        public bool isGlobal;
        public bool isLocal;

        public ValueReference() { }
        /// <summary>
        /// Only sets the target type; referenceName stays unset, and Validate reports that as an
        /// error unless the type is None.
        /// </summary>
        public ValueReference(CATargetType targetType)
        {
            target = new CATarget(targetType);
        }

        /// <summary>
        /// Returns the stored value without coercion. It returns null when the name is missing from
        /// the global or local store, when the target resolves to no object, or when that object
        /// has no ValueHolder, which also logs an error.
        /// </summary>
        public ICATValue GetValue(CATContext context)
        {
            if (isGlobal || target.type == CATargetType.Global)
            {
                return ValueHolder.Globals.ContainsKey(referenceName) ? ValueHolder.Globals[referenceName] : null;
            }
            if (isLocal  || target.type == CATargetType.Local)
            {
                return context.scope.ContainsKey(referenceName) ? (ICATValue)context.scope[referenceName] : null;
            }
            var go = target.First(context);
            if (go == null)
            {
                return null;
            }
            var vh = go.GetComponent<ValueHolder>();
            if (vh == null)
            {
                Debug.LogError("ValueReference pointed to an object without a ValueHolder!", go);
                return null;
            }
            // Unlike the two stores above, this path does no ContainsKey check and leaves a
            // missing name to ValueHolder's indexer.
            return vh[referenceName];
        }

        /// <summary>
        /// A missing value reaches GetCoercedValue as null, which replaces it with a fresh
        /// CATValue&lt;T&gt; before converting.
        /// </summary>
        public T GetValue<T>(CATContext context)
        {
            var value = GetValue(context);
            return GetCoercedValue<T>(value, context);
        }

        /// <summary>
        /// Writes through the same store order as GetValue. A missing name gets a new
        /// CATValue&lt;T&gt; that is named before the write, so the stored type follows the first T
        /// written.
        /// </summary>
        public void SetValue<T>(CATContext context, T value)
        {
            if (isGlobal || target.type == CATargetType.Global)
            {
                if (!ValueHolder.Globals.ContainsKey(referenceName))
                {
                    ValueHolder.Globals[referenceName] = new CATValue<T>();
                    ValueHolder.Globals[referenceName].SetNameSpace(null, referenceName);
                }
                ICATValue v = ValueHolder.Globals[referenceName];
                SetCoercedValue(v, context, value);
                // Two events go out: one named after the reference that carries the new value,
                // then a GlobalChanged event that carries the reference name.
                CATEventManager.FireGlobalEvent(context.owner, referenceName, value);
                CATEventManager.FireGlobalEvent(context.owner, "GlobalChanged", referenceName);
                
            }
            else if (isLocal || target.type == CATargetType.Local)
            {
                // Local writes create the entry in the context's scope and fire no events.
                if (!context.scope.ContainsKey(referenceName))
                {
                    context.scope[referenceName] = new CATValue<T>();
                    context.scope[referenceName].SetNameSpace(null, referenceName);
                }
                var v = context.scope[referenceName];
                SetCoercedValue(v, context, value);
            }
            else
            {
                // On the object path an empty name makes the write return quietly, while the
                // global and local paths do not check the name.
                if (string.IsNullOrEmpty(referenceName)) return;
                var go = target.First(context);
                if (go != null)
                {
                    var vh = go.GetComponent<ValueHolder>();
                    if (vh == null)
                    {
                        Debug.LogError("ValueReference pointed to an object without a ValueHolder!", go);
                        return;
                    }
                    if (!vh.ContainsKey(referenceName))
                    {
                        vh[referenceName] = new CATValue<T>();
                        vh[referenceName].SetNameSpace(null, referenceName);
                    }
                    SetCoercedValue(vh[referenceName], context, value);
                    // A target whose ValueHolder is the global one fires the same two events as
                    // the global path.
                    if (vh == ValueHolder.Globals)
                    {
                        CATEventManager.FireGlobalEvent(context.owner, referenceName, value);
                        CATEventManager.FireGlobalEvent(context.owner, "GlobalChanged", referenceName);
                    }
                }
            }
            
        }

        public List<ValidationResult> Validate()
        {
            List<ValidationResult> results = new List<ValidationResult>();
            results.AddRange(target.Validate());
            // A None target needs no name; any other target type without a name is an error.
            if (string.IsNullOrEmpty(referenceName) && target.type != CATargetType.None)
            {
                results.Add(ValidationResult.Error(null, "referenceName", "Reference Name must be set."));
            }
            return results;
        }

        /// <summary>
        /// Tries conversions in a fixed order and returns the first that matches; any unmatched
        /// case logs a warning and returns default(T). For example, a string value "12" read as int
        /// reaches the string branch and yields 12, while "abc" yields 0 because TryParse leaves 0
        /// on failure.
        /// </summary>
        private T GetCoercedValue<T>(ICATValue value, CATContext context)
        {
            if(value == null)
            {
                value = new CATValue<T>();
            }
            if (value is ICATValue<T>)
            {
                return (value as ICATValue<T>).GetValue(context);
            }
            else if (value is CATValue<object>)
            {
                // A holder typed as object has its stored object cast straight to T.
                return (T)value.GetGenericValue(context);
            }
            else if (typeof(T) == typeof(string))
            {
                // Any value can be read as a string through ToString; this is checked before the
                // string-parsing branch, so it catches every non-string holder.
                return (T)(object)value.GetGenericValue(context).ToString();
            }
            else if (value is ICATValue<string>)
            {
                // String values parse only to int or float; any other requested type falls through
                // to the warning.
                if (typeof(T) == typeof(int))
                {
                    int pVal;
                    int.TryParse((value as ICATValue<string>).GetValue(context), out pVal);
                    return (T)(object)pVal;
                }
                else if (typeof(T) == typeof(float))
                {
                    float pVal;
                    float.TryParse((value as ICATValue<string>).GetValue(context), out pVal);
                    return (T)(object)pVal;
                }
            }
            else if (value is ICATValue<List<T>>)
            {
                // Reading a T from a List<T> value takes the first element, or default(T) when the
                // list is empty.
                var l = (value as ICATValue<List<T>>).GetValue(context);
                if (l.Count > 0)
                {
                    return l[0];
                }
                else
                {
                    return default(T);
                }
            }
            else if (typeof(T).GetGenericArguments().Length > 0)
            {
                // Reading a list type from a single value of its element type wraps that value.
                // For example, a Vector2 value read as List<Vector2> becomes a one-item list built
                // through Activator.
                var types = typeof(T).GetGenericArguments();
                if (value.GetValueType() == types[0])
                {
                    var newL = (IList)Activator.CreateInstance(typeof(T));
                    newL.Add(value.GetGenericValue(context));
                    return (T)(object)newL;
                }
            }
            else if ((value is ICATValue<int>
                || value is ICATValue<double>
                || value is ICATValue<decimal>)
                && typeof(T) == typeof(float)
            )
            {
                if(typeof(T) == typeof(float))
                return (T)(object)Convert.ToSingle(value.GetGenericValue(context));
            }
            else if ((value is ICATValue<float>
                || value is ICATValue<double>
                || value is ICATValue<decimal>)
                && typeof(T) == typeof(int)
            )
            {
                // Numeric types convert through Convert; Convert.ToInt32 rounds a float to the
                // nearest even integer, so 2.5f becomes 2 and 3.5f becomes 4.
                if(typeof(T) == typeof(int))
                return (T)(object)Convert.ToInt32(value.GetGenericValue(context));
            }
            else if ((value is ICATValue<int>
                || value is ICATValue<float>
                || value is ICATValue<decimal>)
                && typeof(T) == typeof(double)
            )
            {
                if(typeof(T) == typeof(double))
                return (T)(object)Convert.ToDouble(value.GetGenericValue(context));
            }
            else if ((value is ICATValue<int>
                || value is ICATValue<float>
                || value is ICATValue<double>)
                && typeof(T) == typeof(decimal)
            )
            {
                if(typeof(T) == typeof(decimal))
                return (T)(object)Convert.ToDecimal(value.GetGenericValue(context));
            }
            else if(value is ICATValue<Vector3>
                || value is ICATValue<Vector2>)
            {
                // Vector2 and Vector3 convert either way: Vector3 to Vector2 drops z, and Vector2
                // to Vector3 sets z to 0.
                if(typeof(T) == typeof(Vector3)) {
                    var v3 = value.GetGenericValue(context);
                    return (T)(object)(v3 is Vector2 ? (Vector3)(Vector2)v3 : (Vector3)v3);
                }
                if(typeof(T) == typeof(Vector2)) {
                    var v2 = value.GetGenericValue(context);
                    return (T)(object)(v2 is Vector3 ? (Vector2)(Vector3)v2 : (Vector2)v2);
                }
            }
            // Every unmatched case ends here, including branches whose inner type checks all
            // failed.
            Debug.LogWarning("Incorrect Variable Type! " + value + " " + typeof(T), target.First(context));
            return default(T);
        }
        /// <summary>
        /// Mirrors GetCoercedValue for writes. It stores val into the existing holder, converts
        /// when the holder's type differs from T, and returns the holder.
        /// </summary>
        private ICATValue SetCoercedValue<T>(ICATValue value, CATContext context, T val)
        {
            if (value == null)
            {
                value = new CATValue<T>();
            }
            if (!(value is ICATValue<T>))
            {
                // A string holder takes anything through ToString, so writing 5 stores "5".
                if (value is ICATValue<string>)
                {
                    (value as ICATValue<string>).SetValue(context, val.ToString());
                    return value;
                }
                else if (typeof(T) == typeof(string))
                {
                    // A string written to an int or float holder is parsed, and a failed parse
                    // stores 0.
                    if (value is ICATValue<int>)
                    {
                        int pVal;
                        int.TryParse(val.ToString(), out pVal);
                        (value as ICATValue<int>).SetValue(context, pVal);
                        return value;
                    }
                    else if (value is ICATValue<float>)
                    {
                        float pVal;
                        float.TryParse(val.ToString(), out pVal);
                        (value as ICATValue<float>).SetValue(context, pVal);
                        return value;
                    }
                }
                // A single T written to a List<T> holder replaces the list with a one-item list.
                if (value is ICATValue<List<T>>)
                {
                    var l = new List<T>();
                    l.Add(val);
                    (value as ICATValue<List<T>>).SetValue(context, l);
                    return value;
                }
                else
                {
                    // A list written to a holder of its element type stores the first element, or
                    // null when the list is empty.
                    var types = typeof(T).GetGenericArguments();
                    if (types.Length > 0)
                    {
                        if (value.GetValueType() == types[0])
                        {
                            if (val is IList)
                            {
                                if ((val as IList).Count > 0)
                                {
                                    var iVal = (val as IList)[0];
                                    value.SetGenericValue(context, iVal);
                                }
                                else
                                {
                                    value.SetGenericValue(context, null);
                                }
                                return value;
                            }
                        }
                    }
                }
                // As a last resort, calls the holder's SetValue by reflection with val; if that
                // throws, a warning is logged and the holder is returned.
                try
                {
                    var met = value.GetType().GetMethod("SetValue");
                    met.Invoke(value, new object[] {
                            context, val
                        }
                    );
                    return value;
                }
                catch
                {
                    Debug.LogWarning("Incorrect Value Type! " + value + " " + typeof(T), context.owner);
                }
            }
            else
            {
                (value as ICATValue<T>).SetValue(context, val);
            }
            return value;
        }
        /// <summary>
        /// Global names subscribe through CATEventManager, and other names subscribe through the
        /// ValueHolder of the first target object. A local reference only logs a warning and is not
        /// stopped, so the target type still decides the outcome; unresolved cases return null.
        /// </summary>
        public EventSubscription Subscribe(CATContext context, Action<CATEvent> callback, bool once = false)
        {
            if(isGlobal || target.type == CATargetType.Global)
            {
                return CATEventManager.SubscribeGlobal(referenceName, callback, once);
            }
            else
            {
                if(isLocal || target.type == CATargetType.Local)
                {
                    Debug.LogWarning("Attempted to subscribe to local value " + referenceName + " which is not supported.", context.owner);
                }
                if(target.type != CATargetType.None)
                {
                    var targets = target.GetTargets(context);
                    if(targets.Count > 0)
                    {
                        var vh = targets[0].GetComponent<ValueHolder>();
                        if(vh != null)
                        {
                            return vh.Subscribe(referenceName, callback, once);
                        }
                    }
                }
            }
            return null;
        }
    }
}
