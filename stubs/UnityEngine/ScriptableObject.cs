// Part of the plain stand-in for the Unity engine (stubs/UnityEngine); written from the project's callers.
using System;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>A data object that lives outside scenes. CreateInstance sets up its serialized fields and sends Awake and OnEnable.</summary>
	public class ScriptableObject : Object
	{
		internal bool m_EnabledNotified;

		public ScriptableObject() { }

		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)CreateInstance(typeof(T));
		}

		public static ScriptableObject CreateInstance(Type type)
		{
			if (type == null) throw new ArgumentNullException("type");
			if (!typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract || type.ContainsGenericParameters)
			{
				Debug.LogError("Instance of " + type.Name + " couldn't be created because it is not a ScriptableObject type that can be made.");
				return null;
			}
			ScriptableObject so = CreateRaw(type);
			if (so == null) return null;
			SerializedFields.SetUp(so);
			Start(so);
			return so;
		}

		/// <summary>Constructs and registers the object, without set-up or messages.</summary>
		internal static ScriptableObject CreateRaw(Type type)
		{
			ScriptableObject so;
			try
			{
				so = (ScriptableObject)Activator.CreateInstance(type, true);
			}
			catch (TargetInvocationException e)
			{
				Engine.LogException(e.InnerException ?? e, null);
				return null;
			}
			catch (MissingMethodException)
			{
				so = (ScriptableObject)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
				so.RenewInstanceID();
			}
			Engine.s_Scriptables.Add(so);
			return so;
		}

		/// <summary>Sends Awake then OnEnable.</summary>
		internal static void Start(ScriptableObject so)
		{
			Engine.Messages m = Engine.MessagesOf(so.GetType());
			Engine.Call(so, m.Awake);
			if (so.m_Destroyed) return;
			so.m_EnabledNotified = true;
			Engine.Call(so, m.OnEnable);
		}
	}
}
