/*
 * CATValue<T> holds a typed value that is either kept in its own field or read from and written to
 * elsewhere, chosen by referenceTarget.type: the global ValueHolder, the context's local scope, a
 * ValueHolder on target GameObjects, an asset in a loaded bundle, or a component member reached by
 * reflection through DataBindingEvents. GetValue and SetValue dispatch on that type and pass
 * stored entries through GetCoercedValue and SetCoercedValue, which convert between strings,
 * numbers, vectors and single-item lists. When a target has no ValueHolder entry, TryBindData
 * binds to a component member, caches the read in value, and, given a callback, subscribes so
 * later member changes update value and call every registered callback. Subscribe, SetValue and
 * MarkChanged route or fire change events so listeners hear about writes. FieldComparer<T> orders
 * objects by a named public field or property.
 */
#pragma warning disable 168
#pragma warning disable 219
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Reflection;
using EldeVia.CAT;
using EldeVia;
using EldeVia.AssetBundles;

namespace EldeVia.CAT.Values
{
	/// <summary>
	/// Every constructor assigns referenceTarget, so GetValue, SetValue and Subscribe read its type
	/// without a null check.
	/// </summary>
	[Serializable]
	[CATegory("Value", 0, 0, null)]
	public class CATValue<T> : CATValueBase, ICATValue<T>, IValidatable
	{
		/// <summary>
		/// Key looked up in the chosen ValueHolder or scope; for member binding it is a dot path,
		/// which TryBindData may shorten for good by removing a leading "&lt;Type&gt;" segment.
		/// </summary>
		public string referenceName;
		/// <summary>
		/// Local value, returned when nothing is referenced or a reference cannot be resolved, and
		/// also the cache for member-bound reads.
		/// </summary>
		public T value;

		/// <summary>
		/// Set by SetNameSpace; when present, SetValue and MarkChanged fire nspaceName and
		/// "ValueChanged" on it, and Subscribe routes to it before looking at referenceTarget.
		/// </summary>
		[NonSerialized]
		protected ValueHolder nspace;
		protected string nspaceName;
		/// <summary>
		/// Null means no live member binding; SetValue retries TryBindData for each target while it
		/// stays null.
		/// </summary>
		[NonSerialized]
		protected DataBindingEvents dataBinding;
		/// <summary>
		/// The single change subscription on dataBinding, replaced on each bind that has a callback
		/// and dropped once bindingCallbacks becomes empty.
		/// </summary>
		protected EventSubscription bindingSubscription;
		/// <summary>
		/// Callbacks run in list order when the bound member changes; a callback already present is
		/// not added twice.
		/// </summary>
		protected List<Action<CATEvent> > bindingCallbacks;
		/// <summary>
		/// Filled instead of value when the bound member yields an ICATListDatasource.
		/// </summary>
		protected ICATListDatasource dataSource;
		/// <summary>
		/// Set once TryBindData has read a member, which lets GetValue return the cached value
		/// instead of warning; nothing here resets it.
		/// </summary>
		protected bool didBindData = false;
		[NonSerialized]
		private string bindAbout;

		/// <summary>
		/// Passed to DataBindingEvents.BindData on the first read and on every reread in the change
		/// handler.
		/// </summary>
		public BindingCheckFrequency bindingCheckFrequency = BindingCheckFrequency.TwicePerSecond;

		/// <summary>
		/// value stays default(T) until InitializeValue runs on the first read that finds it null.
		/// </summary>
		public CATValue()
		{
			referenceTarget = new CATarget();
			referenceTarget.type = CATargetType.None;
		}

		public CATValue(T val)
		{
			referenceTarget = new CATarget();
			referenceTarget.type = CATargetType.None;
			value = val;
		}

		/// <summary>
		/// Creates a reference of the given kind with no local value.
		/// </summary>
		public CATValue(CATargetType targetType)
		{
			referenceTarget = new CATarget();
			referenceTarget.type = targetType;
		}

		/// <summary>
		/// Uses only the local field, never the referenced value, since no context is available
		/// here; a null value gives an empty string.
		/// </summary>
		public override string ToString ()
		{
			if(value == null)
			{
				return string.Empty;
			}
			return value.ToString();
		}

		/// <summary>
		/// True when referenceTarget exists and points anywhere other than None.
		/// </summary>
		public bool IsReference
		{
			get
			{
				return referenceTarget != null ? referenceTarget.type != CATargetType.None : false;
			}
		}

		/// <summary>
		/// Drops the member-binding subscription when the garbage collector finalizes this
		/// instance.
		/// </summary>
		~CATValue()
		{
			if(bindingSubscription != null)
			{
				bindingSubscription.Unsubscribe();
			}
		}

		/// <summary>
		/// nspaceName is the event name fired on ns; the Global and Local branches of SetValue call
		/// this with a null holder on entries they create.
		/// </summary>
		public void SetNameSpace(ValueHolder ns, string name)
		{
			nspace = ns;
			nspaceName = name;
		}

