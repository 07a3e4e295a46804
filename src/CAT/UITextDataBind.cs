using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT 
{
	//uGUI Text data binding class. 
	//As usual, we bind our properties between UI Events, and calling the set
	//on the properties to calls to external values.
	[CATegory("UI")]
	[RequireComponent(typeof(UnityEngine.UI.Text))]
	public class UITextDataBind : DataBindBase
    {
        public EldeVia.CAT.Values.LocalizedValue prefix;
        public EldeVia.CAT.Values.LocalizedValue textValue;
        public EldeVia.CAT.Values.LocalizedValue postfix;

        public EldeVia.CAT.Values.ColorValue textColorValue;

        public EldeVia.CAT.Values.IntegerValue fontSizeValue;

		//Cached Components
		UnityEngine.UI.Text text;
		UnityEngine.Color baseTextColor;
		UITextEvents textEvents;
		/// <summary>
		/// Modifiers are collected once in Awake. Modifier components added later are not picked
		/// up.
		/// </summary>
		System.Collections.Generic.List<ModifyDataBindText> modifyTextActions;
		System.Collections.Generic.List<ModifyDataBindColor> modifyColorActions;

		protected void Awake()
		{
			//Lets cache our Component References to try and avoid calling GetComponents every Update
			text = GetComponent<UnityEngine.UI.Text>();
			baseTextColor = text.color;
			modifyTextActions = new System.Collections.Generic.List<ModifyDataBindText>(GetComponents<ModifyDataBindText>());

			foreach(var action in modifyTextActions)
			{
				action.RegisterCallback(() => {
					// A modifier's callback redraws the whole text. The null event is never read
					// by UpdateText.
					UpdateText(null);
					});
			}

			modifyColorActions = new System.Collections.Generic.List<ModifyDataBindColor>(GetComponents<ModifyDataBindColor>());
			textEvents = gameObject.GetOrAddComponent<UITextEvents>();

			//We bind our function 'UpdateValues' to get the events coming from UITextEvents
			textEvents.Subscribe(textEvents.EventName, UpdateValues);
		}

        protected override void BindData()
        {
            base.BindData(); // Making sure that the parent class get's bound.

			// Non-empty literals are subscribed as well as references, so one redraw covers all
			// three parts. An empty literal that is not a reference adds no subscription.
			bool textChanged = false;

			//If our value is a reference or a literal (not null or empty), bind the prefix value to UpdateText and updateText.
			if(prefix.IsReference || !string.IsNullOrEmpty(prefix.value))
			{
				valueSubs.Add(prefix.Subscribe(context, UpdateText));
				textChanged = true;
			}
			//If our value is a reference or a literal (not null or empty), bind the postfix value to UpdateText and updateText.
			if(postfix.IsReference || !string.IsNullOrEmpty(postfix.value))
			{
				valueSubs.Add(postfix.Subscribe(context, UpdateText));
				textChanged = true;
			}
			//If our value is a reference or a literal (not null or empty), bind the textvalue to UpdateText and updateText.
			if(textValue.IsReference || !string.IsNullOrEmpty(textValue.value))
			{
				valueSubs.Add(textValue.Subscribe(context, UpdateText));
				textChanged = true;
			}

			//If the text changed because we bound this object to UpdateText, then update the text here.
			if(textChanged)
			{
				// A single redraw after all subscriptions, rather than one per part.
				UpdateText(null);
			}

			//If the textColorValue is a reference, bind it to UpdateTextColor. This function will then modify the text.color
			//by any components of ModifyDataBindColor, so we can do things like make an object red if the player has a diseases 
			//or blue if they are sleeping without messing up the initial color.
			if(textColorValue.IsReference)
			{
				valueSubs.Add(textColorValue.Subscribe(context, UpdateTextColor));
				
				//Get the color from the value
				var newColor = textColorValue.GetValue(context);
				foreach(var action in modifyColorActions)
					newColor = action.ModifyColor(context, newColor);

				// Modifiers run in component order, each receiving the previous one's result.
				text.color = newColor;
			}
			else if(modifyColorActions.Count > 0) //otherwise we may still use a ModifyDataBindColor, so lets make sure that that gets called.
			{
				// With no bound colour, modifiers start from the Text's colour captured in Awake, so
				// each BindData call gives the same result.
				UnityEngine.Color newColor = baseTextColor;
				foreach(var action in modifyColorActions)
					newColor = action.ModifyColor(context, newColor);

				text.color = newColor;
			}

			//If the fontSizeValue is a reference, bind it to UpdateFontSize and apply the current size.
			if(fontSizeValue.IsReference)
			{
				valueSubs.Add(fontSizeValue.Subscribe(context, UpdateFontSize));
				text.fontSize = fontSizeValue.GetValue(context);
			}
        }

		//In all of these Update methods, we are pushing data from our external object, through the CAT system, and to the UI Element for display
		//When we only pass the parameter, then we are pushing the values from the UI element back, as in for Sliders or Text Input objects.
		private void UpdateValues(CATEvent evt)
		{
			// Nothing can be read or written until a context is bound.
			if(context == null)
				return;
			
			UnityEngine.UI.Text text = (evt.data as UnityEngine.UI.Text);
			// Example: with prefix "HP: " and postfix "/100", "HP: 42/100" becomes "42". Replace
			// removes every occurrence, so the same strings inside the body are removed too.
			string textString = text.text;

			//get our prefix and postfix values
			var prefixStr = prefix.GetValue(context);
			var postfixStr = postfix.GetValue(context);

			//if they're not null, lets remove them from the string
			if(!string.IsNullOrEmpty(prefixStr))
				textString = textString.Replace(prefixStr, string.Empty);

			if(!string.IsNullOrEmpty(postfixStr))
				textString = textString.Replace(postfixStr, string.Empty);

			//If we are a name, then set the value.
			if(textValue.IsReference)
			{
				// Only references are written back. Literal parts keep their set value.
				textValue.SetValue(context, textString);
			}

			//This works the same as above
			if(textColorValue.IsReference)
			{
				textColorValue.SetValue(context, text.color);
			}

			//And still again.
			if(fontSizeValue.IsReference)
			{
				fontSizeValue.SetValue(context, text.fontSize);
			}
		}

		private void UpdateText(CATEvent evt)
		{
			if(context == null)
				return;
			
			// A destroyed Unity object compares equal to null, so this catches a Text destroyed
			// while subscriptions still fire.
			if(text == null || text.gameObject == null)
				{
					//if we have somehow died, remove our subscriptions
					ClearSubs();
					return;
				}

			string prefixString = prefix.GetValue(context);
			string textString = textValue.GetValue(context);
			string postString = postfix.GetValue(context);

			// Each modifier rewrites prefix, body and postfix in turn. ModifyFullText then runs
			// over the joined string in a second pass, so it sees every part-level change.
			foreach(var action in modifyTextActions)
			{
				prefixString = action.ModifyPrefix(context, prefixString);
				textString = action.ModifyBody(context, textString);
				postString = action.ModifyPostfix(context, postString);
			}

			string fullText = prefixString
				+ textString
				+ postString;

			foreach(var action in modifyTextActions)
			{
				fullText = action.ModifyFullText(context, fullText);
			}

			text.text = fullText;
		}

		private void UpdateTextColor(CATEvent evt)
		{
			if(evt.data != null)
			{
				// A non-null value that is not a Color falls back to white. A null value leaves
				// the colour unchanged.
				UnityEngine.Color newColor = UnityEngine.Color.white;
				if(evt.data is UnityEngine.Color)
				{
					newColor = (UnityEngine.Color)evt.data;
				}

				foreach(var action in modifyColorActions)
				{
					// UpdateTextColor is handed to each modifier as a callback.
					newColor = action.ModifyColor(context, newColor, UpdateTextColor);
				}
				
				text.color = newColor;
			}
		}

		private void UpdateFontSize(CATEvent evt)
		{
			// CoerceData converts the named value to an int font size.
			text.fontSize = CoerceData<int>(evt.data);
		}

        //Validation function that simple checks that the color and text values are valid, to prevent null dereferences.
        public override System.Collections.Generic.List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();

            results.AddRange(ValidateField("textValue"));
			results.AddRange(ValidateField("prefix"));
			results.AddRange(ValidateField("postfix"));
            results.AddRange(ValidateField("textColorValue"));
            results.AddRange(ValidateField("fontSizeValue"));

            return results;
        }
    }
} //namespace CAT
