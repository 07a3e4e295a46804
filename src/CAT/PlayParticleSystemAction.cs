/*
 * Revertible action that starts each targeted ParticleSystem and, on revert, stops only the ones
 * it actually started. originalValues records isPlaying at the same index as systems, and Cleanup
 * drops both lists.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
  [CATegory("Action/Particle System")]
  [CATDescription("Plays the targeted particle system.",
    "target: the particle system to play.")]
  public class PlayParticleSystemAction : CATRevertOnStopAction
  {
    [Tooltip("The particle system to play.")]
    public CATarget target;

    List<ParticleSystem> systems;
    List<bool> originalValues;

    protected override void DoAction(CATContext context)
    {
      systems = new List<ParticleSystem>();
      originalValues = new List<bool>();

      target.WithTargets(context, obj =>
      {
        ParticleSystem sys = obj.GetComponent<ParticleSystem>();
        if (sys != null)
        {
          systems.Add(sys);
          originalValues.Add(sys.isPlaying);
          // A system that is already playing is left alone, so its current playback is not
          // restarted.
          if (!sys.isPlaying)
          {
            sys.Play();
          }
        }
      });
    }

    protected override void Revert()
    {
      for (int i = 0; i < systems.Count; ++i)
      {
        // Stop is called only for systems that were not playing before. Those that were already
        // playing keep running.
        if (!originalValues[i])
        {
          systems[i].Stop();
        }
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

      if (target.type == CATargetType.None)
      {
        results.Add(ValidationResult.Warning(this, "target", "Target is set to None and therefore this action won't do anything."));
      }

      return results;
    }

  }
}
