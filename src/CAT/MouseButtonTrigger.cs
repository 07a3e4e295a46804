/*
 * Fires on the press or release of a mouse button, optionally gated by whether the pointer is over
 * UI. Check runs once from StartListening when checkOnStart is set, then every listening frame
 * from Update, resolving the button index and direction through the cached context. The chosen
 * edge fires true only when CheckUI allows it. The opposite state on a later frame fires false
 * without consulting CheckUI.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using EldeVia.CAT.Extensions;
using EldeVia.CAT.Values;
namespace EldeVia.CAT
{
    /// <summary>
    /// Triggers if the chosen Mouse Button is pressed.
    /// </summary>
    /// 
    /// <param name="button">Which Mouse Button you want to Fire the Trigger.</param>
    /// <param name="direction">The direction to press the chosen Button.</param>
    /// <param name="uiInteractionType">Determines how this interacts with the UI</param>
    /// 
    [CATegory("Trigger/Input"),
        CATDescription(
            "Triggers if the chosen Mouse Button is pressed.",
            "button: Which Mouse Button you want to Fire the Trigger.",
            "direction: The direction to press the chosen Button.",
            "uiInteractionType: Determines how this interacts with the UI"
        )
    ]
    public class MouseButtonTrigger : CATrigger
    {
        /// <summary>
        /// Triggers if the chosen Mouse Button is pressed.
        /// </summary>
        [Tooltip("Triggers if the chosen Mouse Button is pressed.")]
        public IntegerValue button;
        /// <summary>
        /// The direction to press the chosen Button.
        /// </summary>
        [Tooltip("The direction to press the chosen Button.")]
        public PressTypeValue direction;

        /// <summary>
        /// Determines how this interacts with the UI
        /// </summary>
        [Tooltip("Determines how this interacts with the UI")]
        public MouseUIInteractionType uiInteractionType;
        
        private CATContext cachedContext;

        public override Deferred StartListening(
            CATContext context,
            TriggerCallback callback)
        {
            // Assigned first because the optional start Check reads it, and base.StartListening
            // runs only after that check.
            cachedContext = context;
            if (checkOnStart)
            {
                // Only a press or release that happens on this same frame can fire here, because
                // the true branches test the Down and Up edges.
                Check();
            }
            return base.StartListening(context, callback);
        }

        private void Update()
        {
            if(IsListening)
            {
                Check();
            }
        }

        private void Check()
        {
            int button = this.button.GetValue(cachedContext);
            PressType pT = direction.GetValue(cachedContext);

            // GetMouseButtonDown is true only on the press frame; in Down mode the state is then
            // turned false once the button is no longer held.
            if (Input.GetMouseButtonDown(button))
            {
                if (!triggered)
                {
                    if (pT == PressType.Down)
                    {
                        if (CheckUI())
                        {
                            Fire(true, new List<GameObject>());
                        }
                    }
                }
            }
            else if(triggered)
            {
                if (pT == PressType.Down)
                {
                    if (!Input.GetMouseButton(button))
                    {
                        Fire(false, new List<GameObject>());
                    }
                }
            }

            // In Up mode the release frame fires true, and the state turns false when the button
            // is held again on a later frame.
            if (Input.GetMouseButtonUp(button))
            {
                if (!triggered)
                {
                    if (pT == PressType.Up)
                    {
                        if (CheckUI())
                        {
                            Fire(true, new List<GameObject>());
                        }
                    }
                }
            }
            else if(triggered)
            {
                if (pT == PressType.Up)
                {
                    if (Input.GetMouseButton(button))
                    {
                        Fire(false, new List<GameObject>());
                    }
                }
            }
        }

        /// <summary>
        /// Any skips the UI test, NotOverUI needs the pointer off UI and OnlyOverUI needs it over
        /// UI. Any other value returns false, so no press or release can fire true.
        /// </summary>
        private bool CheckUI()
        {
            if (uiInteractionType == MouseUIInteractionType.Any)
            {
                return true;
            }
            // EventSystem.current is null when the scene has no EventSystem, so every mode except
            // Any would throw a NullReferenceException here.
            bool isOverUI = EventSystem.current.IsPointerOverGameObject();
            if (uiInteractionType == MouseUIInteractionType.NotOverUI && !isOverUI)
            {
                return true;
            }
            if (uiInteractionType == MouseUIInteractionType.OnlyOverUI && isOverUI)
            {
                return true;
            }
            return false;
        }

        public override void StopListening()
        {
            base.StopListening();
            cachedContext = null;
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            
            results.AddRange(ValidateField(nameof(button)));
            results.AddRange(ValidateField(nameof(direction)));

            // Only literal values are range checked. Unity's mouse button indices are 0 for the
            // primary button, 1 for the secondary and 2 for the middle.
            if (!button.IsReference)
            {
                if (button.value < 0 || button.value > 2)
                {
                    results.Add(ValidationResult.Warning(this, nameof(button), "Not a valid mouse button value, nothing will happen."));
                }
            }

            return results;
        }
    }
}
