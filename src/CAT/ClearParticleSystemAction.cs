/*
 * Instant action that empties the particle buffer of every ParticleSystem found among the resolved
 * targets, and reports editor warnings when the target is None.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
  [CATegory("Action/Particle System")]
  [CATDescription("Clears all particles from the targeted particle system.",
    "target: the particle system to clear.")]
  public class ClearParticleSystemAction : CATInstantAction
  {
    [Tooltip("The particle system to clear.")]
    public CATarget target;

    protected override void DoAction(CATContext context)
    {
      // Targets that lack a ParticleSystem component are skipped without error, so a mixed set of
      // targets clears only the ones that have one.
      target.WithTargets(context, obj =>
      {
        ParticleSystem sys = obj.GetComponent<ParticleSystem>();
        if (sys != null)
        {
          sys.Clear();
        }
      });
    }

    public override List<ValidationResult> Validate()
    {
      List<ValidationResult> results = base.Validate();

      results.AddRange(ValidateField("target"));

      // A None target passes field validation but resolves to nothing, so it is reported as a
      // warning.
      if (target.type == CATargetType.None)
      {
        results.Add(ValidationResult.Warning(this, "target", "Target is set to None and therefore this action won't do anything."));
      }

      return results;
    }
  }
}
