/*
 * Sets the velocity of each target's Rigidbody, or of its Rigidbody2D when it has no 3D body,
 * letting each axis either take the new velocity or keep its current value. Run records each
 * changed object and its previous velocity in two parallel lists. When revertOnStop is set, the
 * action stays running and Stop puts those velocities back. Objects with neither body are logged
 * and skipped.
 */
using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.CAT
{
    [CATegory("Action/Physics")]
    [CATDescription(
        "Sets the velocity to a Rigidbody(2D) attached to the target(s).",
        "target: The object(s) to set the velocity of.",
        "newVelocity: The new velocity to set.",
        "revertOnStop: When this action stops, should the previous velocity be reset to the target(s)?"
    )]
    public class SetVelocityAction : CATAction
    {
        [Tooltip("The object(s) to set the velocity of.")]
        public CATarget target;
        [Tooltip("The new velocity to set.")]
        public Vector3Value newVelocity;
        [Tooltip("When this action stops, should the previous velocity be reset to the target(s)?")]
        public bool revertOnStop = false;

        /// <summary>
        /// Per-axis switches: true takes that component from newVelocity, false keeps the body's
        /// current component; z is not used for 2D bodies.
        /// </summary>
        public BoolValue x = new BoolValue(true);
        public BoolValue y = new BoolValue(true);
        public BoolValue z = new BoolValue(true);

        /// <summary>
        /// Parallel lists: entry i of originalValues is the velocity that originalTargets[i] had
        /// before Run; both lists are rebuilt on each fresh run.
        /// </summary>
        private List<Vector3> originalValues;
        private List<GameObject> originalTargets;

        public override bool IsContinuous => revertOnStop;
        public override bool IsInstant => !revertOnStop;

        public override Deferred Run(CATContext context)
        {
            if (IsRunning)
                return base.Run(context);

            Deferred deferredFromBase = base.Run(context);

            originalValues = new List<Vector3>();
            originalTargets = new List<GameObject>();

            target.WithTargets(context, obj =>
            {
                // A Rigidbody wins over a Rigidbody2D when an object has both, because the 2D
                // branch is only an else.
                Rigidbody rb = obj.GetComponent<Rigidbody>();
                Rigidbody2D rb2D = obj.GetComponent<Rigidbody2D>();

                // Example: newVelocity (5, 0, 0) with y off, on a body moving at (1, -3, 2),
                // becomes (5, -3, 0).
                Vector3 fNewVel = newVelocity.GetValue(context);

                if (rb != null)
                {
                    fNewVel = new Vector3(
                        x.GetValue(context) ? fNewVel.x : rb.velocity.x,
                        y.GetValue(context) ? fNewVel.y : rb.velocity.y,
                        z.GetValue(context) ? fNewVel.z : rb.velocity.z
                    );
                    originalTargets.Add(obj);
                    // The old velocity is stored before it is overwritten; WakeUp then makes a
                    // sleeping body respond to the new velocity.
                    originalValues.Add(rb.velocity);
                    rb.velocity = fNewVel;
                    rb.WakeUp();
                }
                else if (rb2D != null)
                {
                    fNewVel = new Vector2(
                        x.GetValue(context) ? fNewVel.x : rb2D.velocity.x,
                        y.GetValue(context) ? fNewVel.y : rb2D.velocity.y
                    );
                    originalTargets.Add(obj);
                    // The Vector2 velocity is stored in the Vector3 list with z set to 0, and is
                    // converted back when restored.
                    originalValues.Add(rb2D.velocity);
                    rb2D.velocity = fNewVel;
                    rb2D.WakeUp();
                }
                else
                {
                    Debug.LogWarning(obj.name + " does not contain a Rigidbody or Rigidbody2D component.", obj);
                }
            });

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
                // Components are fetched again by index, checking the 3D body before the 2D one in
                // the same order as Run.
                for (int i = 0; i < originalTargets.Count; i++)
                {
                    Rigidbody rb = originalTargets[i].GetComponent<Rigidbody>();
                    Rigidbody2D rb2D = originalTargets[i].GetComponent<Rigidbody2D>();

                    if (rb != null)
                    {
                        rb.velocity = originalValues[i];
                    }
                    else if (rb2D != null)
                    {
                        rb2D.velocity = originalValues[i];
                    }
                }
            }


            return base.Stop();
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> errorsFromBase = base.Validate();

            errorsFromBase.AddRange(ValidateField(nameof(target)));
            errorsFromBase.AddRange(ValidateField(nameof(newVelocity)));

            if (target.type == CATargetType.None)
            {
                errorsFromBase.Add(ValidationResult.Warning(this, nameof(target),
                    "No target is specified, nothing will happen."
                ));
            }

            return errorsFromBase;
        }
    }
}
