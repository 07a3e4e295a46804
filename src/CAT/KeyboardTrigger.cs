/*
 * Fires on a single key or on any input, for either the press edge or the release edge chosen by
 * direction. StartListening caches the context. Update then re-reads key, direction and anyInput
 * every frame, so each of them can change while listening. On the specific-key path, the chosen
 * edge fires true and the opposite held state on a later frame fires false. The any-input path
 * uses Input.anyKey together with the holdingDown flag to detect the frame after everything held
 * has been let go.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;
namespace EldeVia.CAT
{
    /// <summary>
    /// Trigger that fires when a specific key (or any key) is pressed or released.
    /// </summary>
    /// 
    /// <param name="anyInput">If true, this will trigger on any input instead of a specific key.</param>
    /// <param name="key">The key to trigger on.</param>
    /// <param name="direction">The direction of the keypress to trigger on.</param>
    /// 
    [CATegory("Trigger/Input"), CATDescription("Trigger that fires when a specific key (or any key) is pressed or released.",
        "anyInput: If true, this will trigger on any input instead of a specific key.",
        "key: The key to trigger on.",
        "direction: The direction of the keypress to trigger on."
    )]
    public class KeyboardTrigger : CATrigger
    {
        /// <summary>
        /// Overrides 'Key' and accepts any input instead.
        /// </summary>
        [Tooltip("Overrides 'Key' and accepts any input instead.")]
        public BoolValue anyInput;
        /// <summary>
        /// The key to trigger on.
        /// </summary>
        [Tooltip("The key to trigger on.")]
        public KeyCodeValue key;
        /// <summary>
        /// The direction of the keypress to trigger on.
        /// </summary>
        [Tooltip("The direction of the keypress to trigger on.")]
        public PressTypeValue direction;
        
        /// <summary>
        /// Through this context Update resolves anyInput, key and direction each frame.
        /// </summary>
        private CATContext cachedContext;
        /// <summary>
        /// Set on every frame that Input.anyKey is true and read to find the first frame with
        /// nothing held; only the any-input path uses it.
        /// </summary>
        private bool holdingDown = false;
        
        public override Deferred StartListening(
            CATContext context,
            TriggerCallback callback)
        {
            // A repeated start returns the base result without re-caching the context or running
            // the start check.
            if (IsListening)
            {
                return base.StartListening(context, callback);
            }
            Deferred d =  base.StartListening(context, callback);
            cachedContext = context;
            // The start check covers only a specific key and fires true if that key is already
            // held, whatever direction is set.
            if (checkOnStart)
            {
                if (!anyInput.GetValue(context))
                {
                    if (Input.GetKey(key.GetValue(context)))
                    {
                        Fire(true, new List<GameObject>());
                    }
                }
            }
            return d;
        }

        private void Update()
        {
            if (!IsListening)
            {
                return;
            }
            KeyCode wantedKey = key.GetValue(cachedContext);
            PressType pT = direction.GetValue(cachedContext);
            if (anyInput.GetValue(cachedContext))
            {
                // Input.anyKey stays true on every frame that something is held, not only on the
                // press frame.
                if (Input.anyKey)
                {
                    holdingDown = true;
                    if (!triggered)
                    {
                        if (pT == PressType.Down)
                        {
                            Fire(true, new List<GameObject>());
                        }
                    }
                }
                else if(triggered)
                {
                    // In Down mode, the true state ends on the first frame with nothing held.
                    if (pT == PressType.Down)
                    {
                        Fire(false, new List<GameObject>());
                    }
                }

                // Release is seen as a frame with nothing held while holdingDown is still set;
                // holdingDown is cleared only when that frame fires true.
                if (!Input.anyKey && holdingDown)
                {
                    if (!triggered)
                    {
                        if (pT == PressType.Up)
                        {
                            holdingDown = false;
                            Fire(true, new List<GameObject>());
                        }
                    }
                    else if (triggered)
                    {
                        if (pT == PressType.Up)
                        {
                            Fire(false, new List<GameObject>());
                        }
                    }
                }
            }
            else
            {
                // GetKeyDown is true only on the press frame, so Down mode fires true at most once
                // per press.
                if (Input.GetKeyDown(wantedKey))
                {
                    if (!triggered)
                    {
                        if (pT == PressType.Down)
                        {
                            Fire(true, new List<GameObject>());
                        }
                    }
                }
                else if(triggered)
                {
                    if (pT == PressType.Down)
                    {
                        // In Down mode, the state turns false on a later frame once the key is no
                        // longer held.
                        if (!Input.GetKey(wantedKey))
                        {
                            Fire(false, new List<GameObject>());
                        }
                    }
                }

                // In Up mode, the release frame fires true, and the state stays true until the key
                // is held on a later frame, when the branch below fires false.
                if (Input.GetKeyUp(wantedKey))
                {
                    if (!triggered)
                    {
                        if (pT == PressType.Up)
                        {
                            Fire(true, new List<GameObject>());
                        }
                    }
                }
                else if(triggered)
                {
                    if (pT == PressType.Up)
                    {
                        if (Input.GetKey(wantedKey))
                        {
                            Fire(false, new List<GameObject>());
                        }
                    }
                }
            }
        }

        public override void StopListening()
        {
            base.StopListening();
            // Update returns before reading this whenever IsListening is false.
            cachedContext = null;
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            
            results.AddRange(ValidateField(nameof(anyInput), anyInput));
            results.AddRange(ValidateField(nameof(key), key));
            results.AddRange(ValidateField(nameof(direction), direction));

            return results;
        }
    }
}
