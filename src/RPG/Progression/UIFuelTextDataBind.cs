using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.RPG.Stats;
using UnityEngine;
using UnityEngine.UI;

namespace EldeVia.RPG.Progression
{
	/// <summary>
	/// Awake reads this Text without a null check, so the attribute keeps it present.
	/// </summary>
	[RequireComponent(typeof(Text))]
	public class UIFuelTextDataBind : DataBindBase
	{
		// The fuel to show.
		public ValueReference fuel;

		// Show the max?
		public BoolValue showMax;

		// The value to prefix with.
		public LocalizedValue prefix;

		// The value to postfix with.
		public LocalizedValue postfix;

		#region Cached Components
		private Text text;
		private Color baseTextColor;
		private UITextEvents textEvents;
		private List<ModifyDataBindText> modifyTextActions;
		private List<ModifyDataBindColor> modifyColorActions;
		#endregion

		// Color to use.
		public ColorValue textColorValue;

		// The font size to use.
		public IntegerValue fontSizeValue;

		// How many decimal places to show.
		public IntegerValue decimalPlaces;

		// Make cache things
		protected void Awake()
		{
			text = GetComponent<Text>();
			baseTextColor = text.color;
			modifyTextActions = new List<ModifyDataBindText>(GetComponents<ModifyDataBindText>());
			foreach (var action in modifyTextActions)
				action.RegisterCallback(() => UpdateText());
			modifyColorActions = new List<ModifyDataBindColor>(GetComponents<ModifyDataBindColor>());
			textEvents = gameObject.GetOrAddComponent<UITextEvents>();

			// Values don't change when there's no character.
			textEvents.Subscribe(textEvents.EventName, UpdateValues);
		}

		// Bind the data
		protected override void BindData()
		{
			// Base
			base.BindData();

			var shouldInit = false;
			// A prefix is subscribed only if it is a reference or has literal text, so an empty
			// literal costs no subscription.
			if (prefix.IsReference || !string.IsNullOrEmpty(prefix.value))
			{
				valueSubs.Add(prefix.Subscribe(context, UpdateText));
				shouldInit = true;
			}

			if (postfix.IsReference || !string.IsNullOrEmpty(postfix.value))
			{
				valueSubs.Add(postfix.Subscribe(context, UpdateText));
				shouldInit = true;
			}

			var stat = fuel.GetValue(context) as FuelStat;
			// Returning here skips the color and font setup below as well, so those are never
			// applied while fuel does not resolve to a FuelStat.
			if (stat == null)
				return;
			valueSubs.Add(stat.Subscribe(context, UpdateText));
			if (showMax.GetValue(context))
			{
				// The max is watched only when it is shown. If showMax changes after binding, the
				// max is not subscribed until the next bind.
				valueSubs.Add(stat.maxValue.Subscribe(context, UpdateText));
			}
			// Once a stat is found, an initial draw always happens, so the flags set above only
			// matter for clarity.
			shouldInit = true;

			if (shouldInit)
				UpdateText();

			// A referenced color is run through every color modifier in order. A literal color is
			// modified only if modifiers exist, starting from the Text's color captured in Awake.
			if (textColorValue.IsReference)
			{
				valueSubs.Add(textColorValue.Subscribe(context, UpdateTextColor));
				var color = textColorValue.GetValue(context);
				foreach (var action in modifyColorActions)
					color = action.ModifyColor(context, color);
				text.color = color;
			}
			else if (modifyColorActions.Count > 0)
			{
				var color = baseTextColor;
				foreach (var action in modifyColorActions)
					color = action.ModifyColor(context, color);
				text.color = color;
			}

			// A literal font size is left to the Text component.
			if (fontSizeValue.IsReference)
			{
				valueSubs.Add(fontSizeValue.Subscribe(context, UpdateFontSize));
				text.fontSize = fontSizeValue.GetValue(context);
			}
		}

		#region Update Functions
		// Update the values
		private void UpdateValues(CATEvent evt)
		{
			// Edits made to the Text in the editor are pushed back into referenced color and size
			// values. Before binding, no context exists, so this returns early.
			if (context == null)
				return;
			var targ = evt.data as Text;
			if (textColorValue.IsReference)
				textColorValue.SetValue(context, targ.color);
			if (fontSizeValue.IsReference)
				fontSizeValue.SetValue(context, targ.fontSize);
		}

		// Update the text.
		private void UpdateText(CATEvent evt = null)
		{
			if (context == null)
				return;

			// Check to see if the text object is valid.
			if (text == null || text.gameObject == null)
			{
				// The Text is gone, so subscriptions are dropped to stop further callbacks.
				ClearSubs();
				return;
			}

			// Get a string to modify.
			var prefix_str = prefix.GetValue(context);
			var body_str = string.Empty;
			var postfix_str = postfix.GetValue(context);
			var stat = fuel.GetValue(context) as FuelStat;
			if (stat == null)
				return;
			var valueHolder = stat.GetComponentInParent<ValueHolder>();
			// The copied context points Owner at the stat's holder, as in the bar bind. Decimal
			// places still resolve against the original context.
			var tempContext = new CATContext(context);
			if (valueHolder != null)
				tempContext.owner = valueHolder.gameObject;

			// The format is "n" plus the decimal count. For example, 1234.5 with 1 decimal gives
			// "1,234.5" in a culture that groups thousands with commas.
			body_str += stat.GetValue(tempContext).ToString("n" + decimalPlaces.GetValue(context));
			if (showMax.GetValue(context))
				body_str += " / " + stat.maxValue.GetValue(tempContext).ToString("n" + decimalPlaces.GetValue(context));

			// Allow "modify data bind" objects to modify our nav text.
			foreach (var action in modifyTextActions)
			{
				// Each modifier sees the previous one's output, so the order of the components
				// matters.
				prefix_str = action.ModifyPrefix(context, prefix_str);
				body_str = action.ModifyBody(context, body_str);
				postfix_str = action.ModifyPostfix(context, postfix_str);
			}

			// Get a fully constructed string.
			var fullText = $"{prefix_str}{body_str}{postfix_str}";
			// Whole-text modifiers run after the parts are joined, and can therefore see the
			// prefix and postfix.
			foreach (var action in modifyTextActions)
				fullText = action.ModifyFullText(context, fullText);

			// Get the full text.
			text.text = fullText;
		}

		// Update the color of the text.
		private void UpdateTextColor(CATEvent evt)
		{
			if (evt.data != null)
			{
				// A non-Color payload falls back to white before modifiers run, while a null
				// payload leaves the color unchanged.
				var color = Color.white;
				if (evt.data is Color)
					color = (Color)evt.data;

				foreach (var action in modifyColorActions)
					color = action.ModifyColor(context, color, UpdateTextColor);

				text.color = color;
			}
		}

		// Update the font size
		private void UpdateFontSize(CATEvent evt)
		{
			text.fontSize = CoerceData<int>(evt.data);
		}
		#endregion

		// Validate the face
		public override List<ValidationResult> Validate()
		{
			var errors = base.Validate();
			errors.AddRange(ValidateField("showNextLevel"));
			errors.AddRange(ValidateField("prefix"));
			errors.AddRange(ValidateField("postfix"));
			errors.AddRange(ValidateField("textColorValue"));
			errors.AddRange(ValidateField("fontSizeValue"));
			return errors;
		}
	}
}
