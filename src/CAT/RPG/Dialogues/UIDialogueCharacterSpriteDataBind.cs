/*
 * Shows the sprite stored under "CharacterSprite" in the bound context's scope on the attached
 * Image, and can two-way bind the Image colour to a ColorValue. Awake hooks UIImageEvents so that
 * image changes are written back into the colour value. BindData then sets the sprite once and,
 * when the colour is a reference, subscribes to later changes and applies the current colour.
 * Subscriptions are kept in the base class's valueSubs list.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.CAT.RPG.Dialogues
{
    [CATegory ("UI/Dialogues")]
    [CATegory ("RPG/Dialogues/UI", 0, 1)]
    [RequireComponent (typeof(Image))]
    public class UIDialogueCharacterSpriteDataBind : DataBindBase
    {
        /// <summary>
        /// Colour source. It is only acted on when it is a reference; otherwise the Image keeps its
        /// own colour.
        /// </summary>
        public ColorValue imageColorValue;

        Image image;
        UIImageEvents imageEvents;

        protected void Awake ()
        {
            image = GetComponent<Image> ();
            // GetOrAddComponent makes sure the event source exists even if it was not placed in
            // the editor, and its events feed UpdateValues.
            imageEvents = gameObject.GetOrAddComponent<UIImageEvents> ();
            imageEvents.Subscribe (imageEvents.EventName, UpdateValues);
        }

        protected override void BindData ()
        {
            base.BindData ();
            // The sprite is set only here, once per bind, and is not subscribed, so a later change
            // to the scope entry shows only after a rebind.
            UpdateSprite (null);

            if (imageColorValue.IsReference) {
                valueSubs.Add (imageColorValue.Subscribe (context, UpdateImageColor));
                image.color = imageColorValue.GetValue (context);
            }
        }

        /// <summary>
        /// Copies the Image's colour back into the referenced colour value when the image raises
        /// its event, which keeps the binding two-way.
        /// </summary>
        void UpdateValues (CATEvent evt)
        {
            Image img = evt.data as Image;
            if (imageColorValue.IsReference) {
                imageColorValue.SetValue (context, img.color);
            }
        }
            
        void UpdateSprite (CATEvent evt)
        {
            // Without a CharacterSprite entry the current sprite is left untouched.
            if (!context.scope.ContainsKey ("CharacterSprite"))
                return;

            SpriteValue sprite = context.scope ["CharacterSprite"] as SpriteValue;
            image.sprite = sprite.GetValue (context);
        }

        void UpdateImageColor (CATEvent evt)
        {
            // The event data is cast directly, so it must hold a Color.
            image.color = (Color)evt.data;
        }

        public override List<ValidationResult> Validate ()
        {
            List<ValidationResult> results = base.Validate ();
            results.AddRange (ValidateField ("imageColorValue"));
            return results;
        }
    }
}
