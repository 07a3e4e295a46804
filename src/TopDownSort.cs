using UnityEngine;
using UnityEngine.Rendering;

namespace EldeVia {
	/// <summary>Sorts objects based on their position on the top-down XY plane, for a 2D side-scroller with a bit of a perpsective tilt.</summary>
	[DisallowMultipleComponent, ExecuteInEditMode]
	public abstract class TopDownSort : MonoBehaviour {
		/// <summary>
		/// Negative, so a higher y gives a lower order and draws behind. Each world unit is 100
		/// orders, e.g. y 1.234 gives -123.
		/// </summary>
		const int precision = -100;
		
		/// <summary>Transform indicating where the object touches (or hovers above) the ground.</summary>
		/// <remarks>Defaults to this object's own position if left blank.</remarks>
		/// <remarks>Be aware that this is the MIDDLE, not the bottom, of most things, if not adjusted.</remarks>
		[Tooltip("Transform indicating where the object touches (or hovers above) the ground.\nDefaults to this object's own position if left blank.\nBe aware that this is the MIDDLE, not the bottom, of most things, if not adjusted.")]
		public Transform contactPosition;
		
		/// <summary>Object will be sorted based on its contactPosition, but if necessary, fudge it here.</summary>
		/// <remarks>Range: [-100..100].</remarks>
		[Tooltip("Object will be sorted based on its contactPosition, but if necessary, fudge it here.")]
		[Range(-100, 100)]
		public int sortingNudge;

		/// <summary>
		/// Subclasses apply the order to their renderer or group; this gets called every
		/// LateUpdate, in edit mode too.
		/// </summary>
		protected abstract void Sort(int order);
		private void LateUpdate() {
			if (!contactPosition)
				contactPosition = transform; // Using a transform instead of a groud collider or plane from which to derive this info

			// The nudge is added after rounding, so ±100 moves the order by up to one world unit
			// of height. Very large y can go past the sorting order range.
			Sort(Mathf.RoundToInt(TopDownSort.precision*contactPosition.position.y) + sortingNudge);
		}
	}

	/// <summary>Concrete instance of <see cref="TopDownSort"/> which uses SortingGroup.</summary>
	/// <remarks>Use this when a group of images should sort together, relative to other groups.</remarks>
	[RequireComponent(typeof(SortingGroup))]
	public class TopDownSortGroup : TopDownSort {
		SortingGroup group;
		
		private void Awake () {
			group = GetComponent<SortingGroup>();
		}

		protected override void Sort(int order) {
			group.sortingOrder = order;
		}
	}

	/// <summary>Concrete instance of <see cref="TopDownSort"/> which uses Renderer.</summary>
	/// <remarks>Use this when you have an individual image that should sort only on its own,
	/// versus a group or neighboring objects.</remarks>
	/// <remarks>For instance, if you along single-image projectiles with no following FX.</remarks>
	[RequireComponent(typeof(Renderer))]
	public class TopDownSortRenderer : TopDownSort {
		Renderer rend;

		private void Awake () {
			rend = GetComponent<Renderer>();
		}

		protected override void Sort(int order) {
			rend.sortingOrder = order;
		}
	}
}
