/*
 * Binds an InputField's text, text colour and font size to data values in both directions.
 * BindData subscribes to the prefix, body and postfix values and to any colour or size reference,
 * then pushes their current values into the field. UpdateText joins prefix, body and postfix and
 * passes the parts and the whole through the ModifyDataBindText components on the same object. A
 * user edit fires onValueChanged, and UpdateValues strips the prefix and postfix and writes the
 * body, colour and size back. The isUpdatingText flag, shared by both paths, keeps the field's own
 * writes from being echoed back into the data.
 */
using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace EldeVia.CAT {
    [RequireComponent(typeof(InputField))]
    public class UIInputFieldTextDataBind : DataBindBase {
        public LocalizedValue prefix;
        public LocalizedValue textValue;
        public LocalizedValue postfix;
        public ColorValue textColorValue;
        public IntegerValue fontSizeValue;

        private InputField inputField;
        private Color baseTextColor;
        private UnityAction<string> eventCallback;
        /// <summary>
        /// The modifier lists are filled once in Awake, so modifier components added later are not
        /// used.
        /// </summary>
        private List<ModifyDataBindText> modifyTextActions;
        private List<ModifyDataBindColor> modifyColorActions;
        /// <summary>
        /// True only while UpdateText assigns inputField.text, so the onValueChanged event that
        /// assignment raises is not written back into textValue.
        /// </summary>
        private bool isUpdatingText;

        protected void Awake() {
            inputField = GetComponent<InputField>();
            // Kept as the starting colour for the modifiers when no colour reference is bound;
            // white is used if the field has no text component.
            baseTextColor = inputField.textComponent != null ? inputField.textComponent.color : Color.white;
            modifyTextActions = new List<ModifyDataBindText>(GetComponents<ModifyDataBindText>());
            foreach(ModifyDataBindText action in modifyTextActions) {
                // A modifier can request a redraw; UpdateText ignores its event argument, so null
                // is passed.
                action.RegisterCallback(() => {
                    UpdateText(null);
                });
            }
            modifyColorActions = new List<ModifyDataBindColor>(GetComponents<ModifyDataBindColor>());
            // Stored in a field so OnDestroy removes the same delegate instance; a fresh lambda
            // there would not match the added listener.
            eventCallback = (a) => UpdateValues();
            inputField.onValueChanged.AddListener(eventCallback);
        }

        protected void OnDestroy() {
            inputField.onValueChanged.RemoveListener(eventCallback);
        }

        protected override void BindData() {
            base.BindData();
            bool rebind = false;
            // A literal part is subscribed only when it is non-empty. If all three parts are empty
            // literals, rebind stays false and the field keeps whatever text it already has.
            if(prefix.IsReference || !string.IsNullOrEmpty(prefix.value)) {
                valueSubs.Add(prefix.Subscribe(context, UpdateText));
                rebind = true;
            }
            if(postfix.IsReference || !string.IsNullOrEmpty(postfix.value)) {
                valueSubs.Add(postfix.Subscribe(context, UpdateText));
                rebind = true;
            }
            if(textValue.IsReference || !string.IsNullOrEmpty(textValue.value)) {
                valueSubs.Add(textValue.Subscribe(context, UpdateText));
                rebind = true;
            }
            if(rebind) {
                UpdateText(null);
            }
            // With a colour reference, the bound colour is run through each colour modifier in
            // component order before it is applied.
            if(textColorValue.IsReference) {
                valueSubs.Add(textColorValue.Subscribe(context, UpdateTextColor));
                Color col = textColorValue.GetValue(context);
                foreach(ModifyDataBindColor action in modifyColorActions) {
                    col = action.ModifyColor(context, col);
                }
                inputField.textComponent.color = col;
            } else if(modifyColorActions.Count > 0) {
                Color col = baseTextColor;
                foreach(ModifyDataBindColor action in modifyColorActions) {
                    col = action.ModifyColor(context, col);
                }
                inputField.textComponent.color = col;
            }
            if(fontSizeValue.IsReference) {
                valueSubs.Add(fontSizeValue.Subscribe(context, UpdateFontSize));
                inputField.textComponent.fontSize = fontSizeValue.GetValue(context);
            }
        }

        /// <summary>
        /// Updates the values on change.
        /// </summary>
        private void UpdateValues() {
            // Returns before Awake has run, and when UpdateText itself changed the text.
            if(inputField == null || isUpdatingText) {
                return;
            }
            if(textValue.IsReference) {
                // Writes made by UpdateText are skipped above. The prefix and postfix are removed
                // so only the body is written back into textValue.
                string body = inputField.text;
                string pre = prefix.GetValue(context);
                string post = postfix.GetValue(context);
                // For example, with prefix "$" and postfix " USD", the text "$12 USD" writes "12".
                // If the user deleted the "$", StartsWith fails and the remaining text is kept
                // whole.
                if(!string.IsNullOrEmpty(pre) && body.StartsWith(pre)) {
                    body = body.Substring(pre.Length);
                }
                if(!string.IsNullOrEmpty(post) && body.EndsWith(post)) {
                    body = body.Substring(0, body.Length - post.Length);
                }
                textValue.SetValue(context, body);
            }
            // The current colour and font size are written back on every text change, not only
            // when they change.
            if(textColorValue.IsReference) {
                textColorValue.SetValue(context, inputField.textComponent.color);
            }
            if(fontSizeValue.IsReference) {
                fontSizeValue.SetValue(context, inputField.textComponent.fontSize);
            }
        }

        /// <summary>
        /// Updates the text when the data changes.
        /// </summary>
        private void UpdateText(CATEvent evt) {
            // If the field or its text component is gone, the subscriptions are cleared so no
            // further updates reach it.
            if(inputField == null || inputField.textComponent == null) {
                ClearSubs();
                return;
            }
            string text1 = prefix.GetValue(context);
            string text2 = textValue.GetValue(context);
            string text3 = postfix.GetValue(context);
            // Each modifier changes all three parts before the next modifier runs. The full-text
            // pass that follows sees the joined string.
            foreach(ModifyDataBindText action in modifyTextActions) {
                text1 = action.ModifyPrefix(context, text1);
                text2 = action.ModifyBody(context, text2);
                text3 = action.ModifyPostfix(context, text3);
            }
            string text = text1 + text2 + text3;
            foreach(ModifyDataBindText action in modifyTextActions) {
                text = action.ModifyFullText(context, text);
            }
            // The finally block resets the flag even if a listener on onValueChanged throws, so
            // later user edits still reach UpdateValues.
            isUpdatingText = true;
            try {
                inputField.text = text;
            } finally {
                isUpdatingText = false;
            }
        }

        /// <summary>
        /// Updates the text color when the data changes. 
        /// </summary>
        private void UpdateTextColor(CATEvent evt) {
            // Null data leaves the colour unchanged, and non-Color data falls back to white. Each
            // modifier also receives this method as its third argument.
            if(evt.data != null) {
                Color col = Color.white;
                if(evt.data is Color) {
                    col = (Color)evt.data;
                }
                foreach(ModifyDataBindColor action in modifyColorActions) {
                    col = action.ModifyColor(context, col, UpdateTextColor);
                }
                inputField.textComponent.color = col;
            }
        }

        /// <summary>
        /// Updates the font size when the data changes.
        /// </summary>
        private void UpdateFontSize(CATEvent evt) {
            inputField.textComponent.fontSize = CoerceData<int>(evt.data);
        }

        /// <summary>
        /// Prefix and postfix are not passed to ValidateField; only the body, colour and size are.
        /// </summary>
        public override List<ValidationResult> Validate() {
            var result = base.Validate();
            result.AddRange(ValidateField(nameof(textValue)));
            result.AddRange(ValidateField(nameof(textColorValue)));
            result.AddRange(ValidateField(nameof(fontSizeValue)));
            return result;
        }
    }
}
