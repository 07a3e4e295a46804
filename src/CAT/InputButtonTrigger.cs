using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;
namespace EldeVia.CAT
{
    /// <summary>
    /// Trigger that fires when a specific named input button is pressed or released.
    /// </summary>
    /// 
    /// <param name="buttonName">The input button name to listen to. This needs to be set on Edit-> Project Settings-> Input.</param>
    /// <param name="direction">The direction of the button press (Up or Down) to trigger on.</param>
    /// 
    [CATegory("Trigger/Input"), CATDescription("Trigger that fires when a specific named input button is pressed or released.",
        "buttonName: The input button name to listen to. This needs to be set on Edit-> Project Settings-> Input.",
        "direction: The direction of the button press (Up or Down) to trigger on."
    )]
    public class InputButtonTrigger : CATrigger
    {
        /// <summary>
        /// The button name to listen to. This needs to be set on Edit-> Project Settings-> Input.
        /// </summary>
        [Tooltip("The button name to listen to. This needs to be set on Edit-> Project Settings-> Input.")]
        public StringValue buttonName;
        /// <summary>
        /// The direction of the button press (Up or Down) to trigger on.
        /// </summary>
        [Tooltip("The direction of the button press (Up or Down) to trigger on.")]
        public PressTypeValue direction;
        
        private CATContext cachedContext;
        
        public override Deferred StartListening(
            CATContext context,
            TriggerCallback callback)
        {
            if (IsListening)
            {
                return base.StartListening(context, callback);
            }
            Deferred d = base.StartListening(context, callback);
            // Stored before the optional check because CheckInput reads the context from this
            // field.
            cachedContext = context;
            if (checkOnStart)
            {
                CheckInput();
            }
            return d;
        }

        private void Update()
        {
            if (IsListening)
            {
                CheckInput();
            }
        }

        private void CheckInput()
        {
            PressType pT = direction.GetValue(cachedContext);
            // Only one edge is handled per frame; a down takes priority over an up in the same
            // frame.
            if (InputWrapper.GetButtonDown(buttonName.GetValue(cachedContext)))
            {
                OnDown(pT);
            }
            else if (InputWrapper.GetButtonUp(buttonName.GetValue(cachedContext)))
            {
                OnUp(pT);
            }
        }

        /// <summary>
        /// A press fires true when listening for Down. If the trigger is already set and is
        /// listening for Up, a press fires false instead, which resets the state.
        /// </summary>
        private void OnDown(PressType pressType)
        {
            if (!triggered && pressType.Equals(PressType.Down))
            {
                Fire(true, new List<GameObject>());
            }
            else if (triggered && pressType.Equals(PressType.Up))
            {
                Fire(false, new List<GameObject>());
            }
        }
        
        /// <summary>
        /// This mirrors OnDown: a release fires true for Up, and a release while set and listening
        /// for Down fires false.
        /// </summary>
        private void OnUp(PressType pressType)
        {
            if (!triggered && pressType.Equals(PressType.Up))
            {
                Fire(true, new List<GameObject>());
            }
            else if (triggered && pressType.Equals(PressType.Down))
            {
                Fire(false, new List<GameObject>());
            }
        }

        public override void StopListening()
        {
            if (!IsListening)
            {
                return;
            }
            base.StopListening();
            cachedContext = null;
        }
        
        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            
            results.AddRange(ValidateField(nameof(buttonName)));
            results.AddRange(ValidateField(nameof(direction)));

            return results;
        }
    }
}
