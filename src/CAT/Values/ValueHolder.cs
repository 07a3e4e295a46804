using System;
using System.Collections.Generic;
using System.Reflection;
using EldeVia.Storage;
using UnityEngine;

namespace EldeVia.CAT.Values
{
	/// <summary>
	/// Holds named values for its GameObject: the values a designer lists in the inspector, the
	/// value components on this object and its children (named by their GameObject), and values
	/// set later by name. Each value is told its holder and name, so its changes are fired here as
	/// events under that name. Globals is the holder that lasts for the whole program.
	/// </summary>
	public class ValueHolder : CATEventManager, IStorable
	{
		[Tooltip("Where the values are saved. None leaves saving to a StateMachine on this object, if any.")]
		public StorageLevel storageLevel = StorageLevel.None;
		public string storageKey = string.Empty;

		[Tooltip("The values held here, each under its name.")]
		public List<CATValueContainer> values = new List<CATValueContainer>();

		private Dictionary<string, ICATValue> valueTable;
		private DelayedCall queuedSaveCall;

		private static ValueHolder globals;

		/// <summary>
		/// Made on first use on its own GameObject, kept across scene loads, and made again if it was
		/// destroyed.
		/// </summary>
		public static ValueHolder Globals
		{
			get
			{
				// The Unity null test is also true for a destroyed holder.
				if(globals == null)
				{
					GameObject go = new GameObject("Globals");
					DontDestroyOnLoad(go);
					globals = go.AddComponent<ValueHolder>();
				}
				return globals;
			}
		}

		/// <summary>
		/// Returns null for a name that is not held. A value stored here gets this holder as its
		/// namespace.
		/// </summary>
		public ICATValue this[string key]
		{
			get
			{
				ICATValue val;
				if(key != null && ValueTable.TryGetValue(key, out val))
				{
					return val;
				}
				return null;
			}
			set
			{
				ValueTable[key] = value;
				if(value != null)
				{
					value.SetNameSpace(this, key);
				}
			}
		}

		public bool ContainsKey(string key)
		{
			return key != null && ValueTable.ContainsKey(key);
		}

		private void Awake()
		{
			if(valueTable == null)
			{
				BuildValueTable();
			}
		}

		private Dictionary<string, ICATValue> ValueTable
		{
			get
			{
				// Built on first use, so a lookup made before Awake finds the values too.
				if(valueTable == null)
				{
					BuildValueTable();
				}
				return valueTable;
			}
		}

		private void BuildValueTable()
		{
			valueTable = new Dictionary<string, ICATValue>();
			if(values != null)
			{
				for(int i = 0; i < values.Count; i++)
				{
					ICATValue val = GetContainerValue(values[i]);
					if(val != null && !string.IsNullOrEmpty(values[i].name))
					{
						this[values[i].name] = val;
					}
				}
			}
			// A value component below another holder belongs to that holder.
			CATCustomMonoBehaviour[] components = GetComponentsInChildren<CATCustomMonoBehaviour>(true);
			for(int i = 0; i < components.Length; i++)
			{
				ICATValue val = components[i] as ICATValue;
				if(val == null)
				{
					continue;
				}
				Transform t = components[i].transform;
				while(t != transform && t.GetComponent<ValueHolder>() == null)
				{
					t = t.parent;
				}
				if(t == transform)
				{
					this[components[i].name] = val;
				}
			}
		}

