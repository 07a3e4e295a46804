using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace EldeVia.CAT
{
    /// <summary>
    /// Used to bind Unity UI image components.
    /// </summary>
    [CATegory("UI")]
    [RequireComponent(typeof(Image))]
    public class UIImageDataBind : DataBindBase
    {
        /// <summary>
        /// The sprite to use.
        /// </summary>
        public Values.SpriteValue spriteValue;

        /// <summary>
        /// The image color.
        /// </summary>
        public Values.ColorValue imageColorValue;

        /// <summary>
        /// The Unity UI image.
        /// </summary>
        private Image image;

        /// <summary>
        /// The UIImageEvents.
        /// </summary>
        private UIImageEvents imageEvents;

        /// <summary>
        /// Run initial setup.
        /// </summary>
        protected void Awake()
        {
            this.image = GetComponent<Image>();
            this.imageEvents = gameObject.GetOrAddComponent<UIImageEvents>();
            // The events component is shared with any other image binder on the object, for
            // example the fill amount binder.
            this.imageEvents.Subscribe(this.imageEvents.EventName, UpdateValues);
        }

        /// <summary>
        /// Updates this instance.
        /// </summary>
        protected override void BindData()
        {
            base.BindData();

            if(this.spriteValue.IsReference)
            {
                this.valueSubs.Add(this.spriteValue.Subscribe(this.context, UpdateSprite));
                // The sprite and colour set here are seen by the UIImageEvents poll on the next
                // frame and written back with the same values.
                this.image.sprite = this.spriteValue.GetValue(this.context);
            }
            if (this.imageColorValue.IsReference)
            {
                this.valueSubs.Add(this.imageColorValue.Subscribe(this.context, UpdateImageColor));
                this.image.color = this.imageColorValue.GetValue(this.context);
            }
        }

        /// <summary>
        /// Updates context values with the current widget values.
        /// </summary>
        /// <param name="evt">The Image event.</param>
        private void UpdateValues(CATEvent evt)
        {
            Image img = evt.data as Image;

            if (this.spriteValue.IsReference)
            {
                this.spriteValue.SetValue(this.context, img.sprite);
            }
            if (this.imageColorValue.IsReference)
            {
                this.imageColorValue.SetValue(this.context, img.color);
            }
        }

        /// <summary>
        /// Updates the sprite.
        /// </summary>
        /// <param name="sprite">The new sprite.</param>
        private void UpdateSprite(CATEvent sprite)
        {
            // A null sprite clears the image; any other type of data throws.
            this.image.sprite = (Sprite)sprite.data;
        }

        /// <summary>
        /// Sets the image color.
        /// </summary>
        /// <param name="newColor">The new color.</param>
        private void UpdateImageColor(CATEvent newColor)
        {
            this.image.color = (Color)newColor.data;
        }

        /// <summary>
        /// Validate the instance.
        /// </summary>
        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();

            results.AddRange(ValidateField("spriteValue"));
            results.AddRange(ValidateField("imageColorValue"));

            return results;
        }
    }
}
