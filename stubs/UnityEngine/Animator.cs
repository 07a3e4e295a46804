// Part of the plain stand-in for the Unity engine (stubs/UnityEngine); written from the project's callers.
using System.Collections.Generic;

namespace UnityEngine
{
	public class AnimatorControllerParameter
	{
		public string name;
	}

	/// <summary>Plays animations; here it only keeps its parameters and the triggers set.</summary>
	public class Animator : Behaviour
	{
		readonly List<AnimatorControllerParameter> m_Parameters = new List<AnimatorControllerParameter>();
		readonly HashSet<string> m_Triggers = new HashSet<string>();

		public AnimatorControllerParameter[] parameters { get { return m_Parameters.ToArray(); } }

		public void SetTrigger(string name) { m_Triggers.Add(name); }
	}
}
