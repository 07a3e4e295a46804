// Part of the plain stand-in for the Unity engine (stubs/UnityEngine); written from the project's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>Base of the project's scripts: messages (Awake, Start, Update, ...) are found by name; coroutines.</summary>
	public class MonoBehaviour : Behaviour
	{
		// ------------------------------------------------------------------ coroutines

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return Coroutines.Start(this, routine, null);
		}

		/// <summary>Starts the coroutine method of that name (any visibility, with no argument or one).</summary>
		public Coroutine StartCoroutine(string methodName)
		{
			return StartCoroutine(methodName, null);
		}

		public Coroutine StartCoroutine(string methodName, object value)
		{
			if (methodName == null) throw new ArgumentNullException("methodName");
			MethodInfo method = FindCoroutineMethod(GetType(), methodName, value != null);
			if (method == null)
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			IEnumerator routine;
			try
			{
				routine = method.Invoke(this, method.GetParameters().Length == 0 ? null : new object[] { value }) as IEnumerator;
			}
			catch (TargetInvocationException e)
			{
				Engine.LogException(e.InnerException ?? e, this);
				return null;
			}
			if (routine == null)
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			return Coroutines.Start(this, routine, methodName);
		}

		static MethodInfo FindCoroutineMethod(Type type, string name, bool withValue)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(Engine.AnyInstance))
				{
					if (m.Name != name || m.ContainsGenericParameters || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType)) continue;
					int n = m.GetParameters().Length;
					if (n == 0 || (n == 1 && withValue)) return m;
				}
			}
			return null;
		}

		public void StopCoroutine(IEnumerator routine)
		{
			if (routine == null) return;
			Coroutines.StopWhere(co => ReferenceEquals(co.m_Owner, this) && co.m_Routine == routine);
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine == null || !ReferenceEquals(routine.m_Owner, this)) return;
			Coroutines.Stop(routine);
		}

		/// <summary>Stops the coroutines that were started by this name (the string form of StartCoroutine).</summary>
		public void StopCoroutine(string methodName)
		{
			Coroutines.StopWhere(co => ReferenceEquals(co.m_Owner, this) && co.m_MethodName == methodName);
		}
	}
}
