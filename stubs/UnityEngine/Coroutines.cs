// Part of the plain stand-in for the Unity engine (stubs/UnityEngine); written from the project's callers.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>Base of the objects a coroutine yields to wait for something.</summary>
	public class YieldInstruction
	{
	}

	/// <summary>A running coroutine; yielding it waits until it ends.</summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Routine;
		internal string m_MethodName;
		/// <summary>The coroutine made for an IEnumerator this one yielded (ends with this one).</summary>
		internal Coroutine m_Child;
		internal Coroutine m_WaitingOn;
		internal List<Coroutine> m_Waiters;
		internal Coroutines.Wait m_Wait;
		internal double m_Until;
		internal int m_Mark;
		internal AsyncOperation m_Operation;
		internal bool m_Done;

		internal Coroutine() { }
	}

	/// <summary>Waits the given seconds of scaled time (Time.time).</summary>
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	/// <summary>Waits until the end of the frame (after LateUpdate).</summary>
	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	/// <summary>Waits until after the next FixedUpdate.</summary>
	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	/// <summary>A wait written in C#: the coroutine waits while keepWaiting is true (checked once a frame, after Update).</summary>
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current { get { return null; } }

		public bool MoveNext() { return keepWaiting; }

		public virtual void Reset() { }
	}

	/// <summary>
	/// The coroutine scheduler. StartCoroutine runs to the first yield at once. A coroutine waiting for
	/// null (or anything not recognised) resumes after Update of the next frame; WaitForSeconds after
	/// Update once Time.time has reached the end; WaitForFixedUpdate after the next FixedUpdate;
	/// WaitForEndOfFrame after LateUpdate; a Coroutine or an IEnumerator (run as a nested coroutine,
	/// CustomYieldInstruction included) when that one ends; an AsyncOperation after Update once done.
	/// </summary>
	internal static class Coroutines
	{
		internal enum Wait { None, NextFrame, Seconds, Fixed, EndOfFrame, Routine, Operation }

		static readonly List<Coroutine> s_All = new List<Coroutine>();
		static int s_EndOfFrameEpoch;

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (Object.IsNull(owner))
				throw new MissingReferenceException("The object of type 'MonoBehaviour' has been destroyed but you are still trying to access it.");
			if (owner.m_GameObject == null || !owner.m_GameObject.activeInHierarchy)
			{
				string n = owner.m_GameObject != null ? owner.m_GameObject.name : owner.GetType().Name;
				Debug.LogError("Coroutine couldn't be started because the the game object '" + n + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine { m_Owner = owner, m_Routine = routine, m_MethodName = methodName };
			s_All.Add(co);
			Advance(co);
			return co;
		}

		static void Advance(Coroutine co)
		{
			if (co.m_Done) return;
			if (co.m_Owner.m_Destroyed) { End(co); return; }
			co.m_Wait = Wait.None;
			bool moved;
			object current = null;
			try
			{
				moved = co.m_Routine.MoveNext();
				if (moved) current = co.m_Routine.Current;
			}
			catch (Exception e)
			{
				Engine.LogException(e, co.m_Owner);
				End(co);
				return;
			}
			if (co.m_Done) return; // stopped from inside its own step
			if (!moved) { End(co); return; }
			SetWait(co, current);
		}

		static void SetWait(Coroutine co, object y)
		{
			co.m_Operation = null;
			co.m_WaitingOn = null;
			if (y == null)
			{
				NextFrame(co);
				return;
			}
			WaitForSeconds seconds = y as WaitForSeconds;
			if (seconds != null)
			{
				co.m_Wait = Wait.Seconds;
				co.m_Until = Time.s_Time + seconds.m_Seconds;
				co.m_Mark = Time.s_FrameCount;
				return;
			}
			if (y is WaitForFixedUpdate)
			{
				co.m_Wait = Wait.Fixed;
				co.m_Mark = Time.s_FixedStepCount;
				return;
			}
			if (y is WaitForEndOfFrame)
			{
				co.m_Wait = Wait.EndOfFrame;
				co.m_Mark = s_EndOfFrameEpoch;
				return;
			}
			Coroutine other = y as Coroutine;
			if (other != null)
			{
				if (other.m_Done || other == co) NextFrame(co);
				else WaitOn(co, other);
				return;
			}
			AsyncOperation op = y as AsyncOperation;
			if (op != null)
			{
				if (op.isDone) NextFrame(co);
				else
				{
					co.m_Wait = Wait.Operation;
					co.m_Operation = op;
					co.m_Mark = Time.s_FrameCount;
				}
				return;
			}
			IEnumerator nested = y as IEnumerator;
			if (nested != null)
			{
				Coroutine child = new Coroutine { m_Owner = co.m_Owner, m_Routine = nested };
				co.m_Child = child;
				s_All.Add(child);
				Advance(child);
				if (co.m_Done) return;
				if (child.m_Done) NextFrame(co);
				else WaitOn(co, child);
				return;
			}
			NextFrame(co);
		}

		static void NextFrame(Coroutine co)
		{
			co.m_Wait = Wait.NextFrame;
			co.m_Mark = Time.s_FrameCount;
		}

		static void WaitOn(Coroutine co, Coroutine other)
		{
			co.m_Wait = Wait.Routine;
			co.m_WaitingOn = other;
			if (other.m_Waiters == null) other.m_Waiters = new List<Coroutine>();
			other.m_Waiters.Add(co);
		}

		/// <summary>Ends a coroutine (finished or stopped): its nested child ends too, and those waiting for it resume now.</summary>
		static void End(Coroutine co)
		{
			if (co.m_Done) return;
			co.m_Done = true;
			co.m_Wait = Wait.None;
			Coroutine child = co.m_Child;
			co.m_Child = null;
			if (child != null && !child.m_Done) End(child);
			List<Coroutine> waiters = co.m_Waiters;
			co.m_Waiters = null;
			if (waiters == null) return;
			foreach (Coroutine w in waiters)
			{
				if (w.m_Done || w.m_WaitingOn != co) continue;
				w.m_WaitingOn = null;
				if (w.m_Child == co) w.m_Child = null;
				Advance(w);
			}
		}

		internal static void Stop(Coroutine co)
		{
			if (co != null) End(co);
		}

		internal static void StopWhere(Predicate<Coroutine> match)
		{
			foreach (Coroutine co in s_All.ToArray())
				if (!co.m_Done && match(co)) End(co);
		}

		internal static void StopAll(MonoBehaviour owner)
		{
			StopWhere(co => ReferenceEquals(co.m_Owner, owner));
		}

		static List<Coroutine> Snapshot()
		{
			s_All.RemoveAll(co => co.m_Done);
			return new List<Coroutine>(s_All);
		}

		internal static void ResumeAfterFixedUpdate()
		{
			foreach (Coroutine co in Snapshot())
				if (!co.m_Done && co.m_Wait == Wait.Fixed && co.m_Mark < Time.s_FixedStepCount)
					Advance(co);
		}

		internal static void ResumeAfterUpdate()
		{
			int frame = Time.s_FrameCount;
			foreach (Coroutine co in Snapshot())
			{
				if (co.m_Done || co.m_Mark >= frame) continue;
				switch (co.m_Wait)
				{
					case Wait.NextFrame:
						Advance(co);
						break;
					case Wait.Seconds:
						if (Time.s_Time + 1e-9 >= co.m_Until) Advance(co);
						break;
					case Wait.Operation:
						if (co.m_Operation.isDone) Advance(co);
						break;
				}
			}
		}

		internal static void ResumeEndOfFrame()
		{
			s_EndOfFrameEpoch++;
			foreach (Coroutine co in Snapshot())
				if (!co.m_Done && co.m_Wait == Wait.EndOfFrame && co.m_Mark < s_EndOfFrameEpoch)
					Advance(co);
		}

		internal static void Clear()
		{
			foreach (Coroutine co in s_All) co.m_Done = true;
			s_All.Clear();
			s_EndOfFrameEpoch = 0;
		}
	}
}
