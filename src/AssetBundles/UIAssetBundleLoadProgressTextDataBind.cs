/*
 * Shows asset bundle download progress as text: a prefix, the service's averaged progress, then a
 * postfix. Each part, and then the whole string, can be rewritten by any ModifyDataBindText
 * components on the same object. Optional bound values drive the text color, passed through the
 * ModifyDataBindColor components, and the font size. The text redraws on progress events, on
 * changes to the prefix or postfix, and when a text modifier asks for it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.AssetBundles
{
	[RequireComponent(typeof(Text))]
	[CATegory("UI/AssetBundles")]
	public class UIAssetBundleLoadProgressTextDataBind : DataBindBase
	{
		public LocalizedValue prefix;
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
			// Keeps the Text's original color, which is the starting point for color modifiers
			// when no color is bound.
			baseTextColor = text.color;
			modifyTextActions = new List<ModifyDataBindText> ( GetComponents<ModifyDataBindText>() );
			foreach (ModifyDataBindText mdbt in modifyTextActions) {
				// Each text modifier can ask for a redraw; the null event is ignored by
				// UpdateText.
				mdbt.RegisterCallback( () => { UpdateText(null); } );
			}

			modifyColorActions = new List<ModifyDataBindColor> ( GetComponents<ModifyDataBindColor>() );

			textEvents = gameObject.GetOrAddComponent<UITextEvents>();
			textEvents.Subscribe(textEvents.EventName, UpdateValues);
		}

		protected override void BindData()
		{
			base.BindData();

			bool updateText = false;

			// The prefix is subscribed only when it can change or has text to show. An empty
			// literal is skipped.
			if (prefix.IsReference == true || string.IsNullOrEmpty(prefix.value) == false)
			{
				valueSubs.Add(prefix.Subscribe(context, UpdateText));
				updateText = true;
			}

			if (postfix.IsReference == true || string.IsNullOrEmpty(postfix.value) == false)
			{
				valueSubs.Add(postfix.Subscribe(context, UpdateText));
				updateText = true;
			}

			Conductor cond = Conductor.GetConductor();
			if (cond != null) {
				IAssetBundleService svc = cond.GetLocalServiceByInterface<IAssetBundleService>();
				if (svc != null) {
					valueSubs.Add(svc.Subscribe("ProgressChanged", UpdateText));
				}
			}
			// The text is always drawn once during binding, so it never waits for the first event.
			updateText = true;

			if (updateText == true)
			{
				UpdateText(null);
			}

			// A bound color is passed through every color modifier in order. With no binding, the
			// modifiers still change the color captured in Awake.
			if (textColorValue.IsReference)
			{
				valueSubs.Add(textColorValue.Subscribe(context, UpdateTextColor));

				Color newColor = textColorValue.GetValue(context);
				foreach (ModifyDataBindColor mdbt in modifyColorActions) {
					newColor = mdbt.ModifyColor(context, newColor);
				}
				text.color = newColor;
			}
			else if (modifyColorActions.Count > 0) {
				Color c = baseTextColor;
				foreach (ModifyDataBindColor mdbt in modifyColorActions) {
					c = mdbt.ModifyColor(context, c);
				}
				text.color = c;
			}

			if (fontSizeValue.IsReference)
			{
				valueSubs.Add(fontSizeValue.Subscribe(context, UpdateFontSize));
				// Sets the size at once; later changes arrive through UpdateFontSize.
				text.fontSize = fontSizeValue.GetValue(context);
			}
		}

		/// <summary>
		/// Copies the event's Text color and font size back into the bound values, so edits made to
		/// the component reach the context. The event data must be a Text.
		/// </summary>
		private void UpdateValues (CATEvent evt)
		{
			if (context == null) {
				return;
			}

			Text argText = evt.data as Text;

			if (textColorValue.IsReference)
			{
				textColorValue.SetValue(context, argText.color);
			}
			if (fontSizeValue.IsReference)
			{
				fontSizeValue.SetValue(context, argText.fontSize);
			}
		}

		private void UpdateText (CATEvent evt)
		{
			if (context == null) {
				return;
			}

			// Once the Text is gone, all subscriptions are dropped, so later events stop redrawing
			// it.
			if (this.text == null || this.text.gameObject == null) {
				this.ClearSubs();
				return;
			}

			string frontText = prefix.GetValue(context);
			string endText = string.Empty;
			string bodyText = string.Empty;

			Conductor cond = Conductor.GetConductor();
			if (cond == null) {
				return;
			}

			IAssetBundleService svc = cond.GetLocalServiceByInterface<IAssetBundleService>();
			if (svc == null) {
				return;
			}

			// The float uses default formatting; for example, 0.75 becomes "0.75" and an idle
			// service gives "1".
			bodyText += svc.TotalProgress;

			endText = postfix.GetValue(context);

			// Each modifier rewrites the three parts in turn before they are joined. For example,
			// "Loading " + "0.75" + "" gives "Loading 0.75" unless a modifier changes a part.
			foreach (ModifyDataBindText mdbt in modifyTextActions) {
				frontText = mdbt.ModifyPrefix(context, frontText);
				bodyText = mdbt.ModifyBody(context, bodyText);
				endText = mdbt.ModifyPostfix(context, endText);
			}

			string fullText = frontText + bodyText + endText;
			foreach (ModifyDataBindText mdbt in modifyTextActions) {
				fullText = mdbt.ModifyFullText(context, fullText);
			}

			this.text.text = fullText;
		}

		private void UpdateTextColor(CATEvent evt)
		{
			// A null value is ignored, and a value that is not a Color becomes white before the
			// modifiers run.
			if (evt.data != null) {
				Color newColor = Color.white;
				if (evt.data is Color) {
					newColor = (Color)evt.data;
				}

				foreach (ModifyDataBindColor mdbt in modifyColorActions) {
					// UpdateTextColor is passed to each modifier as a callback, so that a modifier
					// can trigger another color update.
					newColor = mdbt.ModifyColor(context, newColor, UpdateTextColor);
				}
				this.text.color = newColor;
			}
		}

		private void UpdateFontSize(CATEvent evt)
		{
			// The event data is converted to an int through CoerceData before it is applied.
			this.text.fontSize = this.CoerceData<int>(evt.data);
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> result = base.Validate();

			result.AddRange( ValidateField("prefix") );
			result.AddRange( ValidateField("postfix") );
			result.AddRange( ValidateField("textColorValue") );
			result.AddRange( ValidateField("fontSizeValue") );

			return result;
		}
	}
}
