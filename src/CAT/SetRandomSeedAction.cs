/*
 * Reseeds Unity's global Random generator from a given seed or from a freshly generated one,
 * saving the previous generator state first. With revertOnStop set, the action stays running and
 * Stop restores that state, so numbers drawn afterwards continue as if the seed had never changed.
 */
using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.CAT
{
    [CATegory("Action/Random")]
    [CATDescription(
        "Used to set the seed for Unity's Random class.",
        "seed: The new seed to generate Random numbers from.",
        "randomSeed: Will override seed and generate a new seed randomly.",
        "revertOnStop: Will set the Random State to the previous Random State before the new seed was applied when the Action stops."
    )]
    public class SetRandomSeedAction : CATAction
    {
        [Tooltip("The new seed to generate Random numbers from.")]
        public IntegerValue seed;
        [Tooltip("Will override seed and generate a new seed randomly.")]
        public BoolValue randomSeed;
        [Tooltip("Will set the Random State to the previous Random State before the new seed was applied when the Action stops.")]
        public bool revertOnStop = false;

        /// <summary>
        /// State of Random before the last Run; Stop restores it only when revertOnStop is set.
        /// </summary>
        private UnityEngine.Random.State originalState;

        public override bool IsContinuous => revertOnStop;
        public override bool IsInstant => !revertOnStop;

        public override Deferred Run(CATContext context)
        {
            if (IsRunning)
                return base.Run(context);

            Deferred deferredFromBase = base.Run(context);

            // Captured before InitState replaces the generator state, because Stop needs the
            // earlier state to restore it.
            originalState = Random.state;

            if (randomSeed.GetValue(context))
            {
                // The generated seed is written back into seed, so it can be read afterwards and
                // the same sequence reproduced by reusing it.
                seed.SetValue(context, System.Guid.NewGuid().GetHashCode());
            }

            Random.InitState(seed.GetValue(context));

            if (!revertOnStop)
                Stop();

            return deferredFromBase;
        }

        public override bool Stop()
        {
            if (!IsRunning)
                return false;

            if (revertOnStop)
            {
                Random.state = originalState;
            }

            return base.Stop();
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> errorsFromBase = base.Validate();

            errorsFromBase.AddRange(ValidateField(nameof(seed)));

            return errorsFromBase;
        }
    }
}
