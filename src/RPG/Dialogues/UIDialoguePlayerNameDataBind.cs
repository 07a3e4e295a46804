/*
 * Binds dialogue data from a CAT context onto Unity UI components. One component builds a Text's
 * string from the scope's "PlayerName" entry between a localized prefix and postfix, and applies
 * bound color and font size. A second component sets an Image's sprite from the scope's
 * "PlayerSprite" entry and binds its color. BindData subscribes each referenced value so later
 * changes call the matching Update method, applies the current values once, and relies on the
 * fields Awake caches. Edits reported by the UI event components flow the other way, writing color
 * and font size back into the referenced values.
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
    public class UIDialoguePlayerNameDataBind : DataBindBase {

        /// <summary>
        /// Localized text placed before the player name; it is subscribed only when it is a
        /// reference or has a non-empty literal value.
        /// </summary>
        public LocalizedValue prefix;

        public LocalizedValue postfix;

        public ColorValue textColorValue;

        public IntegerValue fontSizeValue;

        private Text text;
        /// <summary>
        /// Color the Text had at Awake, used as the start of the modifier chain when textColorValue
        /// is not a reference.
        /// </summary>
        private Color baseTextColor;
        private UITextEvents textEvents;
        /// <summary>
        /// Sibling ModifyDataBindText components, applied in GetComponents order to each part and
        /// then to the joined string.
        /// </summary>
        List<ModifyDataBindText> modifyTextActions;
        List<ModifyDataBindColor> modifyColorActions;

        #region monobehavior
        protected void Awake() {
            text = GetComponent<Text>();
            baseTextColor = text.color;

            modifyTextActions = new List<ModifyDataBindText>(GetComponents<ModifyDataBindText>());
            foreach(var a in modifyTextActions) {
                // Each text modifier gets a callback that rebuilds the text with no event
                // argument.
                a.RegisterCallback(()=> { UpdateText(); });
            }

            modifyColorActions = new List<ModifyDataBindColor>(GetComponents<ModifyDataBindColor>());
            textEvents = gameObject.GetOrAddComponent<UITextEvents>();
            // Edits to the Text reported by UITextEvents reach UpdateValues, which writes color
            // and font size back to the bound values.
            textEvents.Subscribe(textEvents.EventName, UpdateValues);
        }
        #endregion

        #region Binders
        protected override void BindData() {
            base.BindData();
            // An empty literal prefix gets no subscription, but the text is still built once
            // below.
            if(prefix.IsReference || !String.IsNullOrEmpty(prefix.value)) {
                valueSubs.Add(prefix.Subscribe(context, UpdateText));
            }
            if(postfix.IsReference || !String.IsNullOrEmpty(postfix.value)) {
                valueSubs.Add(postfix.Subscribe(context, UpdateText));
            }
            UpdateText();

            // A referenced color is the chain's input; otherwise the Awake color is, but only if
            // at least one modifier exists, so with neither the Text keeps its own color.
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

            // Font size is bound only when referenced; a literal value is not applied here.
            if(fontSizeValue.IsReference) {
                valueSubs.Add(fontSizeValue.Subscribe(context, UpdateFontSize));
                text.fontSize = fontSizeValue.GetValue(context);
            }
        }
        #endregion

        #region Listeners
        /// <summary>
        /// Reverse direction: evt.data is read as the edited Text, and its color and size go into
        /// whichever values are references.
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
            // If the Text is gone, subscriptions are dropped so later value changes stop reaching
            // this component.
            if(text == null || text.gameObject == null) {
                ClearSubs();
                return;
            }
            // Without a "PlayerName" entry the current text is left unchanged.
            if(!context.scope.ContainsKey("PlayerName")) {
                return;
            }
            string pre = prefix.GetValue(context);
            string body = (string)context.scope["PlayerName"].GetGenericValue(context);
            string post = postfix.GetValue(context);

            // Each modifier sees the previous one's output; with no modifiers, prefix "[", name
            // "Hero" and postfix "]" give "[Hero]".
            foreach(var a in modifyTextActions) {
                pre = a.ModifyPrefix(context, pre);
                body = a.ModifyBody(context, body);
                post = a.ModifyPostfix(context, post);
            }

            string full = pre + body + post;
            foreach(var a in modifyTextActions) {
                full = a.ModifyFullText(context, full);
            }
            text.text = full;
        }

        /// <summary>
        /// Null data leaves the color unchanged; non-Color data falls back to white before the
        /// modifiers, and this overload also passes UpdateTextColor itself to each modifier.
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
        /// The event data is coerced to an int before assignment.
        /// </summary>
        private void UpdateFontSize(CATEvent evt) {
            text.fontSize = CoerceData<int>(evt.data);
        }
        #endregion

        #region Validation
        /// <summary>
        /// Adds checks for each of the four bound fields on top of the base results.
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
namespace EldeVia.CAT.RPG.Dialogues {
    using EldeVia.CAT.Values;

    /// <summary>
    /// Shows the scope's "PlayerSprite" on the required Image and binds the Image's color.
    /// </summary>
    [CATegory("UI/Dialogues")]
    [CATegory("RPG/Dialogues/UI")]
    [RequireComponent(typeof(Image))]
    public class UIDialoguePlayerSpriteDataBind : DataBindBase {

        public ColorValue imageColorValue;

        private Image image;
        private UIImageEvents imageEvents;

        #region monobehavior
        protected void Awake() {
            image = GetComponent<Image>();
            imageEvents = gameObject.GetOrAddComponent<UIImageEvents>();
            imageEvents.Subscribe(imageEvents.EventName, UpdateValues);
        }
        #endregion

        #region Binders
        protected override void BindData() {
            base.BindData();

            // The sprite is set once at bind time and is not subscribed, so later changes to
            // "PlayerSprite" are not picked up here.
            UpdateSprite();

            // Unlike the text binding, the referenced color is assigned with no modifier chain.
            if(imageColorValue.IsReference) {
                valueSubs.Add(imageColorValue.Subscribe(context, UpdateImageColor));
                image.color = imageColorValue.GetValue(context);
            }
        }
        #endregion

        #region Listeners
        /// <summary>
        /// Writes the edited Image's color back into imageColorValue when it is a reference.
        /// </summary>
        private void UpdateValues(CATEvent evt) {
            Image i = evt.data as Image;

            if(imageColorValue.IsReference) {
                imageColorValue.SetValue(context, i.color);
            }
        }

        /// <summary>
        /// A missing "PlayerSprite" entry leaves the sprite unchanged; the entry is read as a
        /// SpriteValue.
        /// </summary>
        private void UpdateSprite(CATEvent evt = null) {
            if(!context.scope.ContainsKey("PlayerSprite")) {
                return;
            }
            SpriteValue sprite = context.scope["PlayerSprite"] as SpriteValue;
            image.sprite = sprite.GetValue(context);
        }

        /// <summary>
        /// The event data is cast straight to Color.
        /// </summary>
        private void UpdateImageColor(CATEvent evt) {
            image.color = (Color)evt.data;
        }
        #endregion

        #region Validation
        public override List<ValidationResult> Validate() {
            List<ValidationResult> result = base.Validate();

            result.AddRange(ValidateField("imageColorValue"));

            return result;
        }
        #endregion
    }
}
