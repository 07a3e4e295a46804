using UnityEngine;
using EldeVia.CAT.Extensions;
using UnityEngine.EventSystems;

namespace EldeVia.CAT {
	/// <summary>
	/// Handles CAT UI DataBinding Events.
	/// </summary>
	public abstract class DataBindingEvents<T> : CATEventManager, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IDataBindingEvents {
		// The source component.
		protected T source;

		/// <summary>
		/// Returns the event name.
		/// </summary>
		public abstract string EventName { get; }

		/// <summary>
		/// The event's source component.
		/// </summary>
		public T eventComponent { get { return source; } }

		/// <Summary>
		/// On Awake, set the source component.
		/// </Summary>
		protected virtual void Awake() {
			// Stays null when no component of type T sits on this object.
			source = GetComponent<T>();
		}

		/// <summary>
		/// Avoid Awake()ing twice.
		/// </summary>
		protected override void Start() {
			
		}
	
		/// <summary>
		/// Fire an OnPointerEnter Event.
		/// </summary>
		public void OnPointerEnter(PointerEventData eventData) {
			// The event name strings must match what subscribers use; DataBindBase tooltips listen
			// for "OnPointerEnter" and "OnPointerExit".
			FireEvent( "OnPointerEnter", eventData );
		}

		/// <summary>
		/// Fire an OnPointerExit Event.
		/// </summary>
		public void OnPointerExit(PointerEventData eventData) {
			FireEvent( "OnPointerExit", eventData );
		}

		/// <summary>
		/// Fire an OnPointerDown Event.
		/// </summary>
		public void OnPointerDown(PointerEventData eventData) {
			FireEvent( "OnPointerDown", eventData );
		}

		/// <summary>
		/// Fire an OnPointerUp Event.
		/// </summary>
		public void OnPointerUp(PointerEventData eventData) {
			FireEvent( "OnPointerUp", eventData );
		}
	}
}
