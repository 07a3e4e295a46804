/*
 * Revertible action that moves the playback time of each targeted ParticleSystem to a given value
 * and restores each one's previous time on revert. The systems and originalValues lists are filled
 * together by DoAction, read by Revert and cleared by Cleanup.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
  [CATegory("Action/Particle System")]
  [CATDescription("Sets the elapsed time on a particle system.",
    "target: the particle system to set the time on.",
    "time: the time to set.")]
  public class SetParticleSystemTimeAction : CATRevertOnStopAction
  {
    [Tooltip("The particle system to set the time on.")]
    public CATarget target;

    [Tooltip("The amount of elapsed time.")]
    public FloatValue time;

    List<ParticleSystem> systems;
    List<float> originalValues;

    protected override void DoAction(CATContext context)
    {
      // The time is read once, so every target is set to the same value. For example, 2.5 sets
      // every system found to 2.5 seconds, while each keeps its own old time for Revert.
      float tm = time.GetValue(context);

      systems = new List<ParticleSystem>();
      originalValues = new List<float>();

      target.WithTargets(context, obj =>
      {
        ParticleSystem sys = obj.GetComponent<ParticleSystem>();
        if (sys != null)
        {
          systems.Add(sys);
          originalValues.Add(sys.time);
          sys.time = tm;
        }
      });
    }

    protected override void Revert()
    {
      for (int i = 0; i < systems.Count; ++i)
      {
        // Times are restored per system, so two systems that were at 1 and 4 go back to 1 and 4
        // respectively.
        systems[i].time = originalValues[i];
      }
    }

    protected override void Cleanup()
    {
      systems = null;
      originalValues = null;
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

      return results;
    }
  }
}
