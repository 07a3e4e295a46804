using EldeVia.CAT;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace EldeVia.CAT
{
    /// <summary>
    /// Unity UI Transform events for the data binding system.
    /// </summary>
    public class TransformEvents : DataBindingEvents<Transform>
    {
        /// <summary>
        /// The child count.
        /// </summary>
        int lastChildCount;
        /// <summary>
        /// The last position.
        /// </summary>
        Vector3 lastPosition;
        /// <summary>
        /// The last rotation.
        /// </summary>
        Quaternion lastRotation;
        /// <summary>
        /// Should we fire the events again?
        /// </summary>
        bool shouldFire;

        /// <summary>
        /// Gets the name of the event.
        /// </summary>
        /// <value>The name of the event.</value>
        public override string EventName
        {
            get
            {
                return "TransformEvent";
            }
        }

        /// <summary>
        /// Setup.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            this.lastChildCount = this.transform.childCount;
            this.lastPosition = this.transform.position;
            this.lastRotation = this.transform.rotation;
        }

        /// <summary>
        /// Check for changed
        /// </summary>
        private void Update()
        {
            // Polling is skipped while nobody listens, so the last-seen values can go stale; the
            // first frame after a subscription may then fire once for an old change.
            if(this.callbacks.Count == 0)
            {
                return;
            }

            // One event carries all three values; several changes in the same frame still fire
            // only once.
            shouldFire = false;

            if (this.source.childCount != this.lastChildCount)
            {
                this.lastChildCount = this.source.childCount;
                shouldFire = true;
            }
            // Vector3 and Quaternion != use Unity's approximate equality, so very small movements
            // do not fire.
            if (this.source.position != this.lastPosition)
            {
                this.lastPosition = this.source.position;
                shouldFire = true;
            }
            if (this.source.rotation != this.lastRotation)
            {
                this.lastRotation = this.source.rotation;
                shouldFire = true;
            }

            if (shouldFire)
            {
                // The Transform itself is passed, and listeners read the current values from it.
                FireEvent(EventName, this.source);
            }
        }
    }
}
