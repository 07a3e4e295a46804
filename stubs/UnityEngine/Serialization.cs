// Part of the plain stand-in for the Unity engine (stubs/UnityEngine); written from the project's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

#pragma warning disable SYSLIB0050 // Unity's [Serializable]/[NonSerialized] are what is read here, not formatter serialization

namespace UnityEngine
{
	/// <summary>
	/// The fields Unity's serializer keeps, and what it leaves in them. A field is serialized when it is
	/// an instance field, public or [SerializeField], not readonly/const/[NonSerialized], and of a type
	/// Unity serializes: primitives, enums, strings, references to engine objects, the engine's structs,
	/// [Serializable] structs and non-abstract classes of the project (not from System), and List&lt;T&gt; or
	/// T[] of those. Nesting of [Serializable] classes is cut at MaxDepth levels, as Unity does.
	/// </summary>
	internal static class SerializedFields
	{
		internal const int MaxDepth = 10;

		internal enum Kind { None, Plain, ObjectRef, Struct, Class, List, Array }

		internal sealed class Plan
		{
			public FieldInfo field;
			public Kind kind;
			public Type elementType;
			public Kind elementKind;
			public bool engineDeclared;
		}

		static readonly Assembly s_Engine = typeof(Object).Assembly;
		static readonly Dictionary<Type, Plan[]> s_Plans = new Dictionary<Type, Plan[]>();
		static readonly Dictionary<Type, FieldInfo[]> s_EngineFields = new Dictionary<Type, FieldInfo[]>();
		static readonly Dictionary<Type, Kind> s_Kinds = new Dictionary<Type, Kind>();

		static bool IsCore(Type t)
		{
			return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
				|| t == typeof(ScriptableObject) || t == typeof(Transform) || t == typeof(RectTransform) || t == typeof(GameObject);
		}

		static bool IsSystemType(Type t)
		{
			if (t.Assembly == typeof(object).Assembly) return true;
			string ns = t.Namespace;
			return ns != null && (ns == "System" || ns.StartsWith("System.", StringComparison.Ordinal) || ns.StartsWith("Microsoft.", StringComparison.Ordinal));
		}

		static bool HasSerializable(Type t) { return (t.Attributes & TypeAttributes.Serializable) != 0; }

		internal static bool IsSerializableClass(Type t)
		{
			return t.IsClass && !t.IsAbstract && HasSerializable(t) && !t.ContainsGenericParameters
				&& !typeof(Delegate).IsAssignableFrom(t) && !typeof(Object).IsAssignableFrom(t)
				&& !IsSystemType(t) && t != typeof(string);
		}

		static Kind KindOf(Type t, bool asElement)
		{
			if (!asElement)
			{
				Kind cached;
				if (s_Kinds.TryGetValue(t, out cached)) return cached;
				Kind k = ComputeKind(t, false);
				s_Kinds[t] = k;
				return k;
			}
			return ComputeKind(t, true);
		}

