/*
 * Base classes for scene components that hold a value. CATCustomMonoBehaviour supplies storage
 * hooks, reflection-based validation and child filtering. CATCustomValueComponent<T> adds typed
 * and untyped get and set plus change notification. A component learns its holder and key through
 * SetNameSpace; until then MarkChanged does nothing and Subscribe returns null. Once set, a change
 * is raised under the key, then as a general change event naming the key. Both go out globally
 * when the holder is ValueHolder.Globals, otherwise on the holder.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using EldeVia.Storage;
using UnityEngine;

namespace EldeVia.CAT.Values
{
    public class CATCustomMonoBehaviour : MonoBehaviour, IStorable
    {
        [Tooltip("Should this custom value component be remembered?")]
        public bool persist;

        protected ValueHolder valueHolder;
        protected string nameSpaceName;

        /// <summary>
        /// This must be called before MarkChanged or Subscribe can do anything, since both need the
        /// holder and key.
        /// </summary>
        public void SetNameSpace(ValueHolder ns, string name)
        {
            valueHolder = ns;
            nameSpaceName = name;
        }

        public virtual string GetTypeName(IStorageService service)
        {
            return this.GetType().Name;
        }

        public virtual List<string> GetStorageKeys(IStorageService service)
        {
            return new List<string> { "name" };
        }

        /// <summary>
        /// Saves only the game object's name under "name", the single key that GetStorageKeys
        /// lists. Subclasses add their own entries to this dictionary.
        /// </summary>
        public virtual Dictionary<string, object> GetState(IStorageService service)
        {
            Dictionary<string, object> state = new Dictionary<string, object>();
            state["name"] = name;
            return state;
        }

        /// <summary>
        /// Restores nothing by default; the saved name is never applied back.
        /// </summary>
        public virtual void SetState(IStorageService service, Dictionary<string, object> state)
        {
        }

        /// <summary>
        /// Renames every result with the given field name, so messages point at this field rather
        /// than at the nested value. It returns the very list that Validate produced.
        /// </summary>
        protected List<ValidationResult> ValidateField(string fieldName, IValidatable value)
        {
            List<ValidationResult> results = value.Validate();
            for (int i = 0; i < results.Count; i++)
            {
                results[i].name = fieldName;
            }
            return results;
        }

        /// <summary>
        /// Looks up a public field by name. An unknown name or a null field yields no results, and
        /// a field that is not IValidatable throws.
        /// </summary>
        protected List<ValidationResult> ValidateField(string fieldName)
        {
            FieldInfo fi = this.GetType().GetField(fieldName);
            if (fi == null)
                return new List<ValidationResult>();

            object obj = fi.GetValue(this);
            if (obj == null)
                return new List<ValidationResult>();
            IValidatable validateable = obj as IValidatable;
            if (validateable != null)
                return ValidateField(fieldName, validateable);
            throw new ArgumentException("Field '" + fieldName + "' is not IValidatable for '" + name + "'");
        }

        /// <summary>
        /// Filters this game object's immediate children by a lambda.
        /// </summary>
        /// <param name="filter">The lambda to filter on. Use null to return all children.</param>
        /// <typeparam name="T">The return type of the list.</typeparam>
        /// <returns>The list of children that match the filter.</returns>
        public List<T> FilterChildren<T>(Func<T, bool> filter = null)
        {
            List<T> validNodes = new List<T>();
            for (int i = 0; i < transform.childCount; i++)
            {
                Transform child = transform.GetChild(i);
                // A child is skipped by its own active flag, whatever its parents' state.
                if (!child.gameObject.activeSelf)
                    continue;
                // GetComponent gives at most one component per child, so each child adds at most
                // one entry.
                T childT = child.GetComponent<T>();
                if (childT == null)
                    continue;
                // A null filter keeps every active child that has a T.
                if (filter != null && !filter(childT))
                    continue;
                validNodes.Add(childT);
            }
            return validNodes;
        }
    }

    [CATegory("Custom")]
    public class CATCustomValueComponent<T> : CATCustomMonoBehaviour, ICATValue<T>
    {
        public Type GetValueType()
        {
            return typeof(T);
        }

        public object GetGenericValue(CATContext context)
        {
            return GetValue(context);
        }

        /// <summary>
        /// The cast throws when val is not a T, including null for a value-type T.
        /// </summary>
        public void SetGenericValue(CATContext context, object val)
        {
            SetValue(context, (T)val);
        }

        /// <summary>
        /// Reads return default(T) and writes are ignored unless a subclass overrides them.
        /// </summary>
        public virtual T GetValue(CATContext context)
        {
            return default(T);
        }

        public virtual void SetValue(CATContext context, T val)
        {
        }

        public void MarkChanged(CATContext context)
        {
            if (valueHolder != null)
            {
                // The global holder raises both events globally, with its game object as the
                // sender. Any other holder raises them only on itself.
                if (ValueHolder.Globals == valueHolder) {
                    CATEventManager.FireGlobalEvent(valueHolder.gameObject, nameSpaceName, GetValue(context));
                    CATEventManager.FireGlobalEvent(valueHolder.gameObject, "GlobalChanged", nameSpaceName);
                } else {
                    valueHolder.FireEvent(nameSpaceName, GetValue(context));
                    valueHolder.FireEvent("ValueChanged", nameSpaceName);
                }
            }
        }

        /// <summary>
        /// The once flag is handed to the holder. Without a holder there is nothing to subscribe to
        /// and the caller gets null.
        /// </summary>
        public virtual EventSubscription Subscribe(CATContext context, Action<CATEvent> callback, bool once = false)
        {
            if (valueHolder != null)
            {
                return valueHolder.Subscribe(nameSpaceName, callback, once);
            }

            return null;
        }
    }
}
