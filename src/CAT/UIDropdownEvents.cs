using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace EldeVia.CAT
{
    /// <summary>
    /// Unity UI dropdown events for the data binding system.
    /// </summary>
    public class UIDropdownEvents : DataBindingEvents<Dropdown>
    {
        /// <summary>
        /// Gets the name of the event.
        /// </summary>
        /// <value>The name of the event.</value>
        public override string EventName
        {
            // Binders find the event by this name, so it must stay unique among the events on one
            // object.
            get
            {
                return "UIDropdownEvent";
            }
        }

        /// <summary>
        /// Setup.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            // The new index is ignored; listeners read the value from the Dropdown.
            this.source.onValueChanged.AddListener(OnDropdownChanged);
        }

        /// <summary>
        /// Tear down.
        /// </summary>
        protected override void OnDestroy()
        {
            this.source.onValueChanged.RemoveListener(OnDropdownChanged);
        }

        /// <summary>
        /// Handles the dropdown value changed event.
        /// </summary>
        void OnDropdownChanged(int value)
        {

            // Called for both user and code changes; the binder filters its own changes with its
            // updating flag.
            FireEvent(EventName, this.source);

        }
    }
}