		static Kind ComputeKind(Type t, bool asElement)
		{
			if (t == typeof(string) || t.IsPrimitive || t.IsEnum || t == typeof(decimal)) return Kind.Plain;
			if (typeof(Object).IsAssignableFrom(t)) return Kind.ObjectRef;
			if (t.IsValueType)
			{
				if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>)) return Kind.None;
				if (t.Assembly == s_Engine) return Kind.Plain;
				if (HasSerializable(t) && !IsSystemType(t) && !t.ContainsGenericParameters) return Kind.Struct;
				return Kind.None;
			}
			if (t.IsArray)
			{
				if (asElement || t.GetArrayRank() != 1) return Kind.None;
				return ComputeKind(t.GetElementType(), true) == Kind.None ? Kind.None : Kind.Array;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				if (asElement) return Kind.None;
				return ComputeKind(t.GetGenericArguments()[0], true) == Kind.None ? Kind.None : Kind.List;
			}
			if (IsSerializableClass(t)) return Kind.Class;
			return Kind.None;
		}

		/// <summary>
		/// Matches an attribute by its short type name alone, whatever its namespace, so a project
		/// type named SerializeField also counts here; Unity looks for its own
		/// UnityEngine.SerializeField attribute.
		/// </summary>
		static bool HasAttribute(FieldInfo f, string name)
		{
			foreach (object a in f.GetCustomAttributes(false))
			{
				string n = a.GetType().Name;
				if (n == name || n == name + "Attribute") return true;
			}
			return false;
		}

		internal static Plan[] PlanOf(Type type)
		{
			Plan[] plans;
			if (s_Plans.TryGetValue(type, out plans)) return plans;
			List<Plan> list = new List<Plan>();
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				if (IsCore(t)) continue;
				foreach (FieldInfo f in t.GetFields(Engine.AnyInstance))
				{
					if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) continue;
					if (!f.IsPublic && !HasAttribute(f, "SerializeField")) continue;
					// [SerializeReference] fields get no plan at all, so SetUp leaves them as they
					// are and Instantiate does not copy them into the clone, which keeps what its
					// constructor set; Unity serializes these fields and gives the clone copies of
					// the referenced objects.
					if (HasAttribute(f, "SerializeReference")) continue;
					Kind k = KindOf(f.FieldType, false);
					if (k == Kind.None) continue;
					Plan p = new Plan { field = f, kind = k, engineDeclared = t.Assembly == s_Engine };
					if (k == Kind.List) p.elementType = f.FieldType.GetGenericArguments()[0];
					if (k == Kind.Array) p.elementType = f.FieldType.GetElementType();
					if (p.elementType != null) p.elementKind = ComputeKind(p.elementType, true);
					list.Add(p);
				}
			}
			plans = list.ToArray();
			s_Plans[type] = plans;
			return plans;
		}

		/// <summary>Every instance field declared by the engine's own (stand-in) types below the core classes.</summary>
		static FieldInfo[] EngineFieldsOf(Type type)
		{
			FieldInfo[] fields;
			if (s_EngineFields.TryGetValue(type, out fields)) return fields;
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				if (IsCore(t) || t.Assembly != s_Engine) continue;
				foreach (FieldInfo f in t.GetFields(Engine.AnyInstance))
					if (!f.IsStatic && !f.IsLiteral) list.Add(f);
			}
			fields = list.ToArray();
			s_EngineFields[type] = fields;
			return fields;
		}

		/// <summary>An instance made with the parameterless constructor (public or not); null when there is none.</summary>
		internal static object New(Type t)
		{
			try
			{
				return Activator.CreateInstance(t, true);
			}
			catch (MissingMethodException)
			{
				return null;
			}
			catch (TargetInvocationException e)
			{
				Engine.LogException(e.InnerException ?? e, null);
				return null;
			}
		}

		// ------------------------------------------------------------------ set-up

		/// <summary>Fills the serialized fields that Unity never leaves null: strings get "", [Serializable]
		/// class fields new instances (recursively), null lists and arrays empty ones.</summary>
		internal static void SetUp(object target)
		{
			SetUp(target, 0, new HashSet<object>(ReferenceEqualityComparer.Instance));
		}

		static void SetUp(object target, int depth, HashSet<object> seen)
		{
			if (target == null) return;
			if (!target.GetType().IsValueType && !seen.Add(target)) return;
			foreach (Plan p in PlanOf(target.GetType()))
			{
				FieldInfo f = p.field;
				switch (p.kind)
				{
					case Kind.Plain:
					{
						if (f.FieldType == typeof(string) && f.GetValue(target) == null)
							f.SetValue(target, "");
						break;
					}
					case Kind.Class:
					{
						object v = f.GetValue(target);
						if (depth >= MaxDepth) break;
						if (v == null)
						{
							v = New(f.FieldType);
							if (v == null) break;
							f.SetValue(target, v);
						}
						SetUp(v, depth + 1, seen);
						break;
					}
					case Kind.Struct:
					{
						if (depth >= MaxDepth) break;
						object boxed = f.GetValue(target);
						SetUp(boxed, depth + 1, seen);
						f.SetValue(target, boxed);
						break;
					}
					case Kind.List:
					{
						IList list = (IList)f.GetValue(target);
						if (list == null)
						{
							list = (IList)Activator.CreateInstance(f.FieldType);
							f.SetValue(target, list);
						}
						SetUpElements(list, p, depth, seen);
						break;
					}
					case Kind.Array:
					{
						Array array = (Array)f.GetValue(target);
						if (array == null)
						{
							array = Array.CreateInstance(p.elementType, 0);
							f.SetValue(target, array);
						}
						SetUpElements(array, p, depth, seen);
						break;
					}
				}
			}
		}

		static void SetUpElements(IList list, Plan p, int depth, HashSet<object> seen)
		{
			if (depth >= MaxDepth) return;
			if (p.elementKind != Kind.Class && p.elementKind != Kind.Struct) return;
			for (int i = 0; i < list.Count; i++)
			{
				object e = list[i];
				if (e == null && p.elementKind == Kind.Class)
				{
					e = New(p.elementType);
					if (e == null) continue;
					list[i] = e;
				}
				SetUp(e, depth + 1, seen);
				if (p.elementKind == Kind.Struct) list[i] = e;
			}
		}

		// ------------------------------------------------------------------ copying (Instantiate)

		static readonly object Skip = new object();

		/// <summary>Copies what Instantiate copies from src into dst (same type): the serialized fields, deep
		/// for [Serializable] values, lists and arrays; every field of the engine's own types; references to
		/// objects in the map are pointed at their clones.</summary>
		internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth = 0)
		{
			Type type = src.GetType();
			foreach (Plan p in PlanOf(type))
			{
				if (p.engineDeclared) continue;
				object v = CopyValue(p.field.GetValue(src), p.kind, p.elementType, p.elementKind, map, depth);
				if (v != Skip) p.field.SetValue(dst, v);
			}
			foreach (FieldInfo f in EngineFieldsOf(type))
			{
				object v = CopyAny(f.GetValue(src), f.FieldType, map, depth);
				if (v != Skip) f.SetValue(dst, v);
			}
		}

		static Object Remap(Object o, Dictionary<Object, Object> map)
		{
			if (ReferenceEquals(o, null)) return null;
			Object clone;
			return map.TryGetValue(o, out clone) ? clone : o;
		}

		static object CopyValue(object v, Kind kind, Type elementType, Kind elementKind, Dictionary<Object, Object> map, int depth)
		{
			switch (kind)
			{
				case Kind.Plain:
					return v;
				case Kind.ObjectRef:
					return Remap(v as Object, map);
				case Kind.Struct:
				{
					if (v == null) return v;
					object copy = RuntimeHelpers.GetObjectValue(v);
					if (depth < MaxDepth) CopyFields(v, copy, map, depth + 1);
					return copy;
				}
				case Kind.Class:
				{
					if (v == null || depth >= MaxDepth) return null;
					// The copy takes the runtime type of the value, so an instance of a subclass
					// held in a field of its base class stays that subclass with all its fields;
					// Unity serializes such a field by its declared type, so the clone gets an
					// instance of the base class and the subclass's own data is lost.
					Type rt = v.GetType();
					object copy = New(rt) ?? RuntimeHelpers.GetUninitializedObject(rt);
					CopyFields(v, copy, map, depth + 1);
					return copy;
				}
				case Kind.List:
				{
					if (v == null) return null;
					IList src = (IList)v;
					IList list = (IList)Activator.CreateInstance(v.GetType());
					foreach (object e in src) list.Add(CopyValue(e, elementKind, null, Kind.None, map, depth));
					return list;
				}
				case Kind.Array:
				{
					if (v == null) return null;
					Array src = (Array)v;
					Array array = Array.CreateInstance(elementType, src.Length);
					for (int i = 0; i < src.Length; i++) array.SetValue(CopyValue(src.GetValue(i), elementKind, null, Kind.None, map, depth), i);
					return array;
				}
			}
			return Skip;
		}

		/// <summary>Copy of any value held by a field of an engine type: collections are copied (delegates are
		/// left as the constructor made them), [Serializable] values deep, other objects shared.</summary>
		static object CopyAny(object v, Type declared, Dictionary<Object, Object> map, int depth)
		{
			if (typeof(Delegate).IsAssignableFrom(declared)) return Skip;
			if (v == null) return null;
			Object o = v as Object;
			if (!ReferenceEquals(o, null)) return Remap(o, map);
			Type t = v.GetType();
			if (t.IsValueType || v is string) return v;
			if (v is Delegate) return Skip;
			if (depth >= MaxDepth) return Skip;
			if (t.IsArray && t.GetArrayRank() == 1)
			{
				Type et = t.GetElementType();
				if (typeof(Delegate).IsAssignableFrom(et)) return Skip;
				Array src = (Array)v;
				Array array = Array.CreateInstance(et, src.Length);
				for (int i = 0; i < src.Length; i++)
				{
					object e = CopyAny(src.GetValue(i), et, map, depth + 1);
					array.SetValue(e == Skip ? src.GetValue(i) : e, i);
				}
				return array;
			}
			if (t.IsGenericType)
			{
				Type def = t.GetGenericTypeDefinition();
				Type[] args = t.GetGenericArguments();
				foreach (Type a in args)
					if (typeof(Delegate).IsAssignableFrom(a)) return Skip;
				if (def == typeof(List<>))
				{
					IList list = (IList)Activator.CreateInstance(t);
					foreach (object e in (IList)v)
					{
						object c = CopyAny(e, args[0], map, depth + 1);
						list.Add(c == Skip ? e : c);
					}
					return list;
				}
				if (def == typeof(Dictionary<,>))
				{
					IDictionary dict = (IDictionary)Activator.CreateInstance(t);
					foreach (DictionaryEntry e in (IDictionary)v)
					{
						object k = CopyAny(e.Key, args[0], map, depth + 1);
						object val = CopyAny(e.Value, args[1], map, depth + 1);
						dict[k == Skip ? e.Key : k] = val == Skip ? e.Value : val;
					}
					return dict;
				}
				if (def == typeof(HashSet<>) || def == typeof(Queue<>) || def == typeof(Stack<>) || def == typeof(LinkedList<>))
				{
					try { return Activator.CreateInstance(t, v); } catch (Exception) { return Skip; }
				}
			}
			// [Serializable] values and the engine's own state objects are copied, other objects shared.
			if (IsSerializableClass(t) || (t.Assembly == s_Engine && t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters))
			{
				object copy = New(t) ?? RuntimeHelpers.GetUninitializedObject(t);
				CopyFields(v, copy, map, depth + 1);
				return copy;
			}
			return v;
		}
	}

	/// <summary>Instantiate: GameObject trees with their components, ScriptableObjects, and plain assets.</summary>
	internal static class Cloning
	{
		internal static Object Clone(Object original, Transform parent, bool worldSpace, bool setPose, Vector3 position, Quaternion rotation)
		{
			if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			if (!ReferenceEquals(parent, null) && parent.m_Destroyed)
				throw new MissingReferenceException("The parent you want to instantiate under has been destroyed.");
			GameObject go = original as GameObject;
			Component component = original as Component;
			if (component != null) go = component.m_GameObject;
			if (go != null) return CloneTree(original, go, parent, worldSpace, setPose, position, rotation);
			ScriptableObject so = original as ScriptableObject;
			if (so != null) return CloneScriptable(so);
			return CloneAsset(original);
		}

		static Object CloneTree(Object original, GameObject src, Transform parent, bool worldSpace, bool setPose, Vector3 position, Quaternion rotation)
		{
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			GameObject root = CloneNode(src, null, map, pairs);
			foreach (KeyValuePair<Component, Component> p in pairs)
				SerializedFields.CopyFields(p.Key, p.Value, map);
			foreach (KeyValuePair<Component, Component> p in pairs)
				SerializedFields.SetUp(p.Value);
			root.name = src.name + "(Clone)";

			Transform st = src.m_Transform;
			Transform rt = root.m_Transform;
			Vector3 worldPos = st.position;
			Quaternion worldRot = st.rotation;
			Vector3 worldScale = st.lossyScale;
			if (parent == null)
			{
				SceneRegistry.MoveRootToScene(root, SceneRegistry.ActiveSceneData);
				rt.m_LocalPosition = setPose ? position : worldPos;
				rt.m_LocalRotation = setPose ? rotation : worldRot;
			}
			else
			{
				Hierarchy.Reparent(rt, parent);
				if (setPose)
				{
					rt.rotation = rotation;
					rt.position = position;
				}
				else if (worldSpace)
				{
					rt.rotation = worldRot;
					rt.position = worldPos;
					Vector3 ps = parent.lossyScale;
					rt.m_LocalScale = new Vector3(ps.x == 0f ? 0f : worldScale.x / ps.x, ps.y == 0f ? 0f : worldScale.y / ps.y, ps.z == 0f ? 0f : worldScale.z / ps.z);
				}
			}
			Engine.ApplyActivation(root, false);
			return map[original];
		}

		/// <summary>Makes the copy of one GameObject (staged in the prefab holder, so nothing runs yet) and of its children.</summary>
		static GameObject CloneNode(GameObject src, GameObject parentClone, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			Transform st = src.m_Transform;
			GameObject dst = new GameObject(src.name, st.GetType(), SceneRegistry.PrefabHolder);
			dst.m_ActiveSelf = src.m_ActiveSelf;
			dst.m_Tag = src.m_Tag;
			dst.m_Layer = src.m_Layer;
			Transform dt = dst.m_Transform;
			dt.m_LocalPosition = st.m_LocalPosition;
			dt.m_LocalRotation = st.m_LocalRotation;
			dt.m_LocalScale = st.m_LocalScale;
			RectTransform srt = st as RectTransform;
			if (srt != null) ((RectTransform)dt).CopyRectFrom(srt);
			map[src] = dst;
			map[st] = dt;
			if (parentClone != null) Hierarchy.Reparent(dt, parentClone.m_Transform);
			foreach (Component c in src.m_Components.ToArray())
			{
				if (c is Transform || c.m_Destroyed) continue;
				Component nc;
				try
				{
					nc = Engine.CreateComponentRaw(dst, c.GetType());
				}
				catch (TargetInvocationException e)
				{
					Engine.LogException(e.InnerException ?? e, dst);
					continue;
				}
				Behaviour b = c as Behaviour;
				if (b != null) ((Behaviour)nc).m_Enabled = b.m_Enabled;
				map[c] = nc;
				pairs.Add(new KeyValuePair<Component, Component>(c, nc));
			}
			foreach (Transform child in st.m_Children.ToArray())
				CloneNode(child.m_GameObject, dst, map, pairs);
			return dst;
		}

		static Object CloneScriptable(ScriptableObject src)
		{
			ScriptableObject dst = ScriptableObject.CreateRaw(src.GetType());
			if (dst == null) return null;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			map[src] = dst;
			SerializedFields.CopyFields(src, dst, map);
			SerializedFields.SetUp(dst);
			dst.name = src.name + "(Clone)";
			ScriptableObject.Start(dst);
			return dst;
		}

		static Object CloneAsset(Object src)
		{
			Object dst = src.ShallowClone();
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			map[src] = dst;
			SerializedFields.CopyFields(src, dst, map);
			dst.name = src.name + "(Clone)";
			return dst;
		}
	}
}
