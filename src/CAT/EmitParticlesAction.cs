/*
 * Instant action that makes each targeted ParticleSystem emit a set number of particles at once.
 * Validation warns when the target is None or when a literal count is not positive.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
  [CATegory("Action/Particle System")]
  [CATDescription("Immediately causes the targeted particle system to emit count particles.",
    "target: the particle system to emit from.",
    "count: the number of particles to emit.")]
  public class EmitParticlesAction : CATInstantAction
  {
    [Tooltip("The particle system to emit from.")]
    public CATarget target;

    [Tooltip("The number of particles to emit.")]
    public IntegerValue count;

    protected override void DoAction(CATContext context)
    {
      // The count is resolved once before the targets are visited, so every target emits the same
      // number.
      int cnt = count.GetValue(context);
      target.WithTargets(context, obj =>
      {
        ParticleSystem sys = obj.GetComponent<ParticleSystem>();
        if (sys != null)
        {
          sys.Emit(cnt);
        }
      });
    }

    public override List<ValidationResult> Validate()
    {
      List<ValidationResult> results = base.Validate();

      results.AddRange(ValidateField("target"));
      results.AddRange(ValidateField("count"));

      if (target.type == CATargetType.None)
      {
        results.Add(ValidationResult.Warning(this, "target", "Target is set to None and therefore this action won't do anything."));
      }

      // Only a literal count can be checked here. A referenced count is resolved at run time, so a
      // zero or negative value coming from a reference is not reported.
      if (!count.IsReference && count.value <= 0)
      {
        results.Add(ValidationResult.Warning(this, "count", "Count must be greater than 0 for this to do anything."));
      }

      return results;
    }
  }
}
