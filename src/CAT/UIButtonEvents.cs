using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace EldeVia.CAT
{
    /// <summary>
    /// Unity UI button events for the data binding system.
    /// </summary>
    public class UIButtonEvents : DataBindingEvents<Button>
    {
        /// <summary>
        /// Gets the name of the event.
        /// </summary>
        /// <value>The name of the event.</value>
        public override string EventName
        {
            get
            {
                return "UIButtonEvent";
            }
        }

        /// <summary>
        /// Setup.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            // A listener is added in Awake and removed in OnDestroy, so one click fires one event
            // per component instance.
            this.source.onClick.AddListener(OnButtonClicked);
        }

        /// <summary>
        /// Remove our delegates.
        /// </summary>
        protected override void OnDestroy()
        {
            // base.OnDestroy is not called here.
            this.source.onClick.RemoveListener(OnButtonClicked);
        }

        /// <summary>
        /// Handles the button event.
        /// </summary>
        void OnButtonClicked()
        {

           // The Button is passed as the event data.
           FireEvent(EventName, this.source);

        }
    }
}
