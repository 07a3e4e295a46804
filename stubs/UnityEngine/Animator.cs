// Part of the plain stand-in for the Unity engine (stubs/UnityEngine); written from the project's callers.
// (Navigation's minimal copy until the anim-audio part brings the full Animator.)
using System.Collections.Generic;

namespace UnityEngine
{
	public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

	public class AnimatorControllerParameter
	{
		public string name;
		public AnimatorControllerParameterType type;
	}

	/// <summary>An animator controller's parameters; the host adds them with AddParameter.</summary>
	public class RuntimeAnimatorController : Object
	{
		internal readonly List<AnimatorControllerParameter> m_Parameters = new List<AnimatorControllerParameter>();

		public AnimatorControllerParameter AddParameter(string name, AnimatorControllerParameterType type)
		{
			var p = new AnimatorControllerParameter { name = name, type = type };
			m_Parameters.Add(p);
			return p;
		}
	}

	/// <summary>Holds the values of its controller's parameters.</summary>
	public class Animator : Behaviour
	{
		RuntimeAnimatorController m_Controller;
		readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();

		public RuntimeAnimatorController runtimeAnimatorController
		{
			get { return m_Controller; }
			set { m_Controller = value; m_Values.Clear(); }
		}

		public AnimatorControllerParameter[] parameters
		{
			get { return m_Controller == null ? new AnimatorControllerParameter[0] : m_Controller.m_Parameters.ToArray(); }
		}

		public int parameterCount { get { return m_Controller == null ? 0 : m_Controller.m_Parameters.Count; } }

		public AnimatorControllerParameter GetParameter(int index) { return m_Controller.m_Parameters[index]; }

		public static int StringToHash(string name) { return name == null ? 0 : name.GetHashCode(); }

		T Get<T>(string name) { object v; return m_Values.TryGetValue(name, out v) && v is T ? (T)v : default(T); }

		public bool GetBool(string name) { return Get<bool>(name); }
		public float GetFloat(string name) { return Get<float>(name); }
		public int GetInteger(string name) { return Get<int>(name); }
		public void SetBool(string name, bool value) { m_Values[name] = value; }
		public void SetFloat(string name, float value) { m_Values[name] = value; }
		public void SetInteger(string name, int value) { m_Values[name] = value; }
		public void SetTrigger(string name) { m_Values[name] = true; }
		public void SetBool(int id, bool value) { string name = NameOf(id); if (name != null) SetBool(name, value); }
		public void SetInteger(int id, int value) { string name = NameOf(id); if (name != null) SetInteger(name, value); }

		/// <summary>The name of the controller's parameter whose StringToHash is id; null when none.</summary>
		string NameOf(int id)
		{
			AnimatorControllerParameter p = m_Controller == null ? null : m_Controller.m_Parameters.Find(x => StringToHash(x.name) == id);
			return p == null ? null : p.name;
		}
	}
}
