// Part of the plain stand-in for the Unity engine (stubs/UnityEngine); written from the project's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>Base of the project's scripts: messages (Awake, Start, Update, ...) are found by name; coroutines and Invoke.</summary>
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

		public void StopAllCoroutines()
		{
			Coroutines.StopAll(this);
		}

		// ------------------------------------------------------------------ Invoke

		public void Invoke(string methodName, float time)
		{
			Invokes.Add(this, methodName, time, -1f);
		}

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			if (repeatRate <= 0f) throw new UnityException("Invoke repeat rate has to be larger than 0.00001F");
			Invokes.Add(this, methodName, time, repeatRate);
		}

		public void CancelInvoke() { Invokes.Cancel(this, null); }
		public void CancelInvoke(string methodName) { Invokes.Cancel(this, methodName); }
		public bool IsInvoking() { return Invokes.IsInvoking(this, null); }
		public bool IsInvoking(string methodName) { return Invokes.IsInvoking(this, methodName); }

		public static void print(object message)
		{
			Debug.Log(message);
		}
	}

	/// <summary>Pending Invoke/InvokeRepeating calls, run just before Update once due (scaled time).</summary>
	internal static class Invokes
	{
		sealed class Entry
		{
			public MonoBehaviour owner;
			public string method;
			public double due;
			public float rate;
			public bool cancelled;
		}

		static readonly List<Entry> s_Entries = new List<Entry>();

		internal static void Add(MonoBehaviour owner, string method, float time, float rate)
		{
			s_Entries.Add(new Entry { owner = owner, method = method, due = Time.s_Time + Math.Max(0f, time), rate = rate });
		}

		internal static void Cancel(MonoBehaviour owner, string method)
		{
			foreach (Entry e in s_Entries)
				if (ReferenceEquals(e.owner, owner) && (method == null || e.method == method)) e.cancelled = true;
			s_Entries.RemoveAll(e => e.cancelled);
		}

		internal static void CancelAll(MonoBehaviour owner) { Cancel(owner, null); }

		internal static bool IsInvoking(MonoBehaviour owner, string method)
		{
			foreach (Entry e in s_Entries)
				if (!e.cancelled && ReferenceEquals(e.owner, owner) && (method == null || e.method == method)) return true;
			return false;
		}

		internal static void Run()
		{
			foreach (Entry e in s_Entries.ToArray())
			{
				if (e.cancelled) continue;
				if (e.owner.m_Destroyed) { e.cancelled = true; continue; }
				if (e.due > Time.s_Time + 1e-9) continue;
				if (!e.owner.m_GameObject.activeInHierarchy) continue;
				if (e.rate > 0f) e.due += e.rate;
				else e.cancelled = true;
				MethodInfo m = Engine.FindMessage(e.owner.GetType(), e.method);
				if (m == null)
					Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.method + " couldn't be called.");
				else
					Engine.Call(e.owner, m);
			}
			s_Entries.RemoveAll(e => e.cancelled);
		}

		internal static void Clear() { s_Entries.Clear(); }
	}
}
