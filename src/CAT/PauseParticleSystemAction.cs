/*
 * Revertible action that pauses or resumes each targeted ParticleSystem and can put each one back.
 * DoAction records, for each system, whether it was paused and whether it was playing, in three
 * lists kept at matching indices. Revert reads those records to choose between Pause and Play, and
 * Cleanup releases all three lists. Revert must follow a DoAction on the same instance.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
  [CATegory("Action/Particle System")]
  [CATDescription("Pauses or unpauses the targeted particle system.",
      "target: the particle system to pause or unpause.",
      "pause: whether to pause or unpause.")]
  public class PauseParticleSystemAction : CATRevertOnStopAction
  {
    [Tooltip("The particle system to pause or unpause.")]
    public CATarget target;

    [Tooltip("Whether to pause or unpause.")]
    public BoolValue pause;

    List<ParticleSystem> systems;
    /// <summary>
    /// Records isPaused for each system before the action, at the same index as systems.
    /// </summary>
    List<bool> originalValues;
    /// <summary>
    /// Records isPlaying for each system, at the same index as systems.
    /// </summary>
    List<bool> wasPlaying;

    protected override void DoAction(CATContext context)
    {
      systems = new List<ParticleSystem>();
      originalValues = new List<bool>();
      wasPlaying = new List<bool>();

      bool paus = pause.GetValue(context);
      target.WithTargets(context, obj =>
      {
        ParticleSystem sys = obj.GetComponent<ParticleSystem>();
        if (sys != null)
        {
          systems.Add(sys);
          originalValues.Add(sys.isPaused);
          wasPlaying.Add(sys.isPlaying);
          // The pause flag is resolved once, so every target gets the same call. When pause is
          // false, Play is called, which also starts a system that was stopped.
          if (paus)
          {
            sys.Pause();
          }
          else
          {
            sys.Play();
          }
        }
      });
    }

    /// <summary>
    /// A system that was playing before is restored by Play; one that was stopped is left as it is.
    /// </summary>
    protected override void Revert()
    {
      for (int i = 0; i < systems.Count; ++i)
      {
        // Checked first: a system that started out paused is paused again, even if this action had
        // resumed it.
        if (originalValues[i])
        {
          systems[i].Pause();
        }
        else if (wasPlaying[i])
        {
          systems[i].Play();
        }
      }
    }

    protected override void Cleanup()
    {
      systems = null;
      originalValues = null;
      wasPlaying = null;
    }

    public override List<ValidationResult> Validate()
    {
      List<ValidationResult> results = base.Validate();

      results.AddRange(ValidateField("target"));
      results.AddRange(ValidateField("pause"));

      if (target.type == CATargetType.None)
      {
        results.Add(ValidationResult.Warning(this, "target", "Target is set to None and therefore this action won't do anything."));
      }

      return results;
    }
  }
}
