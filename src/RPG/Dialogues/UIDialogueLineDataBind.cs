/*
 * Shows the current dialogue line, read from the "Line" entry of the bound context's scope, on the
 * attached Text with localized prefix and postfix around it, and can also bind text colour and
 * font size. Sibling ModifyDataBindText and ModifyDataBindColor components, collected in Awake,
 * transform the strings and colours in the order GetComponents returns them. BindData subscribes
 * to the referenced values and applies their current state, and UITextEvents sends edits made on
 * the Text back into the bound colour and size values. Awake has to run first, because BindData
 * reads the modifier lists and the cached colour.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.RPG.Dialogues
{
    [CATegory ("UI/Dialogues")]
    [CATegory ("RPG/Dialogues/UI", 0, 1)]
    [RequireComponent (typeof(Text))]
    public class UIDialogueLineDataBind : DataBindBase
    {
        public LocalizedValue prefix;
        public LocalizedValue postfix;
        public ColorValue textColorValue;
        public IntegerValue fontSizeValue;

        Text text;
        /// <summary>
        /// Original Text colour, used as the input to the colour modifiers when no colour value is
        /// bound.
        /// </summary>
        Color baseTextColor;
        UITextEvents textEvents;
        List<ModifyDataBindText> modifyTextActions;
        List<ModifyDataBindColor> modifyColorActions;

        protected void Awake ()
        {
            text = GetComponent<Text> ();
            baseTextColor = text.color;
            // The modifier lists are fixed here, so components added later are not picked up.
            modifyTextActions = new List<ModifyDataBindText> (GetComponents<ModifyDataBindText> ());

            foreach (ModifyDataBindText action in modifyTextActions) {
                // Registered callbacks rebuild the text from scratch with a null event.
                action.RegisterCallback (() => {
                    UpdateText(null);
                });
            }

            modifyColorActions = new List<ModifyDataBindColor> (GetComponents<ModifyDataBindColor> ());

            textEvents = gameObject.GetOrAddComponent<UITextEvents> ();
            // Edits raised by the Text reach UpdateValues and are copied into the bound values.
            textEvents.Subscribe (textEvents.EventName, UpdateValues);
        }

        protected override void BindData ()
        {
            base.BindData ();
            // Prefix and postfix only get subscriptions when they can produce text, meaning a
            // reference or a literal that is not empty.
            if (prefix.IsReference || !string.IsNullOrEmpty (prefix.value))
                valueSubs.Add (prefix.Subscribe (context, UpdateText));

            if (postfix.IsReference || !string.IsNullOrEmpty (postfix.value))
                valueSubs.Add (postfix.Subscribe (context, UpdateText));

            // The first render happens after subscribing and uses the current prefix, line and
            // postfix.
            UpdateText (null);

            // A bound colour is modified fresh each time. Without a binding the inspector colour
            // captured in Awake is modified, so rebinding does not compound the change.
            if (textColorValue.IsReference) {
                valueSubs.Add (textColorValue.Subscribe (context, UpdateTextColor));
                Color nc = textColorValue.GetValue (context);
                foreach (ModifyDataBindColor action in modifyColorActions) {
                    nc = action.ModifyColor (context, nc);
                }
                text.color = nc;
            } else if (modifyColorActions.Count > 0) {
                Color nc = baseTextColor;
                foreach (ModifyDataBindColor action in modifyColorActions) {
                    nc = action.ModifyColor (context, nc);
                }
                text.color = nc;
            }

            // An unbound font size is left at the Text's own size.
            if (fontSizeValue.IsReference) {
                valueSubs.Add (fontSizeValue.Subscribe (context, UpdateFontSize));
                text.fontSize = fontSizeValue.GetValue (context);
            }
        }

        void UpdateValues (CATEvent evt)
        {
            // Without a context no bind has happened yet, so there is nothing to write back to.
            if (context == null)
                return;

            Text t = evt.data as Text;
            if (textColorValue.IsReference) {
                textColorValue.SetValue (context, t.color);
            }
            if (fontSizeValue.IsReference) {
                fontSizeValue.SetValue (context, t.fontSize);
            }
        }

        void UpdateText (CATEvent evt)
        {
            if (context == null) {
                return;
            }

            // If the Text has been destroyed, ClearSubs(false) is called and the method stops
            // before writing.
            if (text == null || text.gameObject == null) {
                ClearSubs (false);
                return;
            }

            // When the scope has no Line entry, the displayed text is left unchanged.
            if (!context.scope.ContainsKey ("Line"))
                return;

            string pre = prefix.GetValue (context);
            // The scope entry is cast to string, so it must hold a string value.
            string body = (string)context.scope ["Line"].GetGenericValue (context);
            string post = postfix.GetValue (context);

            // Part modifiers chain, each taking the previous one's output. For example, body
            // "Hello" with a modifier that adds "!" becomes "Hello!" before the next modifier sees
            // it.
            foreach (ModifyDataBindText action in modifyTextActions)
            {
                pre = action.ModifyPrefix (context, pre);
                body = action.ModifyBody (context, body);
                post = action.ModifyPostfix (context, post);
            }

            string full = pre + body + post;

            // Full-text modifiers then run over the joined string in the same component order.
            foreach (ModifyDataBindText action in modifyTextActions)
            {
                full = action.ModifyFullText (context, full);
            }

            text.text = full;
        }

        void UpdateTextColor (CATEvent evt)
        {
            if (evt.data != null) {
                // Data that is not a Color gives white, and null data skips the update entirely.
                Color nc = Color.white;
                if (evt.data is Color) {
                    nc = (Color)evt.data;
                }
                foreach (ModifyDataBindColor action in modifyColorActions)
                {
                    // Here the modifiers receive this handler as an extra argument, unlike the
                    // two-argument calls made during BindData.
                    nc = action.ModifyColor (context, nc, UpdateTextColor);
                }
                text.color = nc;
            }
        }

        void UpdateFontSize (CATEvent evt)
        {
            // CoerceData converts the payload to int before it is set.
            text.fontSize = CoerceData<int> (evt.data);
        }

        public override List<ValidationResult> Validate ()
        {
            // Each bound field is validated in turn and its results are added to the base results.
            List<ValidationResult> results = base.Validate ();
            results.AddRange (ValidateField ("prefix"));
            results.AddRange (ValidateField ("postfix"));
            results.AddRange (ValidateField ("textColorValue"));
            results.AddRange (ValidateField ("fontSizeValue"));
            return results;
        }
    }
}
