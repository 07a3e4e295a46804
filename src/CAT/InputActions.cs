using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.CAT
{
    /// <summary>
    /// Emulates a virtual input axis and allows it to override actual input.
    /// </summary>
    [CATegory("Action/Input")]
    [CATDescription("Forces an axis input to be a specific value.",
        "axis: The name of the axis to modify.",
        "value: What to set the axis to (-1 - 1)",
        "continuous: Keep updating the axis until stopped.")]
    public class SetInputAxisAction : CATAction
    {
        [Tooltip("The name of the axis to modify.")]
        public StringValue axis;
        [Tooltip("What to set the axis to (-1 - 1)")]
        public FloatValue value;
        [Tooltip("Keep updating the axis until stopped.")]
        public bool continuous;

        /// <summary>
        /// Kept only while running continuously so Update can resolve axis and value again each
        /// frame.
        /// </summary>
        private CATContext cachedContext;

        public override bool IsContinuous { get { return continuous; } }

        public override Deferred Run(CATContext context)
        {
            //If we are about to set the container to busy then we must be in an inactive state so we should setup.
            if (IsRunning)
                return base.Run(context);

            Deferred deferred = base.Run(context);

            // The axis is set once right away, so a non-continuous run still applies the value a
            // single time.
            InputWrapper.SetAxis(axis.GetValue(context), value.GetValue(context));
            if (continuous)
                cachedContext = context;
            else
                Stop();

            return deferred;
        }

        /// <summary>
        /// Writes the axis again every frame while running, so a value that changes is followed and
        /// the override holds.
        /// </summary>
        void Update()
        {
            if (IsRunning)
                InputWrapper.SetAxis(axis.GetValue(cachedContext), value.GetValue(cachedContext));
        }

        public override bool Stop()
        {
            // A continuous run gives the axis back to real input; then the context is cleared
            // before the base Stop so Update can no longer resolve values through a stale context.
            if (cachedContext != null)
                InputWrapper.UnsetAxis(axis.GetValue(cachedContext));
            cachedContext = null;

            return base.Stop();
        }
    }

    /// <summary>
    /// Emulates a virtual input button and allows it to override actual input.
    /// </summary>
    [CATegory("Action/Input")]
    [CATDescription("Forces an input button to be in a specific state.",
        "button: The name of the button to modify.",
        "state: The new state of the button.",
        "revertOnStop: Revert the action when stopped.")]
    public class SetInputButtonAction : CATRevertOnStopAction
    {
        [Tooltip("The name of the button to modify.")]
        public StringValue button;
        [Tooltip("The new state of the button.")]
        public InputButtonState state;

        private CATContext cachedContext;

        /// <summary>
        /// The context is kept so Revert can resolve the same button name later.
        /// </summary>
        protected override void DoAction(CATContext context)
        {
            cachedContext = context;

            // Unset hands the button back to real input instead of forcing a state.
            switch (state)
            {
                case InputButtonState.Down:
                    InputWrapper.SetButton(button.GetValue(context), true);
                    break;
                case InputButtonState.Up:
                    InputWrapper.SetButton(button.GetValue(context), false);
                    break;
                case InputButtonState.Unset:
                    InputWrapper.UnsetButton(button.GetValue(context));
                    break;
            }
        }

        /// <summary>
        /// Reverting always unsets the button rather than restoring an earlier forced state, since
        /// that state is never recorded.
        /// </summary>
        protected override void Revert()
        {
            InputWrapper.UnsetButton(button.GetValue(cachedContext));
        }

        protected override void Cleanup()
        {
            cachedContext = null;
        }
    }
}
