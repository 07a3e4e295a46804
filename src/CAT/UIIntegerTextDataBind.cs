/*
 * Shows an integer in a Text component between a prefix and a postfix, optionally animating from
 * the shown number to the new one, and binds text colour and font size. BindData subscribes to
 * whichever values are references and seeds current with the bound integer. UpdateText then either
 * writes the string directly or starts the Animate coroutine. Text changes reported by
 * UITextEvents come back through UpdateValues, which strips the prefix and postfix, parses the
 * rest and stores it. The updating flag stops the component's own writes from being fed back.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EldeVia.CAT.Values;

namespace EldeVia.CAT {
    [RequireComponent(typeof(Text))]
    public class UIIntegerTextDataBind : DataBindBase {
        public LocalizedValue prefix;
        public IntegerValue value;
        public LocalizedValue postfix;
        public ColorValue textColorValue;
        public IntegerValue fontSizeValue;
        public DataBindAnimationType animationType;
        public FloatValue animationDurationOrSpeed;

        private Text text;
        private UITextEvents textEvents;
        /// <summary>
        /// Set while UpdateText writes and for the whole of Animate, so those writes are not parsed
        /// back into the data.
        /// </summary>
        private bool updating = false;
        /// <summary>
        /// The number currently on screen, which is the starting point of the next animation.
        /// </summary>
        private int current;
        private Coroutine animCoroutine;

        protected void Awake() {
            text = GetComponent<Text>();
            textEvents = gameObject.GetOrAddComponent<UITextEvents>();
            // Every text change reported under the component's event name is routed to
            // UpdateValues.
            textEvents.Subscribe(textEvents.EventName, UpdateValues);
        }

        protected override void BindData() {
            base.BindData();
            bool rebind = false;
            // Only references are subscribed here. A literal prefix or postfix alone does not make
            // BindData draw the text.
            if(prefix.IsReference) {
                valueSubs.Add(prefix.Subscribe(context, UpdateText));
                rebind = true;
            }
            if(postfix.IsReference) {
                valueSubs.Add(postfix.Subscribe(context, UpdateText));
                rebind = true;
            }
            if(value.IsReference) {
                valueSubs.Add(value.Subscribe(context, UpdateText));
                // Seeding current with the bound value makes the first UpdateText call draw
                // directly instead of animating from zero.
                current = value.GetValue(context);
                rebind = true;
            }
            if(rebind) {
                UpdateText(null);
            }
            if(textColorValue.IsReference) {
                valueSubs.Add(textColorValue.Subscribe(context, UpdateTextColor));
                text.color = textColorValue.GetValue(context);
            }
            if(fontSizeValue.IsReference) {
                valueSubs.Add(fontSizeValue.Subscribe(context, UpdateFontSize));
                text.fontSize = fontSizeValue.GetValue(context);
            }
        }

        /// <summary>
        /// Updates the values when the text changes.
        /// </summary>
        private void UpdateValues(CATEvent evt) {
            if(updating) {
                return;
            }
            var txt = evt.data as Text;
            string temp = txt.text;
            string pre = prefix.GetValue(context);
            string post = postfix.GetValue(context);

            // Replace removes every occurrence, not only a leading or trailing one. For prefix
            // "x", the text "x12" becomes "12". int.Parse throws a FormatException if what remains
            // is not a plain integer.
            if(!string.IsNullOrEmpty(pre)) {
                temp = temp.Replace(pre, string.Empty);
            }
            if(!string.IsNullOrEmpty(post)) {
                temp = temp.Replace(post, string.Empty);
            }
            if(value.IsReference) {
                value.SetValue(context, int.Parse(temp));
            }
            if(textColorValue.IsReference) {
                textColorValue.SetValue(context, txt.color);
            }
            if(fontSizeValue.IsReference) {
                fontSizeValue.SetValue(context, txt.fontSize);
            }
        }

        /// <summary>
        /// Updates the actual text.
        /// </summary>
        private void UpdateText(CATEvent evt) {
            // Animation runs only when a mode is set and the shown number differs from the bound
            // one. A running animation is stopped and a new one starts from current, the last
            // number shown. The coroutine then owns the text, so this method returns.
            if(animationType != DataBindAnimationType.None && current != value.GetValue(context)) {
                if(animCoroutine != null) {
                    StopCoroutine(animCoroutine);
                }
                animCoroutine = StartCoroutine(Animate(current, value.GetValue(context)));
                return;
            }
            string temp = string.Empty;
            temp += prefix.GetValue(context);
            temp += value.GetValue(context).ToString();
            temp += postfix.GetValue(context);
            updating = true;
            text.text = temp;
            updating = false;
        }

        /// <summary>
        /// Animates the text value changing.
        /// </summary>
        private IEnumerator Animate(int start, int end) {
            string pre = prefix.GetValue(context);
            string post = postfix.GetValue(context);
            float dur = animationDurationOrSpeed.GetValue(context);
            updating = true;
            // Duration mode: progress adds fixedDeltaTime each fixed step until it reaches dur
            // seconds. For example, going from 0 to 100 with dur 1 and fixedDeltaTime 0.02, the
            // first step shows 2 and the loop takes about 50 steps.
            if(animationType == DataBindAnimationType.Duration) {
                float progress = 0;
                current = start;
                while(progress < dur) {
                    progress += Time.fixedDeltaTime;
                    float done = progress / dur;
                    // The cast truncates toward zero, so intermediate values lag slightly; the
                    // write after the loop shows the exact end.
                    current = (int)(start +(end - start) * done);
                    text.text = pre + current + post;
                    yield return new WaitForFixedUpdate();
                }
            } else if(animationType == DataBindAnimationType.Speed) {
                current = start;
                while(current != end) {
                    // Each step moves toward end by dur times fixedDeltaTime, cast to int. For
                    // example, 50 times 0.02 gives 1 per step. A product under 1 still moves by 1.
                    int step = Mathf.Max(1, (int)(dur * Time.fixedDeltaTime));
                    current += start < end ? step : -step;
                    text.text = pre + current + post;
                    // Whichever way the count runs, current is clamped to end so the loop stops
                    // rather than stepping past it. For example, 0 to 5 with step 2 goes 2, 4,
                    // then 6 clamped to 5.
                    if(start < end && current > end) {
                        current = end;
                    }
                    if(start > end && current < end) {
                        current = end;
                    }
                    yield return new WaitForFixedUpdate();
                }
            }
            // This final write shows end exactly, including when the mode is neither Duration nor
            // Speed and no loop ran. Clearing updating lets text changes reach UpdateValues again.
            current = end;
            text.text = pre + end + post;
            updating = false;
        }

        /// <summary>
        /// Updates the text color.
        /// </summary>
        private void UpdateTextColor(CATEvent evt) {
            if(evt.data != null) {
                // Null data is ignored. Any other value is cast straight to Color.
                text.color = (Color)evt.data;
            }
        }

        /// <summary>
        /// Updates the text font size.
        /// </summary>
        private void UpdateFontSize(CATEvent evt) {
            text.fontSize = CoerceData<int>(evt.data);
        }

        /// <summary>
        /// Prefix and postfix are not passed to ValidateField.
        /// </summary>
        public override List<ValidationResult> Validate() {
            var result = base.Validate();
            result.AddRange(ValidateField(nameof(value)));
            result.AddRange(ValidateField(nameof(textColorValue)));
            result.AddRange(ValidateField(nameof(fontSizeValue)));
            return result;
        }
    }
}