		/// <summary>
		/// The container's value, or else its typed field that type names (the quaternion field
		/// differs from its type name in case only).
		/// </summary>
		private static ICATValue GetContainerValue(CATValueContainer container)
		{
			if(container == null)
			{
				return null;
			}
			ICATValue val = container.value as ICATValue;
			if(val != null || string.IsNullOrEmpty(container.type))
			{
				return val;
			}
			FieldInfo field = typeof(CATValueContainer).GetField(container.type, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
			return field != null ? field.GetValue(container) as ICATValue : null;
		}

		/// <summary>
		/// Saves are coalesced like StateMachine's: any number of calls within half a second produce
		/// one save. Nothing is saved without a storage level.
		/// </summary>
		public void QueueSave()
		{
			if(this.storageLevel == StorageLevel.None)
			{
				return;
			}
			if(queuedSaveCall != null)
			{
				return;
			}
			Conductor conductor = Conductor.GetConductor();
			if(conductor == null)
			{
				return;
			}
			queuedSaveCall = conductor.CallLater(delegate(object[] param) {
				// Save clears queuedSaveCall, so a save that already ran makes this a no-op.
				if(queuedSaveCall == null)
				{
					return;
				}
				this.Save().AddErrback(delegate(object err, object[] p) {
					Debug.LogError(err as System.Exception);
					return null;
				});
			}, 0.5f);
		}

		public Deferred Save()
		{
			if(this.storageLevel == StorageLevel.None)
			{
				return Deferred.Succeed(true);
			}
			queuedSaveCall = null;
			Conductor conductor = Conductor.GetConductor();
			if(conductor == null)
			{
				return Deferred.Fail(new System.Exception("No storage service."));
			}
			IStorageService service = conductor.GetLocalServiceByInterface<IStorageService>();
			if(service == null)
			{
				return Deferred.Fail(new System.Exception("No storage service."));
			}
			return service.Save(this);
		}

		public virtual string GetTypeName(IStorageService service)
		{
			return GetType().Name;
		}

		public virtual List<string> GetStorageKeys(IStorageService service)
		{
			List<string> keys = StorageUtilities.GetGenericStorageKeys(this.storageLevel);
			keys.Add("storageKey");
			return keys;
		}

		/// <summary>
		/// Saves the value components that persist, with their own state, and the plain (not
		/// referenced) values of a primitive or string type.
		/// </summary>
		public Dictionary<string, object> GetState(IStorageService service)
		{
			Dictionary<string, object> state = new Dictionary<string, object>();
			// A missing key is made once and then kept.
			if(string.IsNullOrEmpty(this.storageKey))
			{
				this.storageKey = Guid.NewGuid().ToString();
			}
			state["storageKey"] = this.storageKey;
			StorageUtilities.AddGenericStorageKeys(this.storageLevel, state);

			Dictionary<string, object> valueStates = new Dictionary<string, object>();
			CATContext context = new CATContext(gameObject);
			foreach(KeyValuePair<string, ICATValue> entry in ValueTable)
			{
				CATCustomMonoBehaviour component = entry.Value as CATCustomMonoBehaviour;
				if(component != null)
				{
					if(component.persist)
					{
						valueStates[entry.Key] = component.GetState(service);
					}
				}
				else if(IsPlainValue(entry.Value))
				{
					valueStates[entry.Key] = entry.Value.GetGenericValue(context);
				}
			}
			state["values"] = valueStates;
			return state;
		}

		public void SetState(IStorageService service, Dictionary<string, object> state)
		{
			if(state.ContainsKey("storageKey"))
			{
				this.storageKey = (string)state["storageKey"];
			}
			Dictionary<string, object> valueStates = state.ContainsKey("values") ? state["values"] as Dictionary<string, object> : null;
			if(valueStates == null)
			{
				return;
			}
			CATContext context = new CATContext(gameObject);
			foreach(KeyValuePair<string, object> entry in valueStates)
			{
				ICATValue val = this[entry.Key];
				CATCustomMonoBehaviour component = val as CATCustomMonoBehaviour;
				if(component != null)
				{
					component.SetState(service, entry.Value as Dictionary<string, object>);
				}
				else if(val != null)
				{
					// Stored numbers may come back as another numeric type.
					val.SetGenericValue(context, Convert.ChangeType(entry.Value, val.GetValueType()));
				}
				else if(entry.Value != null)
				{
					// A value that was set by name at run time is made again with the stored type.
					this[entry.Key] = (ICATValue)Activator.CreateInstance(typeof(CATValue<>).MakeGenericType(entry.Value.GetType()), entry.Value);
				}
			}
		}

		private static bool IsPlainValue(ICATValue val)
		{
			CATValueBase baseValue = val as CATValueBase;
			if(baseValue == null || (baseValue.referenceTarget != null && baseValue.referenceTarget.type != CATargetType.None))
			{
				return false;
			}
			Type type = val.GetValueType();
			return type.IsPrimitive || type == typeof(string);
		}
	}
}
