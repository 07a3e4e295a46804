using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace EldeVia.CAT
{
    /// <summary>
    /// Used to bind static float text.
    /// </summary>
    [RequireComponent(typeof(Text))]
    public class UIFloatTextDataBind : DataBindBase
    {
        /// <summary>
        /// The prefix.
        /// </summary>
        public Values.LocalizedValue prefix;

        /// <summary>
        /// The main float value.
        /// </summary>
        public Values.FloatValue value;

        /// <summary>
        /// The postfix.
        /// </summary>
        public Values.LocalizedValue postfix;

        /// <summary>
        /// The text color.
        /// </summary>
        public Values.ColorValue textColorValue;


        /// <summary>
        /// The font size.
        /// </summary>
        public Values.IntegerValue fontSizeValue;

        /// <summary>
        /// The decimal places.
        /// </summary>
        public Values.IntegerValue decimalPlaces;

        /// <summary>
        /// The Unity UI text element.
        /// </summary>
        private Text text;

        /// <summary>
        /// The text events.
        /// </summary>
        private UITextEvents textEvents;

        /// <summary>
        /// Run initial setup.
        /// </summary>
        protected void Awake()
        {
            this.text = GetComponent<Text>();
            this.textEvents = gameObject.GetOrAddComponent<UITextEvents>();
            this.textEvents.Subscribe(this.textEvents.EventName, UpdateValues);
        }

        /// <summary>
        /// Updates this instance.
        /// </summary>
        protected override void BindData()
        {
            base.BindData();

            // The text is built only if some part is a reference; with all three literal, the text
            // in the scene is left as it is.
            bool setText = false;
            if (this.prefix.IsReference)
            {
                this.valueSubs.Add(this.prefix.Subscribe(this.context, UpdateText));
                setText = true;
            }
            if (this.postfix.IsReference)
            {
                this.valueSubs.Add(this.postfix.Subscribe(this.context, UpdateText));
                setText = true;
            }

            if (this.value.IsReference)
            {
                this.valueSubs.Add(this.value.Subscribe(this.context, UpdateText));
                setText = true;
            }

            if (setText)
            {
                UpdateText(null);
            }

            if (this.textColorValue.IsReference)
            {
                this.valueSubs.Add(this.textColorValue.Subscribe(this.context, UpdateTextColor));
                this.text.color = this.textColorValue.GetValue(this.context);
            }
            if (this.fontSizeValue.IsReference)
            {
                this.valueSubs.Add(this.fontSizeValue.Subscribe(this.context, UpdateFontSize));
                this.text.fontSize = this.fontSizeValue.GetValue(this.context);
            }
        }

        /// <summary>
        /// Updates context values with the current widget values.
        /// </summary>
        /// <param name="evt">The Text event.</param>
        private void UpdateValues(CATEvent evt)
        {
            Text txt = evt.data as Text;

            // The write-back removes the prefix and postfix and parses what is left.
            string txtStr = txt.text;

            string pre = this.prefix.GetValue(this.context);
            string post = this.postfix.GetValue(this.context);
            if (!string.IsNullOrEmpty(pre))
            {
                // Replace removes every occurrence, not just the leading one.
                txtStr = txtStr.Replace(pre, string.Empty);
            }
            if (!string.IsNullOrEmpty(post))
            {
                txtStr = txtStr.Replace(post, string.Empty);
            }
            if (this.value.IsReference)
            {
                // float.Parse uses the current culture and throws on text it cannot read; "n"
                // formatting adds group separators, for example "1,234.50", which it accepts only
                // under the same culture. Text that still shows the current value is not written back.
                string shown = this.value.GetValue(this.context).ToString("n" + this.decimalPlaces.GetValue(this.context));
                if (txtStr != shown)
                {
                    this.value.SetValue(this.context, float.Parse(txtStr));
                }
            }
            if (this.textColorValue.IsReference)
            {
                this.textColorValue.SetValue(this.context, txt.color);
            }
            if (this.fontSizeValue.IsReference)
            {
                this.fontSizeValue.SetValue(this.context, txt.fontSize);
            }
        }

        /// <summary>
        /// Updates the text.
        /// </summary>
        /// <param name="evt">The changed data.</param>
        private void UpdateText(CATEvent evt)
        {
            string txt = string.Empty;
            txt += this.prefix.GetValue(this.context);
            // With 2 decimal places, the format is "n2", so 1234.5 shows as "1,234.50" in a
            // culture that uses those separators.
            txt += this.value.GetValue(this.context).ToString("n" + this.decimalPlaces.GetValue(this.context));
            txt += this.postfix.GetValue(this.context);

            this.text.text = txt;
        }

        /// <summary>
        /// Sets the text color.
        /// </summary>
        /// <param name="newColor">The new color.</param>
        private void UpdateTextColor(CATEvent newColor)
        {
            if(newColor.data != null)
            {
                // The cast throws if the data is not a boxed Color.
                this.text.color = (Color)newColor.data;
            }
        }

        /// <summary>
        /// Sets the font size.
        /// </summary>
        /// <param name="size">The new size.</param>
        private void UpdateFontSize(CATEvent size)
        {
            this.text.fontSize = CoerceData<int>(size.data);
        }

        /// <summary>
        /// Validate the instance.
        /// </summary>
        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();

            results.AddRange(ValidateField("value"));
            results.AddRange(ValidateField("textColorValue"));
            results.AddRange(ValidateField("fontSizeValue"));
            results.AddRange(ValidateField("decimalPlaces"));

            return results;
        }
    }
}
