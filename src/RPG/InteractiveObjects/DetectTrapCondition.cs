/*
 * Attempts trap detection for every pairing of a running TrapBehavior under the target objects
 * with each detector object. It passes if any single attempt succeeds. The loops never stop early,
 * so each pairing is attempted even after a success. The outcome is known synchronously and is
 * returned in an already-resolved Deferred. Validate requires both target and detector.
 */
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using System;


namespace EldeVia.RPG.InteractiveObjects
{
    /// <summary>
    /// Attempt to detect a trap.
    /// <para>target: The trap to detect.</para>
    /// <para>detector: The entity detecting the trap.</para>
    /// </summary>
    [CATegory("Action/RPG/Interactive Objects"), CATDescription("Attempt to detect a trap.", new string[] { "target: The trap to detect.", "detector: The entity detecting the trap." })]
    public class DetectTrapCondition : CATCondition
    {
        [UnityEngine.Tooltip("The trap to detect.")]

        public CATarget target;
        [UnityEngine.Tooltip("The entity detecting the trap.")]

        public CATarget detector;

        public DetectTrapCondition()
        {
        }

        protected override Deferred DoCheck(CATContext context, List<UnityEngine.GameObject> newTargets)
        {
            // Starts false, so the condition fails when there are no running traps or no detector
            // objects.
            bool success = false;
            target.WithTargets(context, delegate (UnityEngine.GameObject obj)
            {
                TrapBehavior[] trps= obj.GetComponentsInChildren<TrapBehavior>();

                // Traps whose IsRunning is false get no detection attempt at all.
                for(int i = 0; i < trps.Length; i++)
                {
                    if(!trps[i].IsRunning)
                    {
                        continue;
                    }

                    detector.WithTargets(context, delegate (UnityEngine.GameObject dobj)
                    {


                        // AttemptDetect receives the original context and one detector object at a
                        // time.
                        if (trps[i].AttemptDetect(context, dobj))
                        {
                            success = true;
                        }
                    });


                }

            });

            return Deferred.Succeed(success);
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> v = base.Validate();
            v.AddRange(ValidateField("target"));
            v.AddRange(ValidateField("detector"));
            return v;
        }
    }
}
