using UnityEngine;
using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine.EventSystems;

namespace EldeVia.CAT {
    /// <summary>
    /// Sends an event to a camera or player controller.
    /// </summary>
    [CATegory("Action/Input")]
    [CATDescription("Sends an event to a camera or player controller.", new string[] {
		"target: The object where the CATEventManager to be used for events can be found.",
        "inputValue: The input value to send.",
        "inputType: The type of Event to fire."
	})]
    public class VirtualJoystickControllerAction : CATAction {
        /// <summary>
        /// The joystick to use.
        /// </summary>
        [Tooltip("The joystick to use.")]
        public CATarget joystick;
        /// <summary>
        /// The container to use.
        /// </summary>
        [Tooltip("The container to use.")]
        public CATarget container;
        /// <summary>
        /// The input value to send.
        /// </summary>
        [Tooltip("The input value to send.")]
        public StringValue horizontalAxis;
        /// <summary>
        /// The type of Event to fire.
        /// </summary>
        [Tooltip("The type of Event to fire.")]
        public StringValue verticalAxis;
        /// <summary>
        /// The amount of movement. Probably not worth bothering with.
        /// </summary>
        public FloatValue movementAmount = new FloatValue(0.3f);
        // The joystick added by the last run, so Stop can remove it again.
        private VirtualJoystick component;

        /// <summary>
        /// Kicks off the action.
        /// </summary>
        public override Deferred Run(CATContext context) {
            // Already running: the base call is repeated and no second joystick is added.
            if (IsRunning) {
                return base.Run(context);
            }

            Deferred def = base.Run(context);
            var joystickValue = joystick.First(context);

            // Both targets must be UI objects with a RectTransform, as the joystick positions the
            // handle in its container's rectangle.
            if (joystickValue == null || joystickValue.GetComponent<RectTransform>() == null) {
                Debug.LogWarning("No Joystick or it is not a UI element!", gameObject);
                return def;
            }
            var containerValue = container.First(context);

              if (containerValue == null || containerValue.GetComponent<RectTransform>() == null) {
                Debug.LogWarning("No Container or it is not a UI element!", gameObject);
                return def;
            }
            // The joystick target is resolved again here; every run adds a new VirtualJoystick to
            // that object.
            component = joystick.First(context).AddComponent<VirtualJoystick>();
            component.horizontalAxis = horizontalAxis.GetValue( context );
            component.verticalAxis = verticalAxis.GetValue( context );
			component.movementAmount = movementAmount.GetValue( context );

			// The handle and the object carrying the component are the same here, so the component
			// moves itself.
			component.joystick = joystickValue.GetComponent<RectTransform>();
			component.container = containerValue.GetComponent<RectTransform>();

            return def;
        }

        public override bool Stop() {
            if (component != null) {
                // Removes only the component; the joystick and container objects stay.
                Object.Destroy(component);
            }
            return base.Stop();
        }

        /// <summary>
        /// Returns a list of validation issues with this specific component, including warnings when important
        /// fields are null or not yet set.
        /// </summary>
        /// <returns>The validate.</returns>
        public override List<ValidationResult> Validate() {
            List<ValidationResult> issues = base.Validate();

            issues.AddRange(ValidateField("joystick"));
            issues.AddRange(ValidateField("container"));
            issues.AddRange(ValidateField("horizontalAxis"));
            issues.AddRange(ValidateField("verticalAxis"));
            issues.AddRange(ValidateField("movementAmount"));
            return issues;
        }
    }

}
