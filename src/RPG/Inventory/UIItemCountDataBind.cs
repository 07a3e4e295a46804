/*
 * Shows how many of a named item the first target's InventoryManager holds, in a UI Text framed by
 * localized prefix and postfix text. BindData subscribes UpdateText to the prefix, postfix, item
 * name and the manager's OnInventoryChanged event, and optionally subscribes to referenced color
 * and font size values. Sibling ModifyDataBindText and ModifyDataBindColor components gathered in
 * Awake rewrite the text and color on each update. Edits reported through UITextEvents are written
 * back into referenced color and font size values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EldeVia.CAT.Values;
using EldeVia.CAT;
using EldeVia.RPG.Inventory;

namespace EldeVia.RPG.Inventory
{
	[RequireComponent(typeof(Text))]
	[CATegory("UI/Inventory")]
	public class UIItemCountDataBind : DataBindBase
	{
		public CATarget target;

		public LocalizedValue prefix;

		public StringValue itemName;

		public LocalizedValue postfix;

		public ColorValue textColorValue;

		public IntegerValue fontSizeValue;

		private Text text;
		private Color baseTextColor;
		private UITextEvents textEvents;
		private List<ModifyDataBindText> modifyTextActions;
		private List<ModifyDataBindColor> modifyColorActions;

		protected void Awake()
		{
			text = GetComponent<Text>();
			// Keeps the inspector colour so colour modifiers have a starting point when no colour
			// value is referenced.
			baseTextColor = text.color;
			modifyTextActions = new List<ModifyDataBindText>(GetComponents<ModifyDataBindText>());
			// Text modifiers can request a redraw through this registered callback.
			foreach (var action in modifyTextActions) action.RegisterCallback(() => UpdateText(null));
			modifyColorActions = new List<ModifyDataBindColor>(GetComponents<ModifyDataBindColor>());
			textEvents = gameObject.GetOrAddComponent<UITextEvents>();
			textEvents.Subscribe(textEvents.EventName, UpdateValues);
		}

		protected override void BindData()
		{
			base.BindData();
			// Prefix and postfix are subscribed only when they are references or hold literal
			// text.
			if (prefix.IsReference || !string.IsNullOrEmpty(prefix.value))
				valueSubs.Add(prefix.Subscribe(context, UpdateText));
			if (postfix.IsReference || !string.IsNullOrEmpty(postfix.value))
				valueSubs.Add(postfix.Subscribe(context, UpdateText));
			valueSubs.Add(itemName.Subscribe(context, UpdateText));
			// Only the first resolved target is watched for inventory changes.
			var t = target.First(context);
			if (t != null)
			{
				var im = t.GetComponent<InventoryManager>();
				if (im != null) valueSubs.Add(im.Subscribe("OnInventoryChanged", UpdateText));
			}

			// Draws the text once right away instead of waiting for the first change event.
			UpdateText(null);
			if (textColorValue.IsReference)
			{
				valueSubs.Add(textColorValue.Subscribe(context, UpdateTextColor));
				var currentColor = textColorValue.GetValue(context);
				// Modifiers run in component order, each taking the previous one's output.
				foreach (var mdc in modifyColorActions) currentColor = mdc.ModifyColor(context, currentColor);
				text.color = currentColor;
			}
			else if (modifyColorActions.Count > 0)
			{
				var currentColor = baseTextColor;
				foreach (var mdc in modifyColorActions) currentColor = mdc.ModifyColor(context, currentColor);
				text.color = currentColor;
			}

			if (fontSizeValue.IsReference)
			{
				valueSubs.Add(fontSizeValue.Subscribe(context, UpdateFontSize));
				text.fontSize = fontSizeValue.GetValue(context);
			}
		}

		void UpdateValues(CATEvent evt)
		{
			var txt = evt.data as Text;
			if (textColorValue.IsReference) textColorValue.SetValue(context, txt.color);
			if (fontSizeValue.IsReference) fontSizeValue.SetValue(context, txt.fontSize);
		}

		void UpdateText(CATEvent evt)
		{
			// If the Text is gone, all subscriptions are dropped instead of updating.
			if ((text == null) || text.gameObject == null)
			{
				ClearSubs();
				return;
			}

			var infoString = string.Empty;
			var t = target.First(context);
			if (t != null)
			{
				var im = t.GetComponent<InventoryManager>();
				if (im != null)
				{
					// Concatenating with an empty string turns the count into text. With no target
					// or manager, the body stays empty.
					infoString = string.Empty + im.GetItemCount(itemName.GetValue(context));
				}
			}

			var pre = prefix.GetValue(context);
			var post = postfix.GetValue(context);
			// Prefix, body and postfix each pass through every modifier, then the joined text
			// passes through each modifier again as a whole.
			foreach (var mdt in modifyTextActions) {
				pre = mdt.ModifyPrefix(context, pre);
				infoString = mdt.ModifyBody(context, infoString);
				post = mdt.ModifyPostfix(context, post);
			}
			var fullText = pre + infoString + post;
			foreach (var mdt in modifyTextActions) {
				fullText = mdt.ModifyFullText(context, fullText);
			}
			text.text = fullText;
		}

		void UpdateTextColor(CATEvent evt)
		{
			if (evt.data != null)
			{
				var color = Color.white;
				// Data that is not a Color falls back to white before the modifiers run; null data
				// leaves the colour unchanged.
				if (evt.data is Color) color = (Color)evt.data;
				foreach (var mdc in modifyColorActions)
					color = mdc.ModifyColor(context, color, UpdateTextColor);
				text.color = color;
			}
		}

		void UpdateFontSize(CATEvent evt) {
			text.fontSize = CoerceData<int>(evt.data);
		}

		public override List<ValidationResult> Validate()
		{
			var results = base.Validate();
			results.AddRange(ValidateField("textValue"));
			results.AddRange(ValidateField("prefix"));
			results.AddRange(ValidateField("postfix"));
			results.AddRange(ValidateField("textColorValue"));
			results.AddRange(ValidateField("fontSizeValue"));
			return results;
		}

	}
}
