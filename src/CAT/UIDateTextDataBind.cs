/*
 * Renders a bound DateTime into a Unity UI Text as prefix + date + postfix, and keeps text color
 * and font size in sync both ways. Awake gathers the text and color modifier components on the
 * same object and hooks the widget's text events; BindData then subscribes to the context values
 * and paints the first state. Any change to prefix, postfix, date or a modifier's own callback
 * reruns UpdateText, while color and size changes made on the widget flow back through
 * UpdateValues. Awake has to run before BindData, because BindData uses the Text reference and the
 * modifier lists it fills.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace EldeVia.CAT
{
    /// <summary>
    /// Used to bind date text.  Supports multiple modifiers.
    /// </summary>
    [RequireComponent(typeof(Text))]
    public class UIDateTextDataBind : DataBindBase
    {
        /// <summary>
        /// The prefix.
        /// </summary>
        public Values.LocalizedValue prefix;

        /// <summary>
        /// The main date value.
        /// </summary>
        public Values.DateTimeValue dateValue;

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
        /// Display Style.
        /// </summary>
        public DateDisplayType displayType;

        /// <summary>
        /// The format string to use.
        /// </summary>
        public Values.StringValue format;

        /// <summary>
        /// The Unity UI text element.
        /// </summary>
        private Text text;

        /// <summary>
        /// The modifiers.
        /// </summary>
        List<ModifyDataBindText> modifyActions;

        /// <summary>
        /// The color modifiers.
        /// </summary>
        List<ModifyDataBindColor> modifyColorActions;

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
            // Modifiers are captured once here, so components added later are not applied; the
            // order GetComponents returns is the order they run in UpdateText.
            this.modifyActions = new List<ModifyDataBindText>(GetComponents<ModifyDataBindText>());
            foreach(var mod in this.modifyActions)
            {
                // A modifier such as the type-out effect calls this to ask for a redraw;
                // UpdateText ignores its event argument, so null is passed.
                mod.RegisterCallback(delegate{UpdateText(null);});
            }
            this.modifyColorActions = new List<ModifyDataBindColor>(GetComponents<ModifyDataBindColor>());
            // GetOrAddComponent makes sure the widget event source exists even if the object had
            // none, so UpdateValues always has something to subscribe to.
            this.textEvents = gameObject.GetOrAddComponent<UITextEvents>();
            this.textEvents.Subscribe(this.textEvents.EventName, UpdateValues);
        }

        /// <summary>
        /// Updates this instance.
        /// </summary>
        protected override void BindData()
        {
            base.BindData();

            if (this.prefix.IsReference)
            {
                this.valueSubs.Add(this.prefix.Subscribe(this.context, UpdateText));
            }
            if (this.postfix.IsReference)
            {
                this.valueSubs.Add(this.postfix.Subscribe(this.context, UpdateText));
            }

            // Value must always be set.
            this.valueSubs.Add(this.dateValue.Subscribe(this.context, UpdateText));
            // Paints the text once at bind time, so it is correct before any subscribed value
            // changes.
            UpdateText(null);

            if (this.textColorValue.IsReference)
            {
                this.valueSubs.Add(this.textColorValue.Subscribe(this.context, UpdateTextColor));
                Color c = this.textColorValue.GetValue(this.context);
                foreach (ModifyDataBindColor modifyColor in this.modifyColorActions)
                {
                    // Each color modifier receives UpdateTextColor so it can trigger a recolor
                    // later on its own.
                    c = modifyColor.ModifyColor(this.context, c, UpdateTextColor);
                }
                this.text.color = c;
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

            if (this.textColorValue.IsReference)
            {
                // Widget state is written back only for reference values; non-reference values are
                // left as they are.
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
            string pre = this.prefix.GetValue(this.context);
            string txt = string.Empty;
            System.DateTime dt = this.dateValue.GetValue(this.context);
            // Formatted passes the format value to DateTime.ToString, Normal uses the default
            // ToString, and Delta describes the gap to now; any other display type leaves the body
            // empty.
            switch(this.displayType)
            {
                case DateDisplayType.Formatted:
                    txt = dt.ToString(this.format.GetValue(this.context));
                    break;
                case DateDisplayType.Normal:
                    txt = dt.ToString();
                    break;
                case DateDisplayType.Delta:
                    // Only the largest non-zero unit is shown. Example: a date 1 day 5 hours ahead
                    // gives Days 1 and reads "1 Day"; one 90 minutes ahead gives Days 0 and Hours
                    // 1, reading "1 Hour". Abs drops the sign, so past and future gaps print the
                    // same, and a gap under one second leaves the body empty.
                    var ts = dt - System.DateTime.Now;
                    if(ts.Days != 0)
                    {
                        if(ts.Days == 1)
                        {
                            txt = System.Math.Abs(ts.Days) + " Day";
                        }
                        else
                        {
                            txt = System.Math.Abs(ts.Days) + " Days";
                        }
                    }
                    else if(ts.Hours != 0)
                    {
                        if (ts.Hours == 1)
                        {
                            txt = System.Math.Abs(ts.Hours) + " Hour";
                        }
                        else
                        {
                            txt = System.Math.Abs(ts.Hours) + " Hours";
                        }
                    }
                    else if(ts.Minutes != 0)
                    {
                        if (ts.Minutes == 1)
                        {
                            txt = System.Math.Abs(ts.Minutes) + " Minute";
                        }
                        else
                        {
                            txt = System.Math.Abs(ts.Minutes) + " Minutes";
                        }
                    }
                    else if(ts.Seconds != 0)
                    {
                        if (ts.Seconds == 1)
                        {
                            txt = System.Math.Abs(ts.Seconds) + " Second";
                        }
                        else
                        {
                            txt = System.Math.Abs(ts.Seconds) + " Seconds";
                        }

                    }
                    break;
                default:
                    break;
            }

            string post = this.postfix.GetValue(this.context);
            // Each modifier sees prefix, body and postfix separately, and its change flags decide
            // which parts pass through untouched; modifiers chain, so later ones receive earlier
            // results.
            foreach (ModifyDataBindText modifyText in this.modifyActions)
            {
                pre = modifyText.ModifyPrefix(this.context, pre);
                txt = modifyText.ModifyBody(this.context, txt);
                post = modifyText.ModifyPostfix(this.context, post);
            }

            string final = pre + txt + post;

            // The full-text pass runs after the parts are joined, so a modifier can work on the
            // whole string, as the type-out modifier does when it cuts it short and appends a
            // cursor.
            foreach (ModifyDataBindText modifyText in this.modifyActions)
            {
                final = modifyText.ModifyFullText(this.context, final);
            }

            this.text.text = final;
        }

        /// <summary>
        /// Sets the text color.
        /// </summary>
        /// <param name="evt">The new color.</param>
        private void UpdateTextColor(CATEvent evt)
        {
            // A null payload keeps the current color; a payload that is not a Color falls back to
            // white before the modifiers run.
            if(evt.data != null)
            {
                Color newColor = Color.white;
                if (evt.data is Color)
                {
                    newColor = (Color)evt.data;
                }
                foreach (ModifyDataBindColor modifyColor in this.modifyColorActions)
                {
                    newColor = modifyColor.ModifyColor(this.context, newColor, UpdateTextColor);
                }
                this.text.color = newColor;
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

            // Only the date, color and size fields are validated here; prefix, postfix and format
            // are not checked.
            results.AddRange(ValidateField("dateValue"));
            results.AddRange(ValidateField("textColorValue"));
            results.AddRange(ValidateField("fontSizeValue"));

            return results;
        }
    }
}
