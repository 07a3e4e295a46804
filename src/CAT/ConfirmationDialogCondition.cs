/*
 * Shows a dialog built from a prefab and resolves a pending result when the user presses one of
 * its buttons. DoCheck instantiates the prefab, then looks up optional child elements by hierarchy
 * path relative to the new dialog's root. It fills in text, the icon and button visibility,
 * subscribes the button handlers, and returns a Deferred that is still open. The yes and no
 * handlers both run Cleanup, which unsubscribes and destroys the dialog, and then resolve that
 * Deferred with true or false. The dialog, subscription list and Deferred are shared fields that
 * each DoCheck replaces, so the handlers and Cleanup act on whatever the latest DoCheck stored.
 */
using System;
using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;
using UnityEngine.UI;

namespace EldeVia.CAT
{

	[CATegory("Condition/UI")]
	[CATDescription("Opens a confirmation dialog and returns either true or false depending on the user's actions.", new string[] { "prefab: The prefab for the dialog to open", "parent: The parent game object to open the dialog under", "pathToTitleText: Hierarchy path from the prefab to its title text element", "title: Title text for the dialog.", "pathToMessageText: Hierarchy path from the prefab to its message text element", "messagePrefix: Message prefix for the dialog", "messageBody: Message body for the dialog", "messageSuffix: Message suffix for the dialog", "pathToYesButton: Hierarchy path from the prefab to its yes / confirmation button element", "pathToYesButtonText: Hierarchy path from the prefab to its yes button text element", "yesButtonText: Text for the yes button", "pathToNoButton: Hierarchy path from the prefab to its no / cancel button element", "pathToNoButtonText: Hierarchy path from the prefab to its no button text element", "noButtonText: Text for the no button", "showNoButton: Whether to show the no button", "pathToIcon: Hierarchy path from the prefab to its icon element", "icon: Icon to show", "showIcon: Whether to show the icon" })]
	public class ConfirmationDialogCondition : CATCondition
	{

		[Tooltip("The prefab for the dialog to open")]
		public GameObject prefab;
		[Tooltip("The parent game object to open the dialog under")]
		public CATarget parent;

		[Tooltip("Hierarchy path from the prefab to its title text element")]
		public StringValue pathToTitleText = new StringValue("TitleText");
		[Tooltip("Title text for the dialog.")]
		public LocalizedValue title;

		[Tooltip("Hierarchy path from the prefab to its message text element")]
		public StringValue pathToMessageText = new StringValue("MessageText");
		[Tooltip("Message prefix for the dialog")]
		public LocalizedValue messagePrefix;
		[Tooltip("Message body for the dialog")]
		public LocalizedValue messageBody;
		[Tooltip("Message suffix for the dialog")]
		public LocalizedValue messageSuffix;

		[Tooltip("Hierarchy path from the prefab to its yes / confirmation button element")]
		public StringValue pathToYesButton = new StringValue("ConfirmationButton");
		[Tooltip("Hierarchy path from the prefab to its yes button text element")]
		public StringValue pathToYesButtonText = new StringValue("ConfirmationButton/Text");
		[Tooltip("Text for the yes button")]
		public LocalizedValue yesButtonText = new LocalizedValue("Ok");

		[Tooltip("Hierarchy path from the prefab to its no / cancel button element")]
		public StringValue pathToNoButton = new StringValue("CancelButton");
		[Tooltip("Hierarchy path from the prefab to its no button text element")]
		public StringValue pathToNoButtonText = new StringValue("CancelButton/Text");
		[Tooltip("Text for the no button")]
		public LocalizedValue noButtonText = new LocalizedValue("Cancel");
		[Tooltip("Whether to show the no button")]
		public BoolValue showNoButton = new BoolValue(true);

		[Tooltip("Hierarchy path from the prefab to its icon element")]
		public StringValue pathToIcon = new StringValue("Icon");
		[Tooltip("Icon to show")]
		public SpriteValue icon;
		[Tooltip("Whether to show the icon")]
		public BoolValue showIcon = new BoolValue(false);

		// Instance created by the latest DoCheck and destroyed in Cleanup.
		private GameObject dialog;
		// Subscriptions to the button events, kept so Cleanup can remove them before the dialog is
		// destroyed.
		private List<EventSubscription> subscriptions;
		// Returned unresolved from DoCheck and completed only by OnYesButtonClicked or
		// OnNoButtonClicked; if neither button is found and subscribed, nothing in this class
		// completes it.
		private Deferred deferred;

		protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
		{

			// A fresh list and Deferred are made on each check, so handles from an earlier dialog
			// are not reused.
			subscriptions = new List<EventSubscription>();
			deferred = new Deferred();

			// Only the first resolved parent is used; with none, parentTransform stays null and
			// Instantiate places the dialog at the scene root.
			GameObject obj = parent.First(context);
			Transform parentTransform = null;
			if(obj != null)
			{
				parentTransform = obj.transform;
			}

			dialog = GameObject.Instantiate(prefab, parentTransform);

			// Each lookup below is relative to the dialog's root and is optional: a missing path
			// or component leaves that part of the prefab as it is.
			Transform titleTextTransform = dialog.transform.Find(pathToTitleText.GetValue(context));
			if(titleTextTransform != null)
			{
				Text text = titleTextTransform.GetComponent<Text>();
				if(text != null)
				{
					text.text = title.GetValue(context);
				}
			}

			Transform messageTextTransform = dialog.transform.Find(pathToMessageText.GetValue(context));
			if(messageTextTransform != null)
			{
				Text text = messageTextTransform.GetComponent<Text>();
				if(text != null)
				{
					// Prefix, body and suffix are joined with no separator, e.g. "Delete " + "Save
					// 1" + "?" gives "Delete Save 1?".
					text.text = messagePrefix.GetValue(context) + messageBody.GetValue(context) + messageSuffix.GetValue(context);
				}
			}

			Transform yesButtonTransform = dialog.transform.Find(pathToYesButton.GetValue(context));
			if(yesButtonTransform != null)
			{
				Button button = yesButtonTransform.GetComponent<Button>();
				if(button != null)
				{
					// GetOrAddComponent gives the button a UIButtonEvents to subscribe to, and the
					// returned subscription is stored so Cleanup can undo it.
					UIButtonEvents uiEvents = button.gameObject.GetOrAddComponent<UIButtonEvents>();
					subscriptions.Add(uiEvents.Subscribe(uiEvents.EventName, OnYesButtonClicked));
				}
			}

			Transform yesButtonTextTransform = dialog.transform.Find(pathToYesButtonText.GetValue(context));
			if(yesButtonTextTransform != null)
			{
				Text text = yesButtonTextTransform.GetComponent<Text>();
				if(text != null)
				{
					text.text = yesButtonText.GetValue(context);
				}
			}

			Transform noButtonTransform = dialog.transform.Find(pathToNoButton.GetValue(context));
			if(noButtonTransform != null)
			{
				// When shown, the no button gets its handler and label; when hidden, it is
				// deactivated and neither is set, which leaves the yes button as the only way to
				// resolve the check.
				if(showNoButton.GetValue(context) == true)
				{
					Button button = noButtonTransform.GetComponent<Button>();
					if(button != null)
					{
						UIButtonEvents uiEvents = button.gameObject.GetOrAddComponent<UIButtonEvents>();
						subscriptions.Add(uiEvents.Subscribe(uiEvents.EventName, OnNoButtonClicked));
					}
					Transform noButtonTextTransform = dialog.transform.Find(pathToNoButtonText.GetValue(context));
					if(noButtonTextTransform != null)
					{
						Text text = noButtonTextTransform.GetComponent<Text>();
						if(text != null)
						{
							text.text = noButtonText.GetValue(context);
						}
					}
				}
				else
				{
					noButtonTransform.gameObject.SetActive(false);
				}
			}

			// The icon follows the same show-or-deactivate pattern; when shown, the sprite from
			// icon is put on the element's Image.
			Transform iconTransform = dialog.transform.Find(pathToIcon.GetValue(context));
			if(iconTransform != null)
			{
				if(showIcon.GetValue(context) == true)
				{
					var sprite = iconTransform.GetComponent<Image>();
					sprite.sprite = icon.GetValue(context);
				}
				else
				{
					iconTransform.gameObject.SetActive(false);
				}
			}

			return this.deferred;

		}

		// Unsubscribes before destroying, so no handler stays attached to the torn-down dialog;
		// the subscriptions list itself is not cleared, because DoCheck replaces it.
		private void Cleanup()
		{

			for(int i = 0; i < subscriptions.Count; i++)
			{
				subscriptions[i].Unsubscribe();
			}

			GameObject.Destroy(dialog);

		}

		private void OnYesButtonClicked(CATEvent evt)
		{
			// Cleanup runs before the callback, so the dialog is already gone when whatever waits
			// on the Deferred continues.
			Cleanup();
			deferred.Callback(true);
		}

		private void OnNoButtonClicked(CATEvent evt)
		{
			Cleanup();
			deferred.Callback(false);
		}

		public override List<ValidationResult> Validate()
		{

			// A missing prefab is reported as an error because DoCheck instantiates it
			// unconditionally; every other public field goes through ValidateField.
			List<ValidationResult> results = base.Validate();

			if(prefab == null)
			{
				results.Add(ValidationResult.Error(this, nameof(prefab), "No prefab is set!"));
			}

			results.AddRange(ValidateField(nameof(pathToTitleText)));
			results.AddRange(ValidateField(nameof(title)));
			results.AddRange(ValidateField(nameof(parent)));

			results.AddRange(ValidateField(nameof(pathToMessageText)));
			results.AddRange(ValidateField(nameof(messagePrefix)));
			results.AddRange(ValidateField(nameof(messageBody)));
			results.AddRange(ValidateField(nameof(messageSuffix)));

			results.AddRange(ValidateField(nameof(pathToYesButton)));
			results.AddRange(ValidateField(nameof(pathToYesButtonText)));
			results.AddRange(ValidateField(nameof(yesButtonText)));

			results.AddRange(ValidateField(nameof(pathToNoButton)));
			results.AddRange(ValidateField(nameof(pathToNoButtonText)));
			results.AddRange(ValidateField(nameof(noButtonText)));
			results.AddRange(ValidateField(nameof(showNoButton)));

			results.AddRange(ValidateField(nameof(pathToIcon)));
			results.AddRange(ValidateField(nameof(icon)));
			results.AddRange(ValidateField(nameof(showIcon)));

			return results;

		}

	}

}
