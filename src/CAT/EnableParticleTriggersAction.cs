/*
 * Revertible action that switches the trigger module of each targeted ParticleSystem on or off and
 * can put the old settings back. DoAction records each system and its previous trigger flag at
 * matching indices. Revert restores those flags from the lists, and Cleanup releases them. Revert
 * relies on DoAction having filled the lists first.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
  [CATegory("Action/Particle System")]
  [CATDescription("Enables or disables particle triggers in the targeted particle system.",
    "target: the particle system to enable or disable triggers on.",
    "enable: whether to enable or disable triggers.")]
  public class EnableParticleTriggersAction : CATRevertOnStopAction
  {
    [Tooltip("The particle system to enable or disable triggers on.")]
    public CATarget target;

    [Tooltip("Whether to enable or disable triggers.")]
    public BoolValue enable;

    /// <summary>
    /// Parallel to originalValues: index i holds the system whose trigger flag was saved at index
    /// i.
    /// </summary>
    List<ParticleSystem> systems;
    List<bool> originalValues;

    protected override void DoAction(CATContext context)
    {
      // New lists are made on each run, so an earlier run's records never leak into this one's
      // Revert.
      systems = new List<ParticleSystem>();
      originalValues = new List<bool>();

      bool en = enable.GetValue(context);
      target.WithTargets(context, obj =>
      {
        ParticleSystem sys = obj.GetComponent<ParticleSystem>();
        if (sys != null)
        {
          systems.Add(sys);
          // TriggerModule is a struct view onto the native system, so writing enabled through this
          // copy affects the particle system.
          ParticleSystem.TriggerModule module = sys.trigger;
          originalValues.Add(module.enabled);
          module.enabled = en;
        }
      });
    }

    protected override void Revert()
    {
      for (int i = 0; i < systems.Count; ++i)
      {
        ParticleSystem.TriggerModule module = systems[i].trigger;
        module.enabled = originalValues[i];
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
