/*
 * Revertible action that switches the collision module of each targeted ParticleSystem on or off
 * and remembers each prior setting. DoAction fills two lists at matching indices, one entry per
 * system found. Revert walks those lists to restore each module's enabled flag, and Cleanup drops
 * them. Revert reads the lists that DoAction allocates, so it depends on DoAction having run first
 * on the same instance.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
  [CATegory("Action/Particle System")]
  [CATDescription("Enables or disables particle colliders in the targeted particle system.",
    "target: the particle system to enable or disable colliders on.",
    "enable: whether to enable or disable colliders.")]
  public class EnableParticleCollidersAction : CATRevertOnStopAction
  {
    [Tooltip("The particle system to enable or disable colliders on.")]
    public CATarget target;

    [Tooltip("Whether to enable or disable colliders.")]
    public BoolValue enable;

    /// <summary>
    /// Parallel to originalValues: index i holds the system whose collision flag was saved at index
    /// i.
    /// </summary>
    List<ParticleSystem> systems;
    List<bool> originalValues;

    protected override void DoAction(CATContext context)
    {
      // New lists are made on each run, so values saved by an earlier run are never restored by
      // mistake.
      systems = new List<ParticleSystem>();
      originalValues = new List<bool>();

      bool en = enable.GetValue(context);
      target.WithTargets(context, obj =>
      {
        ParticleSystem sys = obj.GetComponent<ParticleSystem>();
        if (sys != null)
        {
          systems.Add(sys);
          // CollisionModule is a struct that wraps the native system, so setting enabled on this
          // local copy still changes the particle system.
          ParticleSystem.CollisionModule module = sys.collision;
          originalValues.Add(module.enabled);
          module.enabled = en;
        }
      });
    }

    protected override void Revert()
    {
      for (int i = 0; i < systems.Count; ++i)
      {
        ParticleSystem.CollisionModule module = systems[i].collision;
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
      results.AddRange(ValidateField("enable"));

      if (target.type == CATargetType.None)
      {
        results.Add(ValidationResult.Warning(this, "target", "Target is set to None and therefore this action won't do anything."));
      }

      return results;
    }
  }
}
