/*
 * Action that spawns a row of prefab instances from each target position, stepping by spacing
 * along one axis, then stores all the instances in a list value. As with SpawnAction, revertOnStop
 * decides whether the action stops at once and keeps its instances, or stays running until Stop
 * destroys them. The spawn list collects instances across every position and is handed to storeIn
 * after the loop.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
  [CATegory("Action/Objects")]
  [CATDescription("Spawns a set of objects in a row.",
    "target: The position(s) to spawn the objects.",
    "parent: The object the spawned objects should be parented to.",
    "count: How many objects should be spawned in the row.",
    "spacing: The offset between spawned objects.",
    "axis: Which axis to spawn the row of objects on.",
    "prefab: The prefab to spawn.",
    "rotation: A rotation to be applied to the spawned objects.",
    "revertOnStop: Should this Action revert to the state it was in before it ran when it stops?",
    "startState: If spawning an object with a State Machine attached, the name of the initial state.",
    "storeIn: An optional value to save the spawned GameObjects to.")]
  public class SpawnRowAction : CATAction
  {
    [Tooltip("The position(s) to spawn the objects.")]
    public CATargetPosition target;

    [Tooltip("The object the spawned objects should be parented to.")]
    public CATarget parent;

    [Tooltip("How many objects should be spawned in the row.")]
    public IntegerValue count;

    [Tooltip("The offset between spawned objects.")]
    public FloatValue spacing;

    [Tooltip("Which axis to spawn the row of objects on.")]
    public Axis axis;

    [Tooltip("The prefab to spawn.")]
    public GameObjectValue prefab;

    [Tooltip("A rotation to be applied to the spawned objects.")]
    public Vector3Value rotation;

    [Tooltip("Should this Action revert to the state it was in before it ran when it stops?.")]
    public bool revertOnStop;

    [Tooltip("If spawning an object with a State Machine attatched, the name of the initial state.")]
    public StringValue startState;

    [Tooltip("An optional value to save the spawned GameObjects to.")]
    public GameObjectListValue storeIn = new GameObjectListValue(CATargetType.None);

    private List<GameObject> spawn;

    public override bool IsContinuous
    {
      get { return revertOnStop; }
    }

    public override bool IsInstant
    {
      get { return !revertOnStop; }
    }

    public override Deferred Run(CATContext context)
    {
      if (IsRunning)
      {
        return base.Run(context);
      }

      Deferred result = base.Run(context);

      spawn = new List<GameObject>();
      if (prefab.GetValue(context) == null)
      {
        if (!revertOnStop)
        {
          Stop();
        }
        return result;
      }

      target.WithPositions(context, position =>
      {
        // Only the chosen axis gets the spacing. For example, axis Y with spacing 2, starting at
        // (0,0,0) with count 3, places instances at (0,0,0), (0,2,0) and (0,4,0).
        Vector3 delta = new Vector3();
        switch (axis)
        {
          case Axis.X:
            delta.x = spacing.GetValue(context);
            break;
          case Axis.Y:
            delta.y = spacing.GetValue(context);
            break;
          case Axis.Z:
            delta.z = spacing.GetValue(context);
            break;
        }

        // The count is read for each position. A count of zero or less spawns nothing there.
        int objectCount = count.GetValue(context);
        for (int i = 0; i < objectCount; ++i)
        {
          // Every instance first spawns in world space at the current row position with the given
          // rotation.
          GameObject instance = Instantiate(prefab.GetValue(context), position, Quaternion.Euler(rotation.GetValue(context)));
          spawn.Add(instance);

          // Each instance is reparented after being spawned in world space, and keeps its
          // position under the first parent.
          var parents = parent.GetTargets(context);
          if (parents.Count > 0)
          {
            // After parenting, localRotation reapplies the rotation relative to the parent instead
            // of to world space.
            instance.transform.parent = parents[0].transform;
            instance.transform.localRotation = Quaternion.Euler(rotation.GetValue(context));
          }

          if (!string.IsNullOrEmpty(startState.GetValue(context)))
          {
            StateMachine machine = instance.GetComponent<StateMachine>();
            if (machine != null)
            {
              machine.InitialState.value = startState.GetValue(context);
            }
          }

          // Advances along the row.
          position += delta;
        }
      });

      // This is done once after all positions, so storeIn receives the instances from every row.
      // With no prefab it is skipped, because Run has already returned.
      storeIn.SetValue(context, spawn);

      if (!revertOnStop)
      {
        Stop();
      }

      return result;
    }

    public override bool Stop()
    {
      if (!IsRunning)
      {
        return false;
      }

      if (revertOnStop)
      {
        for (int i = 0; i < spawn.Count; ++i)
        {
          Destroy(spawn[i]);
        }
      }
      spawn = null;

      return base.Stop();
    }

    public override List<ValidationResult> Validate()
    {
      List<ValidationResult> results = base.Validate();

      results.AddRange(ValidateField("target"));
      results.AddRange(ValidateField("parent"));
      results.AddRange(ValidateField("count"));
      results.AddRange(ValidateField("spacing"));
      results.AddRange(ValidateField("rotation"));
      results.AddRange(ValidateField("startState"));
      results.AddRange(ValidateField("storeIn"));

      if (!prefab.IsReference && prefab.value == null)
      {
        results.Add(ValidationResult.Warning(this, "prefab", "No prefab is set to spawn, nothing will happen."));
      }

      // Only a literal count is checked here. A count below 1 means the inner loop never runs.
      if (!count.IsReference && count.value < 1)
      {
        results.Add(ValidationResult.Warning(this, "count", "Spawn count is less than 1, so nothing will happen."));
      }

      return results;
    }
  }
}
