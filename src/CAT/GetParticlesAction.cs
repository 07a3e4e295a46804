/*
 * Instant action that copies the live particles of a targeted ParticleSystem into a list value.
 * When several targets have a ParticleSystem, each one overwrites storeIn in turn. The list
 * therefore ends up holding the particles of the last system visited.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
  [CATegory("Action/Particle System")]
  [CATDescription("Store the particles in a list.",
    "target: the particle system.",
    "storeIn: the list to store the particles in.")]
  public class GetParticlesAction : CATInstantAction
  {
    [Tooltip("The particle system.")]
    public CATarget target;

    [Tooltip("The list to store the particles in.")]
    public ValueReference storeIn;

    protected override void DoAction(CATContext context)
    {
      target.WithTargets(context, obj =>
      {
        ParticleSystem sys = obj.GetComponent<ParticleSystem>();
        if (sys != null)
        {
          // The array is sized to the current particleCount, so GetParticles fills it exactly.
          // With no live particles, an empty list is stored.
          ParticleSystem.Particle[] particles = new ParticleSystem.Particle[sys.particleCount];
          sys.GetParticles(particles);
          // Particles are structs, so the stored list is a snapshot. Editing it does not change
          // the system until it is written back, for example by SetParticlesAction.
          storeIn.SetValue(context, new List<ParticleSystem.Particle>(particles));
        }
      });
    }

    public override List<ValidationResult> Validate()
    {
      List<ValidationResult> results = base.Validate();

      results.AddRange(ValidateField("target"));
      results.AddRange(ValidateField("storeIn"));

      if (target.type == CATargetType.None)
      {
        results.Add(ValidationResult.Warning(this, "target", "Target is set to None and therefore this action won't do anything."));
      }

      if (storeIn.target.type == CATargetType.None)
      {
        results.Add(ValidationResult.Warning(this, "target", "List is set to None therefore this action won't do anything."));
      }

      return results;
    }
  }
}
