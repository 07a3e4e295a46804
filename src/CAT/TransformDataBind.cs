using UnityEngine;
using UnityEngine.EventSystems;

namespace EldeVia.CAT
{
    /// <summary>
    /// Uses the Unity transform in the context to holding transform <see cref="CATContext"/>
    /// The holding object should have a <see cref="TransformEvents"/> component.
    /// </summary>
    public class TransformDataBind : DataBindBase
    {
        /// <summary>
        /// The cild count.
        /// </summary>
        public Values.IntegerValue childCountValue;
        /// <summary>
        /// The transform's position.
        /// </summary>
        public Values.Vector3Value positionValue;
        /// <summary>
        /// The transform's rotation.
        /// </summary>
        public Values.QuaternionValue rotationValue;

        /// <summary>
        /// The TransformEvents.
        /// </summary>
        private TransformEvents transformEvents;

        /// <summary>
        /// Run initial setup.
        /// </summary>
        protected void Awake()
        {
            // GetOrAddComponent means several binders on one object share a single
            // TransformEvents; each one subscribes its own UpdateValues to the same event name.
            this.transformEvents = gameObject.GetOrAddComponent<TransformEvents>();
            this.transformEvents.Subscribe(this.transformEvents.EventName, UpdateValues);
        }

        /// <summary>
        /// Updates this instance.
        /// </summary>
        protected override void BindData()
        {
            base.BindData();
            // Position and rotation are pushed to the transform only when bound to a reference; a
            // literal value never moves the object.
            if (this.positionValue.IsReference)
            {
                this.valueSubs.Add(this.positionValue.Subscribe(this.context, UpdatePosition));
                // The current value is applied right after subscribing, so the transform matches
                // the data without waiting for a change event.
                this.transform.position = this.positionValue.GetValue(this.context);
            }
            if (this.rotationValue.IsReference)
            {
                this.valueSubs.Add(this.rotationValue.Subscribe(this.context, UpdateRotation));
                this.transform.rotation = this.rotationValue.GetValue(this.context);
            }
        }

        /// <summary>
        /// Updates the position.
        /// </summary>
        /// <param name="evt">The new position.</param>
        private void UpdatePosition(CATEvent evt)
        {
            // The cast throws if the event data is anything other than a boxed Vector3.
            this.transform.position = (Vector3)evt.data;
        }

        /// <summary>
        /// Updates the rotation.
        /// </summary>
        /// <param name="evt">The new rotation.</param>
        private void UpdateRotation(CATEvent evt)
        {
            // The cast throws if the event data is anything other than a boxed Quaternion.
            this.transform.rotation = (Quaternion)evt.data;
        }

        /// <summary>
        /// Updates context values with the current widget values.
        /// </summary>
        /// <param name="evt">The Transform event.</param>
        private void UpdateValues(CATEvent evt)
        {
            // The event source is a Transform, so this cast yields null only if another publisher
            // uses the same event name with other data.
            Transform trans = evt.data as Transform;

            // The child count is written back only, because nothing ever drives it from data.
            if (this.childCountValue.IsReference)
            {
                this.childCountValue.SetValue(this.context, trans.childCount);
            }
            if (this.positionValue.IsReference)
            {
                // Writing the position back raises the position subscription, which sets the
                // transform to the value it already holds, so the next poll sees no change.
                this.positionValue.SetValue(this.context, trans.position);
            }
            if (this.rotationValue.IsReference)
            {
                this.rotationValue.SetValue(this.context, trans.rotation);
            }
        }
    }
}
