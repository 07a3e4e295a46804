/*
 * Opens a dialog from a prefab and fills its parts with localized text, a button label and an
 * optional icon. The dialog stays open until its confirmation button is clicked or the action is
 * stopped. Run instantiates the prefab under the first parent target, finds each part by a
 * hierarchy path relative to the dialog's root, and silently skips any part or component it cannot
 * find. Clicking the button calls Stop, which drops the click subscriptions and destroys the
 * dialog instance. The dialog and the subscriptions live in fields, so they belong to the current
 * run.
 */
using EldeVia.CAT.Values;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;

namespace EldeVia.CAT
{
    [CATegory("Action/UI")]
    [CATDescription(
        "Opens a notification dialog.",

        "prefab: The prefab for the dialog to open",
        "parent: The parent game object to open the dialog under",
        "pathToTitleText: Hierarchy path from the prefab to its title text element",
        "title: Title text for the dialog.",
        "pathToMessageText: Hierarchy path from the prefab to its message text element",
        "messagePrefix: Message prefix for the dialog",
        "messageBody: Message body for the dialog",
        "messageSuffix: Message suffix for the dialog",
        "pathToButton: Hierarchy path from the prefab to its yes / confirmation button element",
        "pathToButtonText: Hierarchy path from the prefab to its yes button text element",
        "buttonText: Text for the yes button",
        "pathToIcon: Hierarchy path from the prefab to its icon element",
        "icon: Icon to show",
        "showIcon: Whether to show the icon"
    )]
    public class NotificationDialogAction : CATAction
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
        public StringValue pathToButton = new StringValue("ConfirmationButton");

        [Tooltip("Hierarchy path from the prefab to its yes button text element")]
        public StringValue pathToButtonText = new StringValue("ConfirmationButton/Text");

        [Tooltip("Text for the yes button")]
        public LocalizedValue buttonText = new LocalizedValue("Ok");

        [Tooltip("Hierarchy path from the prefab to its icon element")]
        public StringValue pathToIcon = new StringValue("Icon");

        [Tooltip("Icon to show")]
        public SpriteValue icon;

        [Tooltip("Whether to show the icon")]
        public BoolValue showIcon = new BoolValue(false);

        /// <summary>
        /// The instance made by the latest Run, destroyed by Stop.
        /// </summary>
        private GameObject dialog;
        /// <summary>
        /// Subscriptions opened in Run; Stop unsubscribes each one before destroying the dialog.
        /// </summary>
        private List<EventSubscription> subscriptions;

        public override Deferred Run(CATContext context)
        {
            if (IsRunning)
            {
                return base.Run(context);
            }
            Deferred deferred = base.Run(context);

            // A new list per run, so subscriptions from an earlier run are not carried over.
            subscriptions = new List<EventSubscription>();

            GameObject tempParent = parent.First(context);
            Transform transformParent = null;
            // With no parent target, the dialog is created without a parent, at the scene root.
            if (tempParent != null)
            {
                transformParent = tempParent.transform;
            }
            // Instantiate returns the copy, and every lookup below searches this copy rather than
            // the prefab asset.
            dialog = Instantiate(prefab, transformParent);
            // Transform.Find takes a path relative to the dialog, such as ConfirmationButton/Text,
            // and returns null when nothing matches.
            Transform titleText = dialog.transform.Find(pathToTitleText.GetValue(context));
            if (titleText != null)
            {
                Text t = titleText.GetComponent<Text>();
                if (t != null)
                {
                    t.text = title.GetValue(context);
                }
            }

            Transform messageText = dialog.transform.Find(pathToMessageText.GetValue(context));
            if (messageText != null)
            {
                Text t = messageText.GetComponent<Text>();
                if (t != null)
                {
                    // The three parts are joined with nothing in between, so a prefix of Saved:
                    // and a body of 3 files give Saved:3 files; any spacing has to be part of the
                    // strings.
                    t.text = messagePrefix.GetValue(context) + messageBody.GetValue(context) + messageSuffix.GetValue(context);
                }
            }

            Transform buttonTransform = dialog.transform.Find(pathToButton.GetValue(context));
            if (buttonTransform != null)
            {
                Button button = buttonTransform.GetComponent<Button>();
                if (button != null)
                {
                    // The button's event component is reused when present and added otherwise, and
                    // its event is routed to OnButtonClicked.
                    UIButtonEvents events = button.gameObject.GetOrAddComponent<UIButtonEvents>();
                    subscriptions.Add(events.Subscribe(events.EventName, OnButtonClicked, false));
                }
            }

            Transform buttonTextTransform = dialog.transform.Find(pathToButtonText.GetValue(context));
            if (buttonTextTransform != null)
            {
                Text t = buttonTextTransform.GetComponent<Text>();
                if (t != null)
                {
                    // The label is set separately from the button lookup, so it is filled even
                    // when the button path finds nothing.
                    t.text = buttonText.GetValue(context);
                }
            }

            Transform iconTransform = dialog.transform.Find(pathToIcon.GetValue(context));
            if (iconTransform != null)
            {
                // The Image component is looked up only when the icon is shown; otherwise the icon
                // object is switched off.
                if (showIcon.GetValue(context))
                {
                    Image i = iconTransform.GetComponent<Image>();
                    i.sprite = icon.GetValue(context);
                }
                else
                {
                    iconTransform.gameObject.SetActive(false);
                }
            }
            return deferred;
        }

        public override bool Stop()
        {
            // When not running, no subscriptions are touched and the call goes straight to the
            // base.
            if (!IsRunning)
            {
                return base.Stop();
            }

            for (int i = 0; i < subscriptions.Count; i++)
            {
                subscriptions[i].Unsubscribe();
            }

            Destroy(dialog);
            return base.Stop();
        }

        /// <summary>
        /// A click on the confirmation button ends the action, which also closes the dialog.
        /// </summary>
        private void OnButtonClicked(CATEvent evt)
        {
            Stop();
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            // A missing prefab is the only error raised here; the other fields rely on their own
            // field validation.
            if(prefab == null)
            {
                results.Add(ValidationResult.Error(this, "prefab", "No prefab is set!"));
            }

            results.AddRange(ValidateField("pathToTitleText"));
            results.AddRange(ValidateField("title"));
            results.AddRange(ValidateField("parent"));
            results.AddRange(ValidateField("pathToMessageText"));
            results.AddRange(ValidateField("messagePrefix"));
            results.AddRange(ValidateField("messageBody"));
            results.AddRange(ValidateField("messageSuffix"));
            results.AddRange(ValidateField("pathToButton"));
            results.AddRange(ValidateField("pathToButtonText"));
            results.AddRange(ValidateField("buttonText"));
            results.AddRange(ValidateField("pathToIcon"));
            results.AddRange(ValidateField("icon"));
            results.AddRange(ValidateField("showIcon"));
            return results;
        }
    }
}
