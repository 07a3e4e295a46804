/*
 * Instant action that replaces the live particles of each targeted ParticleSystem with those held
 * in a particle list value. It is the counterpart of capturing them with GetParticlesAction.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
  [CATegory("Action/Particle System")]
  [CATDescription("Set the particles from a list.",
    "target: the particle system set.",
    "particles: the list to retrieve the particles from.")]
  public class SetParticlesAction : CATInstantAction
  {
    [Tooltip("The particle system to set.")]
    public CATarget target;

    [Tooltip("The particle list to set from.")]
    public ParticleListValue particles;

    protected override void DoAction(CATContext context)
    {
      // The list is resolved once and then turned into an array for each target, so every target
      // receives the same particles.
      List<ParticleSystem.Particle> parts = particles.GetValue(context);
      target.WithTargets(context, obj =>
      {
        ParticleSystem sys = obj.GetComponent<ParticleSystem>();
        if (sys != null)
        {
          // Passing parts.Count as the size makes the system hold exactly that many particles. An
          // empty list leaves it with none.
          sys.SetParticles(parts.ToArray(), parts.Count);
        }
      });
    }

    public override List<ValidationResult> Validate()
    {
      List<ValidationResult> results = base.Validate();

      results.AddRange(ValidateField("target"));
      results.AddRange(ValidateField("particles"));

      if (target.type == CATargetType.None)
      {
        results.Add(ValidationResult.Warning(this, "target", "Target is set to None and therefore this action won't do anything."));
      }

      return results;
    }
  }
}
