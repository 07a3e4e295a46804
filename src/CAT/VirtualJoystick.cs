using UnityEngine;
using UnityEngine.EventSystems;

namespace EldeVia.CAT {
	/// <summary>
	/// A virtual joystick to replace Unity's Input Manager when constructing a UI.
	/// 
	/// Attaches to a GameObject and then moves itself within a container.
	/// Do not attach directly, use VirtualJoystickController
	/// </summary>
	public class VirtualJoystick : MonoBehaviour, IDragHandler,  IPointerUpHandler, IPointerDownHandler
	{
		/// <summary>
		/// The container surrounding the joystick.
		/// </summary>
		public RectTransform container;
		/// <summary>
		/// The joystick handle.
		/// </summary>
		public RectTransform joystick;
		/// <summary>
		/// The name of the horizontal axis to use when setting an axis.
		/// </summary>
		public string horizontalAxis;
        /// <summary>
        /// The vertical axis name to use when setting an axis.
        /// </summary>
        public string verticalAxis;
		/// <summary>
		/// The amount of movement. Probably not worth bothering with.
		/// </summary>
		public float movementAmount = 1;

		/// <summary>
		/// Called whenever the joystick is dragged around its container.
		/// </summary>
		public void OnDrag (PointerEventData data)
		{
			Vector2 position = Vector2.zero;
			// Converts the screen point into container-local space using the camera that received
			// the press.
			RectTransformUtility.ScreenPointToLocalPointInRectangle (container, data.position, data.pressEventCamera, out position);
			// Dividing by the container size gives a fraction of its width and height; a zero-size
			// container yields infinity or NaN.
			position.x = position.x / container.sizeDelta.x;
			position.y = position.y / container.sizeDelta.y;
			// Shifts the fraction into a -1..1 range by pivot: local x spans -pivot..1-pivot, so
			// (x+pivot)*2-1 gives -1..1 for any pivot.
			float x = (position.x + container.pivot.x) * 2 - 1;
			float y = (position.y + container.pivot.y) * 2 - 1;
			Vector3 inputVector = new Vector3 (x, y, 0);
			// Clamps to the unit circle so diagonals do not exceed 1, e.g. (1,1) becomes about
			// (0.707,0.707).
			inputVector = (inputVector.magnitude > 1) ? inputVector.normalized : inputVector;

			// The handle travels by movementAmount of the container size per unit of input.
			joystick.anchoredPosition = new Vector3 (inputVector.x * (container.sizeDelta.x * movementAmount), inputVector.y * (container.sizeDelta.y * movementAmount));
            InputWrapper.SetAxis(horizontalAxis, inputVector.x);
            InputWrapper.SetAxis(verticalAxis, inputVector.y);
        }

		/// <summary>
		/// Simulates the pointer down event.
		/// </summary>
		public void OnPointerDown (PointerEventData data)
		{
			OnDrag (data);
		}

		/// <summary>
		/// Simulates the pointer up event.
		/// </summary>
		public void OnPointerUp (PointerEventData data)
		{
            // Releasing clears both axes and recentres the handle so no input stays held.
            InputWrapper.UnsetAxis (horizontalAxis);
			InputWrapper.UnsetAxis (verticalAxis);
			joystick.anchoredPosition = Vector3.zero;
		}
	}
}
