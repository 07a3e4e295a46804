// Part of the plain stand-in for the Unity engine (stubs/UnityEngine); written from the project's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// The engine's inner side: components alive, their messages (found by reflection on Unity's
	/// message names, private and inherited ones too), activation, destruction and the frame loop.
	/// </summary>
	internal static class Engine
	{
		internal const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		/// <summary>Every live component, in the order they were added.</summary>
		static readonly List<Component> s_Components = new List<Component>();
		/// <summary>Every live ScriptableObject.</summary>
		internal static readonly List<ScriptableObject> s_Scriptables = new List<ScriptableObject>();

		struct PendingDestroy
		{
			public Object obj;
			public double due;
		}
		static readonly List<PendingDestroy> s_PendingDestroys = new List<PendingDestroy>();

		/// <summary>The GameObject a component is being constructed for (so its constructor already sees gameObject).</summary>
		[ThreadStatic] internal static GameObject s_Constructing;

		static bool s_InFrame;
		internal static bool InFrame { get { return s_InFrame; } }

		// ------------------------------------------------------------------ messages

		internal sealed class Messages
		{
			public MethodInfo Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy, OnApplicationQuit;
		}

		static readonly Dictionary<Type, Messages> s_Messages = new Dictionary<Type, Messages>();
		static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> s_NamedMethods = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

		internal static Messages MessagesOf(Type type)
		{
			Messages m;
			if (s_Messages.TryGetValue(type, out m)) return m;
			m = new Messages();
			m.Awake = FindMessage(type, "Awake");
			m.OnEnable = FindMessage(type, "OnEnable");
			m.Start = FindMessage(type, "Start");
			m.FixedUpdate = FindMessage(type, "FixedUpdate");
			m.Update = FindMessage(type, "Update");
			m.LateUpdate = FindMessage(type, "LateUpdate");
			m.OnDisable = FindMessage(type, "OnDisable");
			m.OnDestroy = FindMessage(type, "OnDestroy");
			m.OnApplicationQuit = FindMessage(type, "OnApplicationQuit");
			s_Messages[type] = m;
			return m;
		}

		/// <summary>A parameterless instance method of that name, declared on the type or a base (any visibility).</summary>
		internal static MethodInfo FindMessage(Type type, string name)
		{
			var key = new KeyValuePair<Type, string>(type, name);
			MethodInfo found;
			if (s_NamedMethods.TryGetValue(key, out found)) return found;
			for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
			{
				MethodInfo mi = t.GetMethod(name, AnyInstance, null, Type.EmptyTypes, null);
				if (mi != null && !mi.IsAbstract && !mi.ContainsGenericParameters) { found = mi; break; }
			}
			s_NamedMethods[key] = found;
			return found;
		}

		/// <summary>Calls a message; an exception is logged (as Unity does) and does not stop the caller.
		/// A Start that returns IEnumerator runs as a coroutine.</summary>
		internal static void Call(Object target, MethodInfo method)
		{
			if (method == null || IsGone(target)) return;
			object result;
			try
			{
				result = method.Invoke(target, null);
			}
			catch (TargetInvocationException e)
			{
				LogException(e.InnerException ?? e, target);
				return;
			}
			IEnumerator routine = result as IEnumerator;
			MonoBehaviour mb = target as MonoBehaviour;
			if (routine != null && mb != null)
				Coroutines.Start(mb, routine, null);
		}

		static readonly Dictionary<string, MethodInfo> s_ArgMethods = new Dictionary<string, MethodInfo>();

		/// <summary>For other parts of the stand-in (physics and mouse messages): calls the method of that name
		/// (with one parameter taking the argument, or none) on the MonoBehaviours of an active object;
		/// onlyEnabled skips disabled ones.</summary>
		internal static void SendMessage(GameObject go, string methodName, object argument, bool onlyEnabled)
		{
			if (IsGone(go) || !go.activeInHierarchy) return;
			foreach (Component c in go.m_Components.ToArray())
			{
				if (c.m_Destroyed || !(c is MonoBehaviour) || (onlyEnabled && !IsEnabled(c))) continue;
				Type argType = argument == null ? null : argument.GetType();
				string key = c.GetType().AssemblyQualifiedName + "|" + methodName + "|" + (argType == null ? "" : argType.FullName);
				MethodInfo found;
				if (!s_ArgMethods.TryGetValue(key, out found))
				{
					for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
					{
						foreach (MethodInfo mi in t.GetMethods(AnyInstance))
						{
							if (mi.Name != methodName || mi.ContainsGenericParameters) continue;
							ParameterInfo[] ps = mi.GetParameters();
							if (ps.Length == 1 && (argType == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsAssignableFrom(argType))) { found = mi; break; }
							if (ps.Length == 0 && found == null) found = mi;
						}
					}
					s_ArgMethods[key] = found;
				}
				if (found == null) continue;
				try
				{
					found.Invoke(c, found.GetParameters().Length == 0 ? null : new object[] { argument });
				}
				catch (TargetInvocationException e)
				{
					LogException(e.InnerException ?? e, c);
				}
			}
		}

		internal static void LogException(Exception e, Object context)
		{
			try
			{
				Debug.LogException(e, context);
			}
			catch (Exception)
			{
				Console.Error.WriteLine(e);
			}
		}

		static bool IsGone(Object o) { return ReferenceEquals(o, null) || o.m_Destroyed; }

		internal static bool IsEnabled(Component c)
		{
			Behaviour b = c as Behaviour;
			return b == null || b.m_Enabled;
		}

		// ------------------------------------------------------------------ components

		internal static void Register(Component c) { s_Components.Add(c); }

		/// <summary>Creates a component on a GameObject, without serialized-field set-up or messages.</summary>
		internal static Component CreateComponentRaw(GameObject go, Type type)
		{
			GameObject previous = s_Constructing;
			s_Constructing = go;
			Component c;
			try
			{
				c = (Component)Activator.CreateInstance(type, true);
			}
			finally
			{
				s_Constructing = previous;
			}
			c.m_GameObject = go;
			go.m_Components.Add(c);
			s_Components.Add(c);
			return c;
		}

		internal static Component AddComponent(GameObject go, Type type)
		{
			if (IsGone(go)) throw new MissingReferenceException("The GameObject has been destroyed but you are still trying to access it.");
			if (type == null) throw new ArgumentNullException("componentType");
			if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface || type.ContainsGenericParameters)
			{
				Debug.LogError("AddComponent: '" + type.Name + "' is not a component type that can be added.");
				return null;
			}
			if (typeof(Transform).IsAssignableFrom(type))
			{
				if (type == typeof(RectTransform) && !(go.m_Transform is RectTransform))
					return Hierarchy.ReplaceWithRectTransform(go);
				return type.IsInstanceOfType(go.m_Transform) ? go.m_Transform : null;
			}
			if (HasAttribute(type, "DisallowMultipleComponent"))
			{
				foreach (Component existing in go.m_Components)
				{
					if (!existing.m_Destroyed && IsDisallowedTwin(existing.GetType(), type))
					{
						Debug.LogError("Can't add component '" + type.Name + "' to " + go.name + " because such a component is already added to the game object!");
						return null;
					}
				}
			}
			foreach (Type required in RequiredTypes(type))
			{
				if (required == null || !typeof(Component).IsAssignableFrom(required)) continue;
				if (go.GetComponent(required) == null)
					AddComponent(go, required);
			}

			Component c;
			try
			{
				c = CreateComponentRaw(go, type);
			}
			catch (TargetInvocationException e)
			{
				LogException(e.InnerException ?? e, go);
				return null;
			}
			catch (MissingMethodException)
			{
				Debug.LogError("AddComponent: '" + type.Name + "' has no parameterless constructor.");
				return null;
			}
			SerializedFields.SetUp(c);
			if (go.activeInHierarchy)
				AwakeAndEnable(c);
			return c;
		}

		static bool IsDisallowedTwin(Type existing, Type added)
		{
			// The class carrying the attribute and every class derived from it count as one kind.
			for (Type t = added; t != null && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
			{
				if (HasAttributeDeclared(t, "DisallowMultipleComponent") && t.IsAssignableFrom(existing))
					return true;
			}
			return false;
		}

		static bool HasAttribute(Type type, string name)
		{
			for (Type t = type; t != null; t = t.BaseType)
				if (HasAttributeDeclared(t, name)) return true;
			return false;
		}

		static bool HasAttributeDeclared(Type t, string name)
		{
			foreach (object a in t.GetCustomAttributes(false))
				if (a.GetType().Name == name || a.GetType().Name == name + "Attribute") return true;
			return false;
		}

		/// <summary>The types named by [RequireComponent] on the type and its bases (read from any Type-valued member).</summary>
		static IEnumerable<Type> RequiredTypes(Type type)
		{
			for (Type t = type; t != null && t != typeof(Component); t = t.BaseType)
			{
				foreach (object a in t.GetCustomAttributes(false))
				{
					Type at = a.GetType();
					if (at.Name != "RequireComponent" && at.Name != "RequireComponentAttribute") continue;
					foreach (FieldInfo f in at.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
						if (f.FieldType == typeof(Type)) yield return (Type)f.GetValue(a);
					foreach (PropertyInfo p in at.GetProperties(BindingFlags.Instance | BindingFlags.Public))
						if (p.PropertyType == typeof(Type) && p.GetIndexParameters().Length == 0 && p.CanRead && !HasBackingField(at, p))
							yield return (Type)p.GetValue(a);
				}
			}
		}

		static bool HasBackingField(Type at, PropertyInfo p)
		{
			return at.GetField("<" + p.Name + ">k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic) != null;
		}

		// ------------------------------------------------------------------ activation

		internal static void AwakeAndEnable(Component c)
		{
			if (c.m_Destroyed) return;
			Messages m = MessagesOf(c.GetType());
			if (!c.m_Awoken)
			{
				c.m_Awoken = true;
				Call(c, m.Awake);
			}
			if (c.m_Destroyed || !c.m_GameObject.activeInHierarchy) return;
			if (IsEnabled(c) && !c.m_EnabledNotified)
			{
				c.m_EnabledNotified = true;
				Call(c, m.OnEnable);
			}
		}

		internal static void Disable(Component c)
		{
			if (!c.m_EnabledNotified) return;
			c.m_EnabledNotified = false;
			Call(c, MessagesOf(c.GetType()).OnDisable);
		}

		/// <summary>After a change that may have switched the object's activeInHierarchy: sends the messages.</summary>
		internal static void ApplyActivation(GameObject go, bool wasActiveInHierarchy)
		{
			if (IsGone(go)) return;
			bool now = go.activeInHierarchy;
			if (now == wasActiveInHierarchy) return;
			if (now) ActivateTree(go);
			else DeactivateTree(go, true);
		}

		static void ActivateTree(GameObject go)
		{
			if (IsGone(go) || !go.activeInHierarchy) return;
			foreach (Component c in go.m_Components.ToArray())
			{
				if (!go.activeInHierarchy) return;
				AwakeAndEnable(c);
			}
			foreach (Transform child in go.m_Transform.m_Children.ToArray())
			{
				if (!go.activeInHierarchy) return;
				if (child.m_Parent == go.m_Transform) ActivateTree(child.m_GameObject);
			}
		}

		static void DeactivateTree(GameObject go, bool isRoot)
		{
			if (IsGone(go)) return;
			if (!isRoot && !go.m_ActiveSelf) return;
			foreach (Component c in go.m_Components.ToArray())
			{
				if (c.m_Destroyed) continue;
				Disable(c);
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null) Coroutines.StopAll(mb);
			}
			foreach (Transform child in go.m_Transform.m_Children.ToArray())
				DeactivateTree(child.m_GameObject, false);
		}

		// ------------------------------------------------------------------ destruction

		internal static void QueueDestroy(Object obj, float delay)
		{
			if (IsGone(obj)) return;
			if (obj is Transform)
			{
				Debug.LogError("Can't destroy Transform component of '" + obj.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead. Destroying the transform component is not allowed.");
				return;
			}
			s_PendingDestroys.Add(new PendingDestroy { obj = obj, due = Time.s_Time + Math.Max(0f, delay) });
		}

		internal static void ProcessPendingDestroys()
		{
			// Destroys asked for while destroying (OnDestroy) are done in the same pass.
			for (int guard = 0; guard < 100; guard++)
			{
				List<Object> due = null;
				for (int i = 0; i < s_PendingDestroys.Count; i++)
				{
					PendingDestroy p = s_PendingDestroys[i];
					if (IsGone(p.obj)) { s_PendingDestroys.RemoveAt(i); i--; continue; }
					if (p.due <= Time.s_Time + 1e-9)
					{
						if (due == null) due = new List<Object>();
						due.Add(p.obj);
						s_PendingDestroys.RemoveAt(i); i--;
					}
				}
				if (due == null) return;
				foreach (Object o in due) DestroyNow(o);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (IsGone(obj)) return;
			GameObject go = obj as GameObject;
			if (go != null) { DestroyGameObject(go); return; }
			Component c = obj as Component;
			if (c != null)
			{
				if (c is Transform)
				{
					Debug.LogError("Can't destroy Transform component of '" + c.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead. Destroying the transform component is not allowed.");
					return;
				}
				// Nothing checks [RequireComponent] here, so a component that another component on
				// the object requires is still destroyed. Unity refuses such a Destroy and logs an
				// error saying the other component depends on it.
				DestroyComponent(c);
				return;
			}
			ScriptableObject so = obj as ScriptableObject;
			if (so != null)
			{
				if (so.m_EnabledNotified)
				{
					so.m_EnabledNotified = false;
					Call(so, MessagesOf(so.GetType()).OnDisable);
				}
				Call(so, MessagesOf(so.GetType()).OnDestroy);
				so.m_Destroyed = true;
				s_Scriptables.Remove(so);
				return;
			}
			obj.m_Destroyed = true;
		}

		static void DestroyComponent(Component c)
		{
			Disable(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null) Coroutines.StopAll(mb);
			if (c.m_Awoken && !c.m_DestroySent)
			{
				c.m_DestroySent = true;
				Call(c, MessagesOf(c.GetType()).OnDestroy);
			}
			if (c.m_Destroyed) return;
			c.m_Destroyed = true;
			if (c.m_GameObject != null) c.m_GameObject.m_Components.Remove(c);
		}

		static void DestroyGameObject(GameObject go)
		{
			if (go.m_Destroying) return;
			bool wasActive = go.activeInHierarchy;
			List<GameObject> tree = new List<GameObject>();
			Collect(go, tree);
			foreach (GameObject g in tree) g.m_Destroying = true;
			if (wasActive) DeactivateTree(go, true);
			foreach (GameObject g in tree)
			{
				foreach (Component c in g.m_Components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null) Coroutines.StopAll(mb);
					if (c.m_Awoken && !c.m_DestroySent && !c.m_Destroyed)
					{
						c.m_DestroySent = true;
						Call(c, MessagesOf(c.GetType()).OnDestroy);
					}
				}
			}
			Hierarchy.Detach(go);
			foreach (GameObject g in tree)
			{
				foreach (Component c in g.m_Components) c.m_Destroyed = true;
				g.m_Destroyed = true;
			}
		}

		static void Collect(GameObject go, List<GameObject> into)
		{
			into.Add(go);
			foreach (Transform child in go.m_Transform.m_Children) Collect(child.m_GameObject, into);
		}

		// ------------------------------------------------------------------ finding

		/// <summary>All GameObjects of the loaded scenes (and the DontDestroyOnLoad scene), in hierarchy order.</summary>
		internal static IEnumerable<GameObject> AllGameObjects(bool includeInactive)
		{
			foreach (SceneData scene in SceneRegistry.SearchScenes())
				foreach (GameObject root in scene.roots.ToArray())
					foreach (GameObject g in Walk(root, includeInactive))
						yield return g;
		}

		static IEnumerable<GameObject> Walk(GameObject go, bool includeInactive)
		{
			if (IsGone(go)) yield break;
			if (!includeInactive && !go.m_ActiveSelf) yield break;
			yield return go;
			foreach (Transform child in go.m_Transform.m_Children.ToArray())
				foreach (GameObject g in Walk(child.m_GameObject, includeInactive))
					yield return g;
		}

		internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
		{
			if (type == null) throw new ArgumentNullException("type");
			bool wantGameObjects = type.IsAssignableFrom(typeof(GameObject));
			bool wantComponents = typeof(Component).IsAssignableFrom(type) || type.IsAssignableFrom(typeof(Component)) || type.IsInterface;
			if (wantGameObjects || wantComponents)
			{
				foreach (GameObject g in AllGameObjects(includeInactive))
				{
					if (wantGameObjects) yield return g;
					if (wantComponents)
						foreach (Component c in g.m_Components.ToArray())
							if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
				}
			}
			if (type.IsAssignableFrom(typeof(ScriptableObject)) || typeof(ScriptableObject).IsAssignableFrom(type) || type.IsInterface)
			{
				foreach (ScriptableObject so in s_Scriptables.ToArray())
					if (!so.m_Destroyed && type.IsInstanceOfType(so)) yield return so;
			}
		}

		// ------------------------------------------------------------------ the frame

		static List<Component> Snapshot()
		{
			s_Components.RemoveAll(c => c.m_Destroyed);
			return new List<Component>(s_Components);
		}

		static bool Runs(Component c)
		{
			return !c.m_Destroyed && c.m_GameObject != null && IsEnabled(c) && c.m_GameObject.activeInHierarchy;
		}

		static void StartPass()
		{
			foreach (Component c in Snapshot())
			{
				if (c.m_Started || !c.m_Awoken || !Runs(c)) continue;
				c.m_Started = true;
				Call(c, MessagesOf(c.GetType()).Start);
			}
		}

		enum Phase { Fixed, Update, Late }

		static void RunPhase(Phase phase)
		{
			foreach (Component c in Snapshot())
			{
				if (!c.m_Started || !Runs(c)) continue;
				Messages m = MessagesOf(c.GetType());
				MethodInfo mi = phase == Phase.Fixed ? m.FixedUpdate : phase == Phase.Update ? m.Update : m.LateUpdate;
				if (mi != null) Call(c, mi);
			}
		}

		internal static void RunFrame(float deltaTime)
		{
			if (s_InFrame) throw new InvalidOperationException("StandIn.Step was called from inside a frame.");
			if (deltaTime < 0f) throw new ArgumentOutOfRangeException("deltaTime");
			s_InFrame = true;
			try
			{
				Input.BeginFrame();
				Time.BeginFrame(deltaTime);
				SceneRegistry.ProcessOperations();
				StartPass();
				while (Time.NextFixedStepDue())
				{
					Time.BeginFixedStep();
					try
					{
						StartPass();
						RunPhase(Phase.Fixed);
						StandIn.RaiseFixedStep();
						Coroutines.ResumeAfterFixedUpdate();
					}
					finally
					{
						Time.EndFixedStep();
					}
				}
				StartPass();
				StandIn.RaiseBeforeUpdate();
				RunPhase(Phase.Update);
				Coroutines.ResumeAfterUpdate();
				StartPass();
				RunPhase(Phase.Late);
				StandIn.RaiseAfterLateUpdate();
				Coroutines.ResumeEndOfFrame();
				ProcessPendingDestroys();
			}
			finally
			{
				s_InFrame = false;
			}
		}

		/// <summary>Sends OnApplicationQuit to the running behaviours.</summary>
		internal static void SendApplicationQuit()
		{
			foreach (Component c in Snapshot())
				if (Runs(c)) Call(c, MessagesOf(c.GetType()).OnApplicationQuit);
		}

		/// <summary>Destroys every object (OnDisable/OnDestroy sent) and forgets all engine state.</summary>
		internal static void DestroyEverything()
		{
			foreach (SceneData scene in SceneRegistry.AllScenesForReset())
				foreach (GameObject root in scene.roots.ToArray())
					DestroyNow(root);
			foreach (ScriptableObject so in s_Scriptables.ToArray())
				DestroyNow(so);
			foreach (Component c in s_Components) c.m_Destroyed = true;
			s_Components.Clear();
			s_Scriptables.Clear();
			s_PendingDestroys.Clear();
			Coroutines.Clear();
		}
	}
}
