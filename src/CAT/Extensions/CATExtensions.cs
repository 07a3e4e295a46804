using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT.Extensions
{
	/// <summary>
	/// Small helpers that the CAT classes call as extension methods.
	/// </summary>
	public static class CATExtensions
	{
		/// <summary>
		/// Shuffles the list in place (Fisher-Yates), using UnityEngine.Random so a set seed repeats
		/// the order.
		/// </summary>
		public static void Shuffle<T>(this IList<T> list)
		{
			for(int i = list.Count - 1; i > 0; i--)
			{
				int j = Random.Range(0, i + 1);
				T item = list[i];
				list[i] = list[j];
				list[j] = item;
			}
		}

		/// <summary>
		/// Value equality that also holds for two nulls.
		/// </summary>
		public static bool CheckEquals(this object value, object other)
		{
			if(ReferenceEquals(value, other))
			{
				return true;
			}
			if(value == null || other == null)
			{
				return false;
			}
			return value.Equals(other);
		}
	
		/// <summary>
		/// True when the Animator's controller has a parameter of that name (of any type).
		/// </summary>
		public static bool HasParameter(this Animator animator, string name)
		{
			return animator.GetParameter(name) != null;
		}

		/// <summary>
		/// The Animator's parameter of that name, or null when its controller has none.
		/// </summary>
		public static AnimatorControllerParameter GetParameter(this Animator animator, string name)
		{
			foreach(AnimatorControllerParameter parameter in animator.parameters)
			{
				if(parameter.name == name)
				{
					return parameter;
				}
			}
			return null;
		}

		/// <summary>
		/// Writes a float into the parameter by its type: a bool is set by any non-zero value, an int
		/// takes the value truncated, and a trigger is set whatever the value.
		/// </summary>
		public static void SetAnimationValue(this Animator animator, AnimatorControllerParameter parameter, float value)
		{
			switch(parameter.type)
			{
				case AnimatorControllerParameterType.Bool:
					animator.SetBool(parameter.name, value != 0f);
					break;
				case AnimatorControllerParameterType.Float:
					animator.SetFloat(parameter.name, value);
					break;
				case AnimatorControllerParameterType.Int:
					animator.SetInteger(parameter.name, (int)value);
					break;
				case AnimatorControllerParameterType.Trigger:
					animator.SetTrigger(parameter.name);
					break;
			}
		}
	}
}
