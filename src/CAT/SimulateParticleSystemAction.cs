/*
 * Instant action that fast-forwards each targeted ParticleSystem by a number of seconds without
 * restarting it. A system that was playing before is set playing again afterwards.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
  [CATegory("Action/Particle System")]
  [CATDescription("Advance the simulation of a particle system by some time.",
    "target: the particle system to simulate.",
    "time: the number of seconds to simulate.")]
  public class SimulateParticleSystemAction : CATInstantAction
  {
    [Tooltip("The particle system to simulate.")]
    public CATarget target;

    [Tooltip("The number of seconds to simulate.")]
    public FloatValue time;

    protected override void DoAction(CATContext context)
    {
      float tm = time.GetValue(context);
      target.WithTargets(context, obj =>
      {
        ParticleSystem sys = obj.GetComponent<ParticleSystem>();
        if (sys != null)
        {
          // Simulate leaves the system paused, so the playing state is captured first to know
          // whether to resume it.
          bool wasPlaying = sys.isPlaying;
          // Children are simulated too (true) and the system is not restarted (false), so tm
          // seconds are added on top of its current state.
          sys.Simulate(tm, true, false);
          if (wasPlaying)
          {
            sys.Play();
          }
        }
      });
    }

    public override List<ValidationResult> Validate()
    {
      List<ValidationResult> results = base.Validate();

      results.AddRange(ValidateField("target"));
      results.AddRange(ValidateField("time"));

      if (target.type == CATargetType.None)
      {
        results.Add(ValidationResult.Warning(this, "target", "Target is set to None and therefore this action won't do anything."));
      }

      // Only a literal time can be checked here. A referenced time is not known until run time.
      if (!time.IsReference && time.value <= 0)
      {
        results.Add(ValidationResult.Warning(this, "time", "Time must be greater than 0 for this to do anything."));
      }

      return results;
    }
  }
}