		public object GetGenericValue(CATContext context)
		{
			return GetValue(context);
		}

		public Type GetValueType()
		{
			return typeof(T);
		}

		/// <summary>
		/// The cast throws when val is not a T, or when val is null and T is a value type.
		/// </summary>
		public void SetGenericValue(CATContext context, object val)
		{
			SetValue(context, (T)val);
		}

		/// <summary>
		/// Removing the last callback unsubscribes and clears dataBinding, so the next GetValue or
		/// SetValue on a GameObject target binds again from scratch.
		/// </summary>
		public void RemoveBindingCallback(Action<CATEvent> callback)
		{
			if(bindingCallbacks != null)
			{
				bindingCallbacks.Remove(callback);
				if(bindingCallbacks.Count == 0)
				{
					if(bindingSubscription != null)
					{
						bindingSubscription.Unsubscribe();
						bindingSubscription = null;
						dataBinding = null;
					}
				}
			}
		}

		/// <summary>
		/// Drops every callback at once; didBindData and the cached value are kept.
		/// </summary>
		public void RemoveBinding()
		{
			dataBinding = null;
			if(bindingSubscription != null)
			{
				bindingSubscription.Unsubscribe();
			}
			bindingSubscription = null;
			bindingCallbacks = null;
		}

		/// <summary>
		/// Returns the stored entry without coercion, or null when the name is absent, no targets
		/// are found or the type is None; for GameObject targets only the first target's
		/// ValueHolder is consulted.
		/// </summary>
		public ICATValue GetReferencedValue(CATContext context)
		{
			if(referenceTarget.type == CATargetType.Global)
			{
				if(ValueHolder.Globals.ContainsKey(referenceName))
				{
					return ValueHolder.Globals[referenceName];
				}
				return null;
			}
			else if(referenceTarget.type == CATargetType.Local)
			{
				if(context.scope.ContainsKey(referenceName))
				{
					return context.scope[referenceName];
				}
				return null;
			}
			else if(referenceTarget.type == CATargetType.None)
			{
				// not possible
			}
			else
			{
				List<GameObject> gos = referenceTarget.GetTargets(context);
				if(gos.Count > 0)
				{
					ValueHolder holder = gos[0].GetComponent<ValueHolder>();
					if(holder != null && holder.ContainsKey(referenceName))
					{
						return holder[referenceName];
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Each branch falls back to the local value, initialized on first use, when the name is
		/// not found. For example, a Local reference "hp" whose scope entry is an
		/// ICATValue&lt;string&gt; holding "12" returns 12 for T int through GetCoercedValue.
		/// </summary>
		public virtual T GetValue(CATContext context)
		{
			if(referenceTarget.type == CATargetType.Global)
			{
				if(ValueHolder.Globals.ContainsKey(referenceName))
				{
					return GetCoercedValue(ValueHolder.Globals[referenceName], context);
				}
				if(value == null)
				{
					InitializeValue();
				}
				return value;
			}
			else if(referenceTarget.type == CATargetType.Local)
			{
				// get our context value
				if(context.scope.ContainsKey(referenceName))
				{
					return GetCoercedValue(context.scope[referenceName], context);
				}
				if(value == null)
				{
					InitializeValue();
				}
				return value;
			}
			else if(referenceTarget.type == CATargetType.None)
			{
				if(value == null)
				{
					InitializeValue();
				}
				return value;
			}
			else
			{
				// Every remaining kind resolves to GameObjects; an empty referenceName asks for
				// the targets themselves, which only GameObject or List<GameObject> can receive,
				// and any other T falls through to value.
				List<GameObject> gos = referenceTarget.GetTargets(context);
				if(gos.Count > 0)
				{
					if(string.IsNullOrEmpty(referenceName))
					{
						if(typeof(T) == typeof(GameObject))
						{
							return (T)(object)gos[0];
						}
						else if(typeof(T) == typeof(List<GameObject>))
						{
							return (T)(object)gos;
						}
					}
					else
					{
						// Only the first target is consulted, and a ValueHolder entry takes
						// priority over member binding.
						ValueHolder holder = gos[0].GetComponent<ValueHolder>();
						if(holder != null && holder.ContainsKey(referenceName))
						{
							return GetCoercedValue(holder[referenceName], context);
						}
						else
						{
							// With no entry, the name is tried as a component member; on success
							// value already holds the bound read.
							TryBindData(context, null);
							if(didBindData)
							{
								return value;
							}
							if(holder == null)
							{
								Debug.LogWarning("No namespace found on " + gos[0].name + " for " + referenceName + ".", gos[0]);
							}
							else
							{
								// The holder lacks the name; if its indexer yields null,
								// GetCoercedValue reads a fresh CATValue<T> and so returns
								// default(T).
								return GetCoercedValue(holder[referenceName], context);
							}
						}
					}
				}
				else if(referenceTarget.type == CATargetType.AssetBundle)
				{
					// An asset-bundle reference is only tried when GetTargets found no objects; a
					// missing conductor, service or loaded bundle each logs and returns the local
					// value.
					var conductor = Conductor.GetConductor();
					if(conductor == null)
					{
						Debug.LogWarning("A conductor is required to download bundles!");
						return value;
					}
					var bundleService = conductor.GetLocalServiceByInterface<IAssetBundleService>();
					if(bundleService == null)
					{
						Debug.LogWarning("An AssetBundleService is required to download bundles!");
						return value;
					}
					if(!bundleService.HaveBundle(referenceTarget.bundleFileName))
					{
						Debug.LogWarning("The bundle " + referenceTarget.bundleFileName + " has not been loaded yet when trying to access it.");
						return value;
					}

					var bundle = bundleService.GetBundle(referenceTarget.bundleFileName);
					// The asset name comes from referenceTarget.named, not referenceName.
					return (T)(object)bundle.LoadAsset(referenceTarget.named, typeof(T));
				}
				else
				{
					Debug.LogWarning("No targets for variable " + referenceName + ".", context.owner);
				}
			}
			// Reached when a target path found nothing usable, for example T int with an empty
			// referenceName on a GameObject target.
			if(value == null)
			{
				InitializeValue();
			}
			return value;
		}

		/// <summary>
		/// Tests in order: exact type, object on either side, string target, string source parsed
		/// to int or float, list source taking element 0, list target wrapping one element, numeric
		/// cross-conversion, then Vector2 and Vector3; anything else logs and returns default(T).
		/// </summary>
		private T GetCoercedValue(ICATValue value, CATContext context)
		{
			if(value == null)
			{
				value = new CATValue<T>();
			}
			
			// same type
			if(value is ICATValue<T>)
			{
				return (value as ICATValue<T>).GetValue(context);
			}

			// object value, or an untyped value that reads anything as it is
			if(value is CATValue<object> || typeof(T) == typeof(object))
			{
				return (T)value.GetGenericValue(context);
			}

			// string gets ToString() anything
			if(typeof(T) == typeof(string))
			{
				// if it comes from something else
				return (T)(object)value.GetGenericValue(context).ToString();
			}
			else if(value is ICATValue<string>)
			{
				// int can come from a string
				if(typeof(T) == typeof(int))
				{
					// int.TryParse leaves 0 on failure, so "abc" reads as 0 and "42" as 42.
					int val = 0;
					int.TryParse((value as ICATValue<string>).GetValue(context), out val);
					return (T)(object)val;
				}

				// float can come from a string
				if(typeof(T) == typeof(float))
				{
					float val = 0f;
					float.TryParse((value as ICATValue<string>).GetValue(context), out val);
					return (T)(object)val;
				}

				// anything can come from a string
				if(typeof(T) == typeof(object))
				{
					return (T)value.GetGenericValue(context);
				}
			}
			// List<T> can coerce to T (first list value)
			else if(value is ICATValue<List<T> >)
			{
				// An empty list gives default(T), for example 0 for int.
				List<T> data = (value as ICATValue<List<T> >).GetValue(context);
				if(data.Count > 0)
				{
					return data[0];
				}
				return default(T);
			}
			// anything can coerce to List<T>
			else if(typeof(T).GetGenericArguments().Length > 0)
			{
				// Only the first generic argument is compared: for T List<int>, an ICATValue<int>
				// holding 5 yields a new list [5], while a different element type falls to the
				// warning.
				var subtypes = typeof(T).GetGenericArguments();
				if(value.GetValueType() == subtypes[0])
				{
					var list = (System.Collections.IList)Activator.CreateInstance(typeof(T));
					list.Add(value.GetGenericValue(context));
					return (T)(object)list;
				}
			}
			// numbers can coerce to each other
			else if(typeof(T) == typeof(float) && (value is ICATValue<int> || value is ICATValue<double> || value is ICATValue<decimal>))
			{
				return (T)(object)Convert.ToSingle(value.GetGenericValue(context));
			}
			else if(typeof(T) == typeof(int) && (value is ICATValue<float> || value is ICATValue<double> || value is ICATValue<decimal>))
			{
				// Convert.ToInt32 rounds halves to even, so 2.5f gives 2 and 3.5f gives 4.
				return (T)(object)Convert.ToInt32(value.GetGenericValue(context));
			}
			else if(typeof(T) == typeof(double) && (value is ICATValue<int> || value is ICATValue<float> || value is ICATValue<decimal>))
			{
				return (T)(object)Convert.ToDouble(value.GetGenericValue(context));
			}
			else if(typeof(T) == typeof(decimal) && (value is ICATValue<int> || value is ICATValue<float> || value is ICATValue<double>))
			{
				return (T)(object)Convert.ToDecimal(value.GetGenericValue(context));
			}
			// Vector3/Vector2
			else if(value is ICATValue<Vector3> || value is ICATValue<Vector2>)
			{
				if(typeof(T) == typeof(Vector3))
				{
					object raw = value.GetGenericValue(context);
					// Vector2 to Vector3 sets z to 0, and Vector3 to Vector2 drops z.
					return (T)(object)(raw is Vector2 ? (Vector3)(Vector2)raw : (Vector3)raw);
				}
				else if(typeof(T) == typeof(Vector2))
				{
					object raw = value.GetGenericValue(context);
					return (T)(object)(raw is Vector3 ? (Vector2)(Vector3)raw : (Vector2)raw);
				}
			}

			// The first resolved target is passed as the log's context object.
			Debug.LogWarning("Incorrect Variable Type! " + value + " " + typeof(T), referenceTarget.First(context));
			return default(T);
		}

		private object CoerceValue(object input, Type oType)
		{
			var inType = input.GetType();

			if(inType == oType)
			{
				return input;
			}

			// string gets ToString() anything
			if(oType == typeof(string))
			{
				return input.ToString();
			}
			// if the input is a string
			else if(inType == typeof(string))
			{
				// int can come from a string
				if(oType == typeof(int))
				{
					int val = 0;
					int.TryParse(input.ToString(), out val);
					return val;
				}
				
				// float can come from a string
				if(oType == typeof(float))
				{
					float val = 0f;
					float.TryParse(input.ToString(), out val);
					return val;
				}
			}
			// List<T> can coerce to T (first list value)
			else if(input is System.Collections.IList)
			{
				var list = input as System.Collections.IList;
				if(list.Count > 0)
				{
					return CoerceValue(list[0], oType);
				}
				return null;
			}
			// Vector3/Vector2
			else if(inType == typeof(Vector3) && oType == typeof(Vector2))
			{
				return (Vector2)input;
			}
			else if(inType == typeof(Vector2) && oType == typeof(Vector3))
			{
				return (Vector3)input;
			}
			// anything can coerce to List<T>
			else if(oType.GetGenericArguments().Length > 0)
			{
				var subtypes = oType.GetGenericArguments();
				if(inType == subtypes[0])
				{
					var list = (System.Collections.IList)Activator.CreateInstance(oType);
					list.Add(input);
					return list;
				}
			}

			return null;
		}

		/// <summary>
		/// Global and Local create a CATValue&lt;T&gt; entry under the name if absent, then
		/// SetCoercedValue writes into it in that entry's own type, so an existing string entry
		/// stays a string; globals also fire the name and "GlobalChanged".
		/// </summary>
		public virtual void SetValue(CATContext context, T val)
		{
			if(referenceTarget.type == CATargetType.Global)
			{
				// fire an event
				if(!ValueHolder.Globals.ContainsKey(referenceName))
				{
					ValueHolder.Globals[referenceName] = new CATValue<T>();
					ValueHolder.Globals[referenceName].SetNameSpace(null, referenceName);
				}
				ValueHolder.Globals[referenceName] = SetCoercedValue(ValueHolder.Globals[referenceName], context, val);
				CATEventManager.FireGlobalEvent(context.owner, referenceName, val);
				CATEventManager.FireGlobalEvent(context.owner, "GlobalChanged", referenceName);
			}
			else if(referenceTarget.type == CATargetType.Local)
			{
				// get our context value
				if(!context.scope.ContainsKey(referenceName))
				{
					context.scope[referenceName] = new CATValue<T>();
					context.scope[referenceName].SetNameSpace(null, referenceName);
				}
				context.scope[referenceName] = SetCoercedValue(context.scope[referenceName], context, val);
			}
			else if(referenceTarget.type == CATargetType.None)
			{
				// local value
				value = val;
			}
			else
			{
				// Every target is written, not just the first, and a bind is attempted per target
				// while dataBinding is null, passing val so the member receives it on that bind.
				referenceTarget.WithTargets(context, delegate(GameObject obj) {
					if(dataBinding == null)
					{
						TryBindData(context, null, true, val);
					}
					// TryBindData without a callback clears dataBinding before returning, so this
					// block runs only when a subscribed binding already exists; the first-bind
					// write happens inside TryBindData.
					if(dataBinding != null)
					{
						value = val;
						dataBinding.SetPropertyValue(referenceName, val);
					}
					// A ValueHolder on the target is written as well, keeping that entry's stored
					// type.
					var holder = obj.GetComponent<ValueHolder>();
					if(holder != null)
					{
						holder[referenceName] = SetCoercedValue(holder[referenceName], context, val);
						if(ValueHolder.Globals == holder)
						{
							CATEventManager.FireGlobalEvent(context.owner, referenceName, val);
							CATEventManager.FireGlobalEvent(context.owner, "GlobalChanged", referenceName);
						}
					}
				});
			}

			// nspace is tested with Unity object truthiness, so a destroyed holder counts as
			// absent.
			if(nspace)
			{
				nspace.FireEvent(nspaceName, val);
				nspace.FireEvent("ValueChanged", nspaceName);
			}
		}

		/// <summary>
		/// Writes val into the existing entry in that entry's own type and returns the same entry,
		/// so the stored type never changes; pairs with no matching rule log and leave the entry as
		/// it was.
		/// </summary>
		private ICATValue SetCoercedValue(ICATValue value, CATContext context, T val)
		{
			if(value == null)
			{
				value = new CATValue<T>();
			}

			if(value is ICATValue<T>)
			{
				(value as ICATValue<T>).SetValue(context, val);
				return value;
			}
			if(value is ICATValue<string>)
			{
				(value as ICATValue<string>).SetValue(context, val.ToString());
				return value;
			}
			if(typeof(T) == typeof(string))
			{
				if(value is ICATValue<int>)
				{
					int result = 0;
					// For example, "3.7" written into an int entry fails int.TryParse and stores
					// 0.
					int.TryParse(val.ToString(), out result);
					(value as ICATValue<int>).SetValue(context, result);
					return value;
				}
				else if(value is ICATValue<float>)
				{
					float result = 0;
					float.TryParse(val.ToString(), out result);
					(value as ICATValue<float>).SetValue(context, result);
					return value;
				}
			}
			if(typeof(T) == typeof(int))
			{
				if(value is ICATValue<float>)
				{
					(value as ICATValue<float>).SetValue(context, Convert.ToSingle(val));
					return value;
				}
				if(value is ICATValue<double>)
				{
					(value as ICATValue<double>).SetValue(context, Convert.ToDouble(val));
					return value;
				}
			}
			if(typeof(T) == typeof(float))
			{
				if(value is ICATValue<int>)
				{
					(value as ICATValue<int>).SetValue(context, Convert.ToInt32(val));
					return value;
				}
				if(value is ICATValue<double>)
				{
					(value as ICATValue<double>).SetValue(context, Convert.ToDouble(val));
					return value;
				}
			}
			if(typeof(T) == typeof(double))
			{
				if(value is ICATValue<int>)
				{
					(value as ICATValue<int>).SetValue(context, Convert.ToInt32(val));
					return value;
				}
				if(value is ICATValue<float>)
				{
					(value as ICATValue<float>).SetValue(context, Convert.ToSingle(val));
					return value;
				}
			}
			if(value is ICATValue<List<T> >)
			{
				// The entry's list is replaced by a one-item list, discarding its previous
				// contents.
				List<T> list = new List<T>();
				list.Add(val);
				(value as ICATValue<List<T> >).SetValue(context, list);
				return value;
			}
			if(value is ICATValue<Vector3>)
			{
				if(val is Vector3 || val is Vector2)
				{
					(value as ICATValue<Vector3>).SetValue(context, val is Vector2 ? (Vector3)(Vector2)(object)val : (Vector3)(object)val);
					return value;
				}
			}
			if(value is ICATValue<Vector2>)
			{
				if(val is Vector3 || val is Vector2)
				{
					(value as ICATValue<Vector2>).SetValue(context, val is Vector3 ? (Vector2)(Vector3)(object)val : (Vector2)(object)val);
					return value;
				}
			}
			// For T List<X> written into an X entry, the list's first element is written; an empty
			// list falls to the warning.
			var subtypes = typeof(T).GetGenericArguments();
			if(subtypes.Length > 0)
			{
				if(value.GetValueType() == subtypes[0] && val is System.Collections.IList && (val as System.Collections.IList).Count > 0)
				{
					object inVal = (val as System.Collections.IList)[0];
					value.SetGenericValue(context, inVal);
					return value;
				}
			}

			Debug.LogWarning("Incorrect Value Type! " + value + " " + typeof(T), context.owner);
			return value;
		}

		/// <summary>
		/// Binds without pushing a new value into the member.
		/// </summary>
		protected virtual EventSubscription TryBindData(CATContext context, Action<CATEvent> callback)
		{
			return TryBindData(context, callback, false, default(T));
		}

		/// <summary>
		/// Binds referenceName to a member on a component of the first target, reads it into value,
		/// optionally writes newValue, and with a callback subscribes so member changes update
		/// value and notify bindingCallbacks. Returns a BindingEventSubscription when a
		/// subscription exists, otherwise null, including the list-datasource case.
		/// </summary>
		protected virtual EventSubscription TryBindData(CATContext context, Action<CATEvent> callback, bool setNewValue, T newValue)
		{
			var obj = referenceTarget.First(context);

			if(bindingCallbacks == null)
			{
				bindingCallbacks = new List<Action<CATEvent> >();
			}
			if(callback != null)
			{
				if(!bindingCallbacks.Contains(callback))
				{
					bindingCallbacks.Add(callback);
				}
			}

			// Already bound to this object: the callback was just added to bindingCallbacks, which
			// the existing subscription invokes, so no rebind is needed; MarkChanged's GetValue
			// call also returns here.
			if(dataBinding != null)
			{
				if(dataBinding.gameObject == obj)
				{
					return new BindingEventSubscription<T>(callback, false, referenceName, this);
				}
			}

			// The first dot-separated segment names the member to look up on each component. A
			// "<TypeName>" prefix restricts the search to components of that type name and is
			// stripped from referenceName for good, so later calls see the shorter path and take
			// the type name from bindAbout. For example, "<Health>.current.max" gives about =
			// "Health", componentName = "current" and referenceName = "current.max".
			string componentName = referenceName.Split(new char[] { '.' })[0];
			string about = String.Empty;
			if(componentName.StartsWith("<") && componentName.EndsWith(">"))
			{
				about = componentName.Substring(1, componentName.Length - 2);
				bindAbout = about;
				componentName = referenceName.Split(new char[] { '.' })[1];
				var pieces = referenceName.Split(new char[] { '.' }).ToList();
				pieces = pieces.GetRange(1, pieces.Count-1);
				referenceName = String.Join(".", pieces.ToArray());
			}
			// Later calls recover the stripped type name from bindAbout.
			if(string.IsNullOrEmpty(about) && bindAbout != null) about = bindAbout;
			var components = obj.GetComponents<Component>();
			foreach(var component in components)
			{
				// GetComponents can return null entries for components whose script is missing, so
				// those are skipped.
				if(component == null) continue;
				var type = component.GetType();
				if(!string.IsNullOrEmpty(about))
				{
					if(type.Name != about) continue;
				}
				// Each component exposing a member of that name is bound in turn, so with a
				// callback the last match's read and subscription are the ones kept.
				var members = type.GetMember(componentName);
				foreach(var member in members)
				{
					// DataBindingEvents is added to the target on first use and reused by later
					// binds.
					dataBinding = obj.GetOrAddComponent<DataBindingEvents>();
					object bindVal = dataBinding.BindData(component, referenceName, bindingCheckFrequency);
					if(bindVal is ICATListDatasource)
					{
						dataSource = bindVal as ICATListDatasource;
						return null; // can't do anything more with a list datasource here
					}

					// coerce the value to make sure we can return it properly
					if(bindVal != null && typeof(T) != bindVal.GetType())
					{
						// Strings parse with 0 on failure and other types go through Convert, so a
						// bound int 7 read as T float becomes 7f.
						if(typeof(T) == typeof(string))
						{
							bindVal = bindVal.ToString();
						}
						else if(typeof(T) == typeof(float))
						{
							if(bindVal is string)
							{
								float result;
								float.TryParse(bindVal as string, out result);
								bindVal = result;
							}
							else
							{
								bindVal = Convert.ToSingle(bindVal);
							}
						}
						else if(typeof(T) == typeof(int))
						{
							if(bindVal is string)
							{
								int result;
								int.TryParse(bindVal as string, out result);
								bindVal = result;
							}
							else
							{
								bindVal = Convert.ToInt32(bindVal);
							}
						}
						else if(typeof(T) == typeof(double))
						{
							if(bindVal is string)
							{
								double result;
								double.TryParse(bindVal as string, out result);
								bindVal = result;
							}
							else
							{
								bindVal = Convert.ToDouble(bindVal);
							}
						}
						else if(typeof(T) == typeof(decimal))
						{
							if(bindVal is string)
							{
								decimal result;
								decimal.TryParse(bindVal as string, out result);
								bindVal = result;
							}
							else
							{
								bindVal = Convert.ToDecimal(bindVal);
							}
						}
						else if(typeof(T) == typeof(object))
						{
							// anything can be an object
						}
						else if(typeof(T).IsAssignableFrom(bindVal.GetType()))
						{
							// assignable
						}
						else
						{
							Debug.LogWarning("Can't convert " + referenceName + " to " + typeof(T) + " from " + bindVal.GetType(), context.owner);
						}
					}

					// A member that none of the conversions above fits leaves the value as it is.
					value = bindVal == null || bindVal is T ? (T)bindVal : value;
					didBindData = true;
					// SetValue's first-bind path overwrites both the cache and the member after
					// the read.
					if(setNewValue)
					{
						value = newValue;
						dataBinding.SetPropertyValue(referenceName, newValue);
					}
					if(callback == null)
					{
						// no idea at this point what the value type may be, so we aren't going to be able to throw events
						dataBinding = null;
						bindingCallbacks = null;
						return null;
					}
					else 
					{
						// Only one subscription is kept, so a rebind drops the previous one first.
						if(bindingSubscription != null)
						{
							bindingSubscription.Unsubscribe();
						}
						// Rereads the member on each change notification, converts it like the
						// first read, and skips notifying when the result equals the cache, except
						// for enumerables, strings included since string is IEnumerable, which
						// always notify.
						bindingSubscription = dataBinding.Subscribe(referenceName, delegate(CATEvent evt) {
							if(dataBinding == null)
							{
								// in case this somehow didn't get unsubscribed (it shouldn't)
								if(bindingSubscription != null)
								{
									bindingSubscription.Unsubscribe();
								}
								bindingSubscription = null;
								return;
							}
							object newBindVal = dataBinding.BindData(component, referenceName, bindingCheckFrequency);

							// coerce the value to make sure we can return it properly
							if(newBindVal != null && typeof(T) != newBindVal.GetType())
							{
								if(typeof(T) == typeof(string))
								{
									newBindVal = newBindVal.ToString();
								}
								else if(typeof(T) == typeof(float))
								{
									if(newBindVal is string)
									{
										float result;
										float.TryParse(newBindVal as string, out result);
										newBindVal = result;
									}
									else
									{
										newBindVal = Convert.ToSingle(newBindVal);
									}
								}
								else if(typeof(T) == typeof(int))
								{
									if(newBindVal is string)
									{
										int result;
										int.TryParse(newBindVal as string, out result);
										newBindVal = result;
									}
									else
									{
										newBindVal = Convert.ToInt32(newBindVal);
									}
								}
								else if(typeof(T) == typeof(double))
								{
									if(newBindVal is string)
									{
										double result;
										double.TryParse(newBindVal as string, out result);
										newBindVal = result;
									}
									else
									{
										newBindVal = Convert.ToDouble(newBindVal);
									}
								}
								else if(typeof(T) == typeof(decimal))
								{
									if(newBindVal is string)
									{
										decimal result;
										decimal.TryParse(newBindVal as string, out result);
										newBindVal = result;
									}
									else
									{
										newBindVal = Convert.ToDecimal(newBindVal);
									}
								}
								else if(typeof(T) == typeof(object))
								{
									// anything can be an object
								}
								else if(typeof(T).IsAssignableFrom(newBindVal.GetType()))
								{
									// assignable
								}
								else
								{
									Debug.LogWarning("Can't convert " + referenceName + "  from " + typeof(T) + " to " + bindVal.GetType(), context.owner);
								}
							}

							// An unconvertible read keeps the cached value, which then compares
							// equal and is dropped.
							T convVal = newBindVal == null || newBindVal is T ? (T)newBindVal : value;
							if(convVal != null)
							{
								if(convVal.Equals(value))
								{
									if(!(convVal is System.Collections.IEnumerable))
									{
										return;
									}
								}
							}
							else if(value == null)
							{
								return;
							}
							// A null read when the cache is already null was dropped above, so
							// reaching here means a real change.
							value = convVal;
							// Re-announces through any target ValueHolder entry, global events and
							// nspace before the bound callbacks run.
							MarkChanged(context);
							// Each callback receives the original notification event from
							// DataBindingEvents.
							for(int i = 0; i < bindingCallbacks.Count; ++i)
							{
								if(bindingCallbacks[i] != null)
								{
									bindingCallbacks[i](evt);
								}
							}
						}, false);
					}
				}
			}

			// A subscription left from an earlier bind also counts, so the caller gets a handle
			// even when no member matched this time.
			if(bindingSubscription != null)
			{
				return new BindingEventSubscription<T>(callback, false, referenceName, this);
			}
			return null;
		}

		/// <summary>
		/// Override point for first-read defaults; it runs whenever value is null on read, so a
		/// reference type left null runs it on every read.
		/// </summary>
		protected virtual void InitializeValue()
		{
			value = default(T);
		}

		/// <summary>
		/// Picks the event source in priority order: nspace, global events, a target ValueHolder
		/// entry, a member binding, the holder even without the entry, or a delayed retry when no
		/// targets exist yet. Local and None references without nspace return null.
		/// </summary>
		public virtual EventSubscription Subscribe(CATContext context, Action<CATEvent> callback, bool once = false)
		{
			if(nspace != null)
			{
				return nspace.Subscribe(nspaceName, callback, once);
			}
			else if(referenceTarget.type == CATargetType.Global)
			{
				return CATEventManager.SubscribeGlobal(referenceName, callback, once);
			}
			else if(referenceTarget.type == CATargetType.Local)
			{
			}
			else if(referenceTarget.type != CATargetType.None)
			{
				List<GameObject> gos = referenceTarget.GetTargets(context);
				if(gos.Count > 0)
				{
					ValueHolder holder = gos[0].GetComponent<ValueHolder>();
					if(holder != null && holder.ContainsKey(referenceName))
					{
						return holder.Subscribe(referenceName, callback, once);
					}
					else
					{
						// can't subscibe yet
						var sub = TryBindData(context, callback);
						if(sub != null)
						{
							return sub;
						}
						if(holder != null)
						{
							return holder.Subscribe(referenceName, callback, once);
						}
					}
				}
				else if(IsReference)
				{
					// IsReference holds in this branch because the type is not None; the owner
					// hosts the retry coroutine.
					if(context.owner != null)
					{
						// add a delayed sub
						var delayedEvent = new DelayedEventSubscription();
						context.owner.GetComponent<MonoBehaviour>().StartCoroutine(DelayedSubscribe(context, delayedEvent, callback, once));
						// The handle is empty until DelayedSubscribe fills in sub.subscription.
						return delayedEvent;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Polls at the end of each frame for up to 100 frames, ending early if the owner is
		/// destroyed; the first target's ValueHolder is used even without the entry, otherwise a
		/// member bind is tried. Giving up logs a warning and leaves sub.subscription unset.
		/// </summary>
		IEnumerator DelayedSubscribe(CATContext context, DelayedEventSubscription sub, Action<CATEvent> callback, bool once)
		{
			int count = 100;
			while(context.owner != null && count > 0)
			{
				count--;
				yield return new WaitForEndOfFrame();
				List<GameObject> gos = referenceTarget.GetTargets(context);
				if(gos.Count > 0)
				{
					var holder = gos[0].GetComponent<ValueHolder>();
					if(holder != null)
					{
						sub.subscription = holder.Subscribe(referenceName, callback, once);
						yield break;
					}
					else
					{
						// can't subscibe yet
						var delayedSub = TryBindData(context, callback);
						if(delayedSub != null)
						{
							sub.subscription = delayedSub;
							yield break;
						}
					}
				}
			}
			Debug.LogWarning("Unable to subscribe " + referenceName, context.owner);
		}

		/// <summary>
		/// Re-announces the current value without changing it; globals fire the name and
		/// "GlobalChanged" and return early, so nspace is not fired for them.
		/// </summary>
		public void MarkChanged(CATContext context)
		{
			var val = GetValue(context);
			if(referenceTarget.type == CATargetType.Global)
			{
				CATEventManager.FireGlobalEvent(context.owner, referenceName, val);
				CATEventManager.FireGlobalEvent(context.owner, "GlobalChanged", referenceName);
				return;
			}
			else
			{
				// Other kinds forward MarkChanged to each target's ValueHolder entry and repeat
				// the global events when that holder is the global one.
				referenceTarget.WithTargets(context, delegate(GameObject obj) {
					var holder = obj.GetComponent<ValueHolder>();
					if(holder != null && holder[referenceName] != null)
					{
						holder[referenceName].MarkChanged(context);
						if(ValueHolder.Globals == holder)
						{
							CATEventManager.FireGlobalEvent(context.owner, referenceName, val);
							CATEventManager.FireGlobalEvent(context.owner, "GlobalChanged", referenceName);
						}
					}
				});
			}

			if(nspace)
			{
				nspace.FireEvent(nspaceName, val);
				nspace.FireEvent("ValueChanged", nspaceName);
			}
		}

		/// <summary>
		/// Collects referenceTarget's own results, then flags a reference without a name and any
		/// target-level referenceName, which is downgraded to a warning only for GameObject-typed
		/// values.
		/// </summary>
		public List<ValidationResult> Validate()
		{
			var results = referenceTarget.Validate();
			if(referenceTarget.type != CATargetType.None && string.IsNullOrEmpty(referenceName))
			{
				results.Add(ValidationResult.Error(null, string.Empty, "Reference Name not set!"));
			}
			if(!string.IsNullOrEmpty(referenceTarget.referenceName))
			{
				if(typeof(T) == typeof(GameObject) || typeof(T) == typeof(List<GameObject>))
				{
					results.Add(ValidationResult.Warning(null, string.Empty, "Target has reference name set to " + referenceTarget.referenceName + ", which is most likely not what you want."));
				}
				else
				{
					results.Add(ValidationResult.Error(null, string.Empty, "Target has reference name set to " + referenceTarget.referenceName + ", which will not function correctly in this context."));
				}
			}
			return results;
		}

	}

	/// <summary>
	/// Compares same-type items by the named public field or, failing that, property through
	/// Comparer.Default; when neither exists, every such pair compares equal.
	/// </summary>
	public class FieldComparer<T> : IComparer<T>
	{
		private string sortField;

		public FieldComparer(string sortField_)
		{
			sortField = sortField_;
		}

		public int Compare(T x, T y)
		{
			if(x.GetType() != y.GetType())
			{
				// Items of different runtime types compare by their full type name strings, so
				// every item of one type sorts before every item of the other regardless of field
				// values.
				return x.GetType().ToString().CompareTo(y.GetType().ToString());
			}

			var fieldInfo = x.GetType().GetField(sortField);
			if (fieldInfo != null)
			{
				return Comparer.Default.Compare(fieldInfo.GetValue(x), fieldInfo.GetValue(y));
			}

			var propertyInfo = x.GetType().GetProperty(sortField);
			if (propertyInfo != null)
			{
				return Comparer.Default.Compare(propertyInfo.GetValue(x, null), propertyInfo.GetValue(y, null));
			}

			return 0;
		}
	}
	
}
