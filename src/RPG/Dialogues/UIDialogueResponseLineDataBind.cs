/*
 * Fills a dialogue response's Text with its line, taken from the DialogueResponse on the context
 * owner, set between a localized prefix and postfix, then run through sibling text modifiers.
 * Color and font size follow bound values when they are references, with color passed through
 * sibling color modifiers. Edits reported by UITextEvents are written back into those values.
 * BindData subscribes, applies current values, and relies on the Text, base color and modifier
 * lists that Awake caches.
 */
using UnityEngine.UI;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.RPG.Dialogues {
    [CATegory("UI/Dialogues")]
    [CATegory("RPG/Dialogues/UI")]
    [RequireComponent(typeof(Text))]
    public class UIDialogueResponseLineDataBind : DataBindBase {

        /// <summary>
        /// Subscribed only when it is a reference or has a non-empty literal, so an empty literal
        /// adds nothing.
        /// </summary>
        public LocalizedValue prefix;

        public LocalizedValue postfix;

        public ColorValue textColorValue;

        public IntegerValue fontSizeValue;

        private Text text;
        /// <summary>
        /// Awake-time color, the input to the color modifiers when no color is referenced.
        /// </summary>
        private Color baseTextColor;
        private UITextEvents textEvents;
        List<ModifyDataBindText> modifyTextActions;
        List<ModifyDataBindColor> modifyColorActions;

        #region monobehavior
        protected void Awake() {
            text = GetComponent<Text>();
            baseTextColor = text.color;

            modifyTextActions = new List<ModifyDataBindText>(GetComponents<ModifyDataBindText>());
            foreach(var a in modifyTextActions) {
                // Lets any text modifier trigger a full rebuild of the line.
                a.RegisterCallback(()=> { UpdateText(); });
            }

            modifyColorActions = new List<ModifyDataBindColor>(GetComponents<ModifyDataBindColor>());
            textEvents = gameObject.GetOrAddComponent<UITextEvents>();
            textEvents.Subscribe(textEvents.EventName, UpdateValues);
        }
        #endregion

        #region Binders
        protected override void BindData() {
            base.BindData();
            if(prefix.IsReference || !String.IsNullOrEmpty(prefix.value)) {
                valueSubs.Add(prefix.Subscribe(context, UpdateText));
            }
            if(postfix.IsReference || !String.IsNullOrEmpty(postfix.value)) {
                valueSubs.Add(postfix.Subscribe(context, UpdateText));
            }
            // Builds the line once now, even when neither prefix nor postfix was subscribed.
            UpdateText();

            if(textColorValue.IsReference) {
                valueSubs.Add(textColorValue.Subscribe(context, UpdateTextColor));
                Color c = textColorValue.GetValue(context);
                foreach(var action in modifyColorActions) {
                    c = action.ModifyColor(context, c);
                }
                text.color = c;
            }
            else if(modifyColorActions.Count > 0) {
                Color c = baseTextColor;
                foreach(var action in modifyColorActions) {
                    c = action.ModifyColor(context, c);
                }
                text.color = c;
            }

            if(fontSizeValue.IsReference) {
                valueSubs.Add(fontSizeValue.Subscribe(context, UpdateFontSize));
                text.fontSize = fontSizeValue.GetValue(context);
            }
        }
        #endregion

        #region Listeners
        /// <summary>
        /// Does nothing before a context exists; otherwise copies the edited Text's color and size
        /// into the referenced values.
        /// </summary>
        private void UpdateValues(CATEvent evt) {
            if(context == null) {
                return;
            }
            Text t = evt.data as Text;
            if(textColorValue.IsReference) {
                textColorValue.SetValue(context, t.color);
            }

            if(fontSizeValue.IsReference) {
                fontSizeValue.SetValue(context, t.fontSize);
            }
        }

        private void UpdateText(CATEvent evt = null) {
            if(context == null) {
                return;
            }
            // A destroyed Text drops all subscriptions so no further updates arrive.
            if(text == null || text.gameObject == null) {
                ClearSubs();
                return;
            }
            string pre = prefix.GetValue(context);
            // The body comes from the owner's DialogueResponse, not from the scope, and is re-read
            // on each rebuild.
            var response = context.owner.GetComponent<DialogueResponse>();
            string body = response.line.GetValue(context);
            string post = postfix.GetValue(context);

            foreach(var a in modifyTextActions) {
                pre = a.ModifyPrefix(context, pre);
                body = a.ModifyBody(context, body);
                post = a.ModifyPostfix(context, post);
            }

            // Modifiers run on the parts first, then on the joined string; prefix "> " and line
            // "Yes" give "> Yes".
            string full = pre + body + post;
            foreach(var a in modifyTextActions) {
                full = a.ModifyFullText(context, full);
            }
            text.text = full;
        }

        /// <summary>
        /// Null data is ignored; non-Color data becomes white before the modifiers run.
        /// </summary>
        private void UpdateTextColor(CATEvent evt) {
            if(evt.data != null) {
                Color c = Color.white;
                if(evt.data is Color) {
                    c = (Color)evt.data;
                }
                foreach(var action in modifyColorActions) {
                    c = action.ModifyColor(context, c, UpdateTextColor);
                }
                text.color = c;
            }
        }

        /// <summary>
        /// Event data is coerced to an int for the font size.
        /// </summary>
        private void UpdateFontSize(CATEvent evt) {
            text.fontSize = CoerceData<int>(evt.data);
        }
        #endregion

        #region Validation
        /// <summary>
        /// Appends checks for the four bound fields to the base results.
        /// </summary>
        public override List<ValidationResult> Validate() {
            List<ValidationResult> result = base.Validate();

            result.AddRange(ValidateField("prefix"));
            result.AddRange(ValidateField("postfix"));
            result.AddRange(ValidateField("textColorValue"));
            result.AddRange(ValidateField("fontSizeValue"));

            return result;
        }
        #endregion
    }
}
