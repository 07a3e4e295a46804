using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace EldeVia.CAT
{
    /// <summary>
    /// Unity UI image events for the data binding system.
    /// </summary>
    public class UIImageEvents : DataBindingEvents<Image>
    {
        /// <summary>
        /// The last sprite.
        /// </summary>
        Sprite lastSprite;
        /// <summary>
        /// The last color.
        /// </summary>
        Color lastColor;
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
                return "UIImageEvent";
            }
        }

        /// <summary>
        /// Setup.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            // The baseline is taken at Awake so that the first poll does not fire for the starting
            // state.
            this.lastSprite = this.source.sprite;
            this.lastColor = this.source.color;
        }

        /// <summary>
        /// Check for changed
        /// </summary>
        private void Update()
        {
            // With no subscribers, polling stops, so the last-seen values can fall behind.
            if(this.callbacks.Count == 0)
            {
                return;
            }

            shouldFire = false;

            // A sprite change and a colour change in the same frame fire only one event.
            if (this.source.sprite != this.lastSprite)
            {
                this.lastSprite = this.source.sprite;
                shouldFire = true;
            }
            if (this.source.color != this.lastColor)
            {
                this.lastColor = this.source.color;
                shouldFire = true;
            }

            if (shouldFire)
            {
                FireEvent(EventName, this.source);
            }
        }
    }
}
