// Part of the plain stand-in for the Unity engine (stubs/UnityEngine); written from the project's callers.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

	/// <summary>A parameter of an animator controller: its name, type and starting value.</summary>
	public class AnimatorControllerParameter
	{
		public string name;
		public AnimatorControllerParameterType type;
		public float defaultFloat;
		public int defaultInt;
		public bool defaultBool;
	}

	/// <summary>An event on a clip: at its time the Animator calls functionName on the object's
	/// scripts, with the parameter that the method takes (string, int, float, the event or none).</summary>
	public class AnimationEvent
	{
		public float time;
		public string functionName;
		public string stringParameter;
		public int intParameter;
		public float floatParameter;
		public Object objectReferenceParameter;
	}

	/// <summary>A motion that a state plays: its name, length in seconds, looping and events. Nothing moves.</summary>
	public class AnimationClip : Object
	{
		readonly List<AnimationEvent> m_Events = new List<AnimationEvent>();

		/// <summary>Length in seconds (the host sets it; 1 s unless set).</summary>
		public float length { get; set; } = 1f;
		public bool isLooping { get; set; }
		public AnimationEvent[] events { get { return m_Events.ToArray(); } }
		public void AddEvent(AnimationEvent evt) { m_Events.Add(evt); }
	}

	public struct AnimatorClipInfo
	{
		internal AnimationClip m_Clip;
		public AnimationClip clip { get { return m_Clip; } }
	}

	/// <summary>What a state machine behaviour is told about its state (the project reads none of it).</summary>
	public struct AnimatorStateInfo
	{
	}

	/// <summary>A script on a state of an animator controller: told when the state is entered and left.</summary>
	public abstract class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
	}

	/// <summary>
	/// An animator controller as the stand-in holds it: parameters and states (one layer), each state
	/// with its clip and behaviours; the first state added is the default. The host sets it up with
	/// AddParameter and AddState (in Unity the editor does). There are no transitions: states change by Play.
	/// </summary>
	public class RuntimeAnimatorController : Object
	{
		internal sealed class State
		{
			public string name;
			public AnimationClip clip;
			public StateMachineBehaviour[] behaviours;
		}

		internal readonly List<AnimatorControllerParameter> m_Parameters = new List<AnimatorControllerParameter>();
		internal readonly List<State> m_States = new List<State>();

		/// <summary>Host side: adds a parameter.</summary>
		public AnimatorControllerParameter AddParameter(string name, AnimatorControllerParameterType type)
		{
			var p = new AnimatorControllerParameter { name = name, type = type };
			m_Parameters.Add(p);
			return p;
		}

		/// <summary>Host side: adds a state playing clip (may be null), with its behaviours.</summary>
		public void AddState(string name, AnimationClip clip, params StateMachineBehaviour[] behaviours)
		{
			m_States.Add(new State { name = name, clip = clip, behaviours = behaviours });
		}

		internal State Find(string name)
		{
			return m_States.Find(s => s.name == name || Animator.StringToHash(s.name) == Animator.StringToHash(name));
		}
	}

	/// <summary>
	/// Holds the values of its controller's parameters and its current state (layer 0). It enters the
	/// default state on its first update; Play enters a named state (leaving the current one, so the
	/// behaviours hear OnStateExit and OnStateEnter). Each update moves the state's time on by
	/// deltaTime * speed and sends the clip's events whose time was passed.
	/// </summary>
	public class Animator : Behaviour
	{
		RuntimeAnimatorController m_Controller;
		readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();
		RuntimeAnimatorController.State m_State;
		float m_StateTime;
		bool m_Entered;

		public float speed = 1f;

		public RuntimeAnimatorController runtimeAnimatorController
		{
			get { return m_Controller; }
			set
			{
				m_Controller = value;
				m_Values.Clear();
				m_State = null;
				m_Entered = false;
				if (value == null) return;
				foreach (AnimatorControllerParameter p in value.m_Parameters)
				{
					object v = p.type == AnimatorControllerParameterType.Float ? (object)p.defaultFloat
						: p.type == AnimatorControllerParameterType.Int ? (object)p.defaultInt : p.defaultBool;
					m_Values[p.name] = v;
				}
			}
		}

		public AnimatorControllerParameter[] parameters
		{
			get { return m_Controller == null ? new AnimatorControllerParameter[0] : m_Controller.m_Parameters.ToArray(); }
		}

		public int parameterCount { get { return m_Controller == null ? 0 : m_Controller.m_Parameters.Count; } }

		public AnimatorControllerParameter GetParameter(int index) { return m_Controller.m_Parameters[index]; }

		public static int StringToHash(string name) { return name == null ? 0 : name.GetHashCode(); }

		// ------------------------------------------------------------------ parameters

		AnimatorControllerParameter Param(string name, bool isBool, AnimatorControllerParameterType type)
		{
			AnimatorControllerParameter p = m_Controller == null ? null : m_Controller.m_Parameters.Find(x => x.name == name);
			if (p == null)
			{
				Debug.LogWarning("Parameter '" + name + "' does not exist.", this);
				return null;
			}
			bool matches = isBool ? (p.type == AnimatorControllerParameterType.Bool || p.type == AnimatorControllerParameterType.Trigger) : p.type == type;
			if (!matches)
			{
				Debug.LogWarning("Parameter type mismatch: '" + name + "'.", this);
				return null;
			}
			return p;
		}

		public bool GetBool(string name) { return Param(name, true, 0) != null && (bool)m_Values[name]; }
		public float GetFloat(string name) { return Param(name, false, AnimatorControllerParameterType.Float) != null ? (float)m_Values[name] : 0f; }
		public int GetInteger(string name) { return Param(name, false, AnimatorControllerParameterType.Int) != null ? (int)m_Values[name] : 0; }

		public void SetBool(string name, bool value) { if (Param(name, true, 0) != null) m_Values[name] = value; }
		public void SetFloat(string name, float value) { if (Param(name, false, AnimatorControllerParameterType.Float) != null) m_Values[name] = value; }
		public void SetInteger(string name, int value) { if (Param(name, false, AnimatorControllerParameterType.Int) != null) m_Values[name] = value; }
		public void SetBool(int id, bool value) { SetBool(NameOf(id), value); }
		public void SetInteger(int id, int value) { SetInteger(NameOf(id), value); }

		/// <summary>The name of the controller's parameter whose StringToHash is id; null when none.</summary>
		string NameOf(int id)
		{
			AnimatorControllerParameter p = m_Controller == null ? null : m_Controller.m_Parameters.Find(x => StringToHash(x.name) == id);
			return p == null ? null : p.name;
		}
		/// <summary>A trigger stays set (there are no transitions to use it up).</summary>
		public void SetTrigger(string name) { if (Param(name, true, 0) != null) m_Values[name] = true; }

		// ------------------------------------------------------------------ states

		public void Play(string stateName) { Play(stateName, -1, 0f); }

		public void Play(string stateName, int layer, float normalizedTime)
		{
			RuntimeAnimatorController.State next = m_Controller == null ? null : m_Controller.Find(stateName);
			if (next == null)
			{
				Debug.LogWarning("Animator.Play: state '" + stateName + "' could not be found.", this);
				return;
			}
			Enter(next, normalizedTime);
		}

		void Enter(RuntimeAnimatorController.State next, float normalizedTime)
		{
			m_Entered = true;
			if (m_State != null)
				foreach (StateMachineBehaviour b in m_State.behaviours) b.OnStateExit(this, new AnimatorStateInfo(), 0);
			m_State = next;
			m_StateTime = next.clip != null ? normalizedTime * next.clip.length : 0f;
			foreach (StateMachineBehaviour b in next.behaviours) b.OnStateEnter(this, new AnimatorStateInfo(), 0);
		}

		/// <summary>The current state's clip (none before the first update, or for a state without one).</summary>
		public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
		{
			if (m_State == null || m_State.clip == null) return new AnimatorClipInfo[0];
			return new[] { new AnimatorClipInfo { m_Clip = m_State.clip } };
		}

		void Update()
		{
			if (m_Controller == null) return;
			if (!m_Entered)
			{
				if (m_Controller.m_States.Count == 0) return;
				Enter(m_Controller.m_States[0], 0f);
			}
			if (m_State == null) return;
			RuntimeAnimatorController.State state = m_State;
			float from = m_StateTime;
			m_StateTime += Time.deltaTime * speed;
			AnimationClip clip = state.clip;
			if (clip == null || clip.length <= 0f) return;
			// Events whose time lies in (from, to], counted through the loops of a looping clip.
			float to = clip.isLooping ? m_StateTime : Math.Min(m_StateTime, clip.length);
			for (int loop = (int)(from / clip.length); loop * clip.length <= to && m_State == state; loop++)
			{
				if (loop > 0 && !clip.isLooping) break;
				foreach (AnimationEvent e in clip.events)
				{
					float t = loop * clip.length + e.time;
					if ((t > from || (from == 0f && t == 0f)) && t <= to && m_State == state) SendEvent(e);
				}
			}
		}

		void SendEvent(AnimationEvent e)
		{
			foreach (MonoBehaviour mb in gameObject.GetComponents<MonoBehaviour>())
			{
				for (Type t = mb.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				{
					MethodInfo mi = Array.Find(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
						m => m.Name == e.functionName && m.GetParameters().Length <= 1);
					if (mi == null) continue;
					ParameterInfo[] ps = mi.GetParameters();
					Type pt = ps.Length == 0 ? null : ps[0].ParameterType;
					object arg = pt == typeof(string) ? e.stringParameter : pt == typeof(int) ? (object)e.intParameter
						: pt == typeof(float) ? (object)e.floatParameter : pt == typeof(AnimationEvent) ? (object)e : e.objectReferenceParameter;
					try { mi.Invoke(mb, pt == null ? null : new[] { arg }); }
					catch (TargetInvocationException x) { Engine.LogException(x.InnerException ?? x, mb); }
					break;
				}
			}
		}
	}
}
