/*
 * Fills the attached Text with the value stored under "CharacterName" in the bound context's
 * scope, wrapped in localized prefix and postfix strings, and can also bind its colour and font
 * size. Sibling ModifyDataBindText components rewrite the parts and the joined string, and
 * ModifyDataBindColor components adjust the colour; both lists are gathered once in Awake.
 * BindData subscribes to the referenced values and applies them, while UITextEvents feeds changes
 * made on the Text back into the bound colour and size. Awake has to run before BindData, since
 * BindData uses the lists and the cached colour that Awake sets.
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
    public class UIDialogueCharacterNameDataBind : DataBindBase
    {
        public LocalizedValue prefix;
        public LocalizedValue postfix;
        public ColorValue textColorValue;
        public IntegerValue fontSizeValue;

        Text text;
        /// <summary>
        /// Inspector colour read in Awake before any modifier runs. It is the starting point when
        /// the colour is not bound.
        /// </summary>
        Color baseTextColor;
        UITextEvents textEvents;
        List<ModifyDataBindText> modifyTextActions;
        List<ModifyDataBindColor> modifyColorActions;

        protected void Awake ()
        {
            text = GetComponent<Text> ();
            // Captured before BindData changes text.color, so the modifiers never start from an
            // already modified colour.
            baseTextColor = text.color;
            modifyTextActions = new List<ModifyDataBindText> (GetComponents<ModifyDataBindText> ());

            foreach (ModifyDataBindText action in modifyTextActions) {
                // Lets a text modifier ask for a redraw; UpdateText(null) rebuilds the text from
                // the current values.
                action.RegisterCallback (() => {
                    UpdateText(null);
                });
            }

            modifyColorActions = new List<ModifyDataBindColor> (GetComponents<ModifyDataBindColor> ());

            textEvents = gameObject.GetOrAddComponent<UITextEvents> ();
            // Changes raised by the Text are routed to UpdateValues, which writes them into the
            // bound values.
            textEvents.Subscribe (textEvents.EventName, UpdateValues);
        }

        protected override void BindData ()
        {
            base.BindData ();
            // A prefix is subscribed only when it is a reference or a non-empty literal, since an
            // empty literal has nothing to change.
            if (prefix.IsReference || !string.IsNullOrEmpty (prefix.value))
                valueSubs.Add (prefix.Subscribe (context, UpdateText));

            if (postfix.IsReference || !string.IsNullOrEmpty (postfix.value))
                valueSubs.Add (postfix.Subscribe (context, UpdateText));

            // Runs after the subscriptions so the first text already includes the prefix and
            // postfix.
            UpdateText (null);

            // Modifiers run on the bound colour. Without a binding they run on the inspector
            // colour captured in Awake.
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

            // Font size is only touched when it is bound; otherwise the Text keeps its inspector
            // size.
            if (fontSizeValue.IsReference) {
                valueSubs.Add (fontSizeValue.Subscribe (context, UpdateFontSize));
                text.fontSize = fontSizeValue.GetValue (context);
            }
        }

        void UpdateValues (CATEvent evt)
        {
            // Events that arrive before the first bind have no context to write into, so they are
            // dropped.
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

            // If the Text has been destroyed, ClearSubs(false) is called and nothing is written.
            if (text == null || text.gameObject == null) {
                ClearSubs (false);
                return;
            }

            // With no CharacterName entry in the scope, the current text stays as it is.
            if (!context.scope.ContainsKey ("CharacterName"))
                return;

            string pre = prefix.GetValue (context);
            string body = (string)context.scope ["CharacterName"].GetGenericValue (context);
            string post = postfix.GetValue (context);

            // Each modifier rewrites prefix, body and postfix in turn, and its output feeds the
            // next modifier. For example, prefix "[", body "Guard" and postfix "]" with no changes
            // give "[Guard]".
            foreach (ModifyDataBindText action in modifyTextActions)
            {
                pre = action.ModifyPrefix (context, pre);
                body = action.ModifyBody (context, body);
                post = action.ModifyPostfix (context, post);
            }

            string full = pre + body + post;

            // Full-text modifiers run after the parts are joined, so they see the whole string,
            // such as "[Guard]".
            foreach (ModifyDataBindText action in modifyTextActions)
            {
                full = action.ModifyFullText (context, full);
            }

            text.text = full;
        }

        void UpdateTextColor (CATEvent evt)
        {
            if (evt.data != null) {
                // Data that is not a Color falls back to white, and null data leaves the colour
                // unchanged.
                Color nc = Color.white;
                if (evt.data is Color) {
                    nc = (Color)evt.data;
                }
                foreach (ModifyDataBindColor action in modifyColorActions)
                {
                    // Uses the three-argument ModifyColor and passes this handler along, unlike
                    // the two-argument calls in BindData.
                    nc = action.ModifyColor (context, nc, UpdateTextColor);
                }
                text.color = nc;
            }
        }

        void UpdateFontSize (CATEvent evt)
        {
            // CoerceData converts the event payload to int before it is applied.
            text.fontSize = CoerceData<int> (evt.data);
        }

        public override List<ValidationResult> Validate ()
        {
            List<ValidationResult> results = base.Validate ();
            results.AddRange (ValidateField ("prefix"));
            results.AddRange (ValidateField ("postfix"));
            results.AddRange (ValidateField ("textColorValue"));
            results.AddRange (ValidateField ("fontSizeValue"));
            return results;
        }
    }
}
