using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace EldeVia.CAT.Values
{
	/// <summary>
	/// A value that holds a list. Sorting and paging work as in CATGenericListValueComponent, on the
	/// list that GetValue returns.
	/// </summary>
	/// <typeparam name="T">The type of the list items.</typeparam>
	[Serializable]
	public class CATListValue<T> : CATValue<List<T> >, ICATListValue<T>
	{
		public CATListValue() : base() {}
		public CATListValue(List<T> val) : base(val) {}
		public CATListValue(CATargetType targetType) : base(targetType) {}

		/// <summary>
		/// A missing list reads as an empty one, so callers can add to it at once.
		/// </summary>
		protected override void InitializeValue()
		{
			value = new List<T>();
		}

		/// <summary>
		/// Creates an untyped list that can store the type of this value.
		/// </summary>
		public IList CreateNewList()
		{
			return new List<T>();
		}

		public object GenericSort(CATContext context, SortDirection sortDirection, string fieldName = "")
		{
			return Sort(context, sortDirection, fieldName);
		}

		/// <summary>
		/// Returns a sorted copy; the stored list keeps its order. With no field name the items are
		/// compared directly.
		/// </summary>
		public List<T> Sort(CATContext context, SortDirection sortDirection, string fieldName = "")
		{
			List<T> sorted = new List<T>(GetValue(context));
			if(string.IsNullOrEmpty(fieldName))
			{
				sorted.Sort();
			}
			else
			{
				sorted.Sort(new FieldComparer<T>(fieldName));
			}
			if(sortDirection == SortDirection.descending)
			{
				sorted.Reverse();
			}
			return sorted;
		}

		/// <summary>
		/// Returns a copy of count items from index; throws when the range passes the list end.
		/// </summary>
		public List<T> GetRange(CATContext context, int index, int count)
		{
			return GetValue(context).GetRange(index, count);
		}

		/// <summary>
		/// Orders the items by sortField, read with each item as the owner of the context (null for
		/// items that are not GameObjects), then returns count items from index.
		/// </summary>
		public List<T> GetSortedRange(CATContext context, int index, int count, SortDirection sortDirection, UntypedValue sortField)
		{
			List<T> sorted = GetValue(context);
			CATContext newContext = new CATContext();
			if(sortDirection == SortDirection.descending)
			{
				sorted = sorted.OrderByDescending(c =>
				{
					newContext.owner = c as GameObject;
					return sortField.GetValue(newContext);
				}).ToList();
			}
			else
			{
				sorted = sorted.OrderBy(c =>
				{
					newContext.owner = c as GameObject;
					return sortField.GetValue(newContext);
				}).ToList();
			}
			return sorted.GetRange(index, count);
		}

		public int Count(CATContext context)
		{
			return GetValue(context).Count;
		}
	}

	/// <summary>
	/// A list of GameObjects.
	/// </summary>
	[Serializable]
	public class GameObjectListValue : CATListValue<GameObject>
	{
		public GameObjectListValue() : base() {}
		public GameObjectListValue(List<GameObject> val) : base(val) {}
		public GameObjectListValue(CATargetType targetType) : base(targetType) {}
	}

	/// <summary>
	/// A list of strings.
	/// </summary>
	[Serializable]
	public class StringListValue : CATListValue<string>
	{
		public StringListValue() : base() {}
		public StringListValue(List<string> val) : base(val) {}
		public StringListValue(CATargetType targetType) : base(targetType) {}
	}

	/// <summary>
	/// A list of audio clips.
	/// </summary>
	[Serializable]
	public class AudioClipListValue : CATListValue<AudioClip>
	{
		public AudioClipListValue() : base() {}
		public AudioClipListValue(List<AudioClip> val) : base(val) {}
		public AudioClipListValue(CATargetType targetType) : base(targetType) {}
	}

	/// <summary>
	/// A list of particles, as GetParticlesAction stores them and SetParticlesAction reads them.
	/// </summary>
	[Serializable]
	public class ParticleListValue : CATListValue<ParticleSystem.Particle>
	{
		public ParticleListValue() : base() {}
		public ParticleListValue(List<ParticleSystem.Particle> val) : base(val) {}
		public ParticleListValue(CATargetType targetType) : base(targetType) {}
	}

	/// <summary>
	/// A list of floats.
	/// </summary>
	[Serializable]
	public class FloatListValue : CATListValue<float>
	{
		public FloatListValue() : base() {}
		public FloatListValue(List<float> val) : base(val) {}
		public FloatListValue(CATargetType targetType) : base(targetType) {}
	}

	/// <summary>
	/// A list of integers.
	/// </summary>
	[Serializable]
	public class IntegerListValue : CATListValue<int>
	{
		public IntegerListValue() : base() {}
		public IntegerListValue(List<int> val) : base(val) {}
		public IntegerListValue(CATargetType targetType) : base(targetType) {}
	}

	/// <summary>
	/// A list of scriptable objects.
	/// </summary>
	[Serializable]
	public class ScriptableObjectListValue : CATListValue<ScriptableObject>
	{
		public ScriptableObjectListValue() : base() {}
		public ScriptableObjectListValue(List<ScriptableObject> val) : base(val) {}
		public ScriptableObjectListValue(CATargetType targetType) : base(targetType) {}
	}

	/// <summary>
	/// A list of values of any type.
	/// </summary>
	[Serializable]
	public class UntypedListValue : CATListValue<object>
	{
		public UntypedListValue() : base() {}
		public UntypedListValue(List<object> val) : base(val) {}
		public UntypedListValue(CATargetType targetType) : base(targetType) {}
	}

	/// <summary>
	/// A list of Vector3s.
	/// </summary>
	[Serializable]
	public class Vector3ListValue : CATListValue<Vector3>
	{
		public Vector3ListValue() : base() {}
		public Vector3ListValue(List<Vector3> val) : base(val) {}
		public Vector3ListValue(CATargetType targetType) : base(targetType) {}
	}

	/// <summary>
	/// A list of Vector2s.
	/// </summary>
	[Serializable]
	public class Vector2ListValue : CATListValue<Vector2>
	{
		public Vector2ListValue() : base() {}
		public Vector2ListValue(List<Vector2> val) : base(val) {}
		public Vector2ListValue(CATargetType targetType) : base(targetType) {}
	}

	/// <summary>
	/// A list of sprites.
	/// </summary>
	[Serializable]
	public class SpriteListValue : CATListValue<Sprite>
	{
		public SpriteListValue() : base() {}
		public SpriteListValue(List<Sprite> val) : base(val) {}
		public SpriteListValue(CATargetType targetType) : base(targetType) {}
	}

	/// <summary>
	/// A list of quaternions.
	/// </summary>
	[Serializable]
	public class QuaternionListValue : CATListValue<Quaternion>
	{
		public QuaternionListValue() : base() {}
		public QuaternionListValue(List<Quaternion> val) : base(val) {}
		public QuaternionListValue(CATargetType targetType) : base(targetType) {}
	}

	/// <summary>
	/// A list of layer masks.
	/// </summary>
	[Serializable]
	public class LayerMaskListValue : CATListValue<LayerMask>
	{
		public LayerMaskListValue() : base() {}
		public LayerMaskListValue(List<LayerMask> val) : base(val) {}
		public LayerMaskListValue(CATargetType targetType) : base(targetType) {}
	}
}
