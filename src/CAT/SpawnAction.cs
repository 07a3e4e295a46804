/*
 * Action that instantiates a prefab at each position the target yields. Each instance can be
 * parented, rotated, renamed, given a starting state for its state machine, and stored in a value.
 * With revertOnStop false the action is instant: Run spawns and immediately calls Stop, which
 * keeps the instances. With revertOnStop true it stays running, and Stop destroys every instance
 * it spawned. The spawn list is created in Run and cleared in Stop, so Stop only does its work
 * after a Run.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
  [CATegory("Action/Objects")]
  [CATDescription("Spawns an object.",
    "target: The position(s) to spawn the objects.",
    "parent: The object the spawned objects should be parented to.",
    "prefab: The prefab to spawn.",
    "setTransforms: If true, the prefab will spawn at the target position and will use the selected rotation. Otherwise, will use values set in the prefab.",
    "rotation: A rotation to be applied to the spawned objects.",
    "newName: If not null or empty, the instance will be renamed to this.",
    "revertOnStop: Should this Action revert to the state it was in before it ran when it stops?",
    "startState: If spawning an object with a State Machine attached, the name of the initial state.",
    "setTo: The value to set the spawned GameObject to.")]
  public class SpawnAction : CATAction
  {
    [Tooltip("The position(s) to spawn the objects.")]
    public CATargetPosition target;

    [Tooltip("The object the spawned objects should be parented to.")]
    public CATarget parent;

    [Tooltip("The prefab to spawn.")]
    public GameObjectValue prefab;

    [Tooltip("Should the prefab's position and rotation be changed?")]
    public BoolValue setTransforms = new BoolValue(true);

    [Tooltip("A rotation to be applied to the spawned objects.")]
    public Vector3Value rotation;

    [Tooltip("Rename the instance. Useful if it must be targeted by name.")]
    public StringValue newName;

    [Tooltip("Should this Action revert to the state it was in before it ran when it stops?")]
    public bool revertOnStop;

    [Tooltip("If spawning an object with a State Machine attatched, the name of the initial state.")]
    public StringValue startState;

    [Tooltip("The value to set the spawned GameObject to. Either GameObject or GameObjectList")]
    public ValueReference storeIn = new ValueReference() { target = new CATarget(CATargetType.None) };

    /// <summary>
    /// Every instance spawned by the current run, kept so that Stop can destroy them when
    /// revertOnStop is set.
    /// </summary>
    private List<GameObject> spawn;

    /// <summary>
    /// This property and IsInstant both follow revertOnStop, so exactly one of them is true.
    /// </summary>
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
      // A second Run while already running only defers to the base and spawns nothing new.
      if (IsRunning)
      {
        return base.Run(context);
      }

      Deferred result = base.Run(context);

      spawn = new List<GameObject>();
      // With no prefab nothing spawns, but an instant action still stops so that it does not stay
      // running.
      if (prefab.GetValue(context) == null)
      {
        if (!revertOnStop)
        {
          Stop();
        }
        return result;
      }

      // These two values are resolved once per run and shared by all positions. The prefab,
      // rotation, parent and start state are read again for each position.
      bool cachedSetTransforms = setTransforms.GetValue(context);
      string cachedNewName = newName.GetValue(context);
      target.WithPositions(context, position =>
      {
        // Only the first parent target is used. When it resolves to nothing, the instance is not
        // parented.
        GameObject parentObject = parent.First(context);
        GameObject instance = null;

        // With a parent, the rotation is applied as a local value; the position stays the
        // target's own, whatever the parent.
        if (parentObject != null)
        {
          instance = Instantiate(prefab.GetValue(context), parentObject.transform, false);
          if (cachedSetTransforms)
          {
            instance.transform.position = position;
            instance.transform.localRotation = Quaternion.Euler(rotation.GetValue(context));
          }
        }
        else if (cachedSetTransforms)
        {
          // Without a parent, setTransforms places the instance directly in world space at the
          // position and rotation.
          instance = Instantiate(prefab.GetValue(context), position, Quaternion.Euler(rotation.GetValue(context)));
        }
        else
        {
          // With setTransforms false and no parent, the instance keeps the position and rotation
          // stored in the prefab.
          instance = Instantiate(prefab.GetValue(context));
        }
        if (instance != null)
        {
          spawn.Add(instance);

          if (string.IsNullOrEmpty(cachedNewName))
          {
            // Unity appends "(Clone)" to instantiated names, and removing it restores the prefab's
            // name, so "Crate(Clone)" becomes "Crate".
            instance.name = instance.name.Replace("(Clone)", string.Empty);
          }
          else
          {
            instance.name = cachedNewName;
          }

          // storeIn may hold nothing, a single object or a list. When null, the instance is stored
          // directly. A GameObject value is overwritten, so the last spawn wins. A GameObject list
          // gets each instance appended, and any other type logs a warning.
          ICATValue value = storeIn.GetValue(context);
          ICATValue<GameObject> objectValue = value as ICATValue<GameObject>;
          if (value == null)
          {
            storeIn.SetValue(context, instance);
          }
          else if (objectValue != null)
          {
            objectValue.SetValue(context, instance);
          }
          else
          {
            ICATValue<List<GameObject>> objectListValue = value as ICATValue<List<GameObject>>;
            if (objectListValue != null)
            {
              // Appends to the list that already exists, so instances from earlier runs stay in
              // it.
              objectListValue.GetValue(context).Add(instance);
            }
            else if (value != null)
            {
              Debug.LogWarning("storeIn must point to a GameObjectValue or GameObjectListValue, not " + value.GetType().Name, this.gameObject);
            }
          }

          if (!string.IsNullOrEmpty(startState.GetValue(context)))
          {
            // Instances without a StateMachine ignore startState.
            StateMachine machine = instance.GetComponent<StateMachine>();
            if (machine != null)
            {
              machine.InitialState.value = startState.GetValue(context);
            }
          }
        }
      });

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

      // Only a reverting action destroys its instances. Otherwise they outlive the action and only
      // the list is dropped.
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
      results.AddRange(ValidateField("rotation"));
      results.AddRange(ValidateField("startState"));
      results.AddRange(ValidateField("storeIn"));

      if (!prefab.IsReference && prefab.value == null)
      {
        results.Add(ValidationResult.Warning(this, "prefab", "No prefab is set to spawn, nothing will happen."));
      }

      if (target.type == CATargetType.None)
      {
        results.Add(ValidationResult.Warning(this, "target", "No target is set as spawn point; nothing will spawn.\nTo spawn at prefab's default position, use \"Owner\" and uncheck \"Set Transforms\"."));
      }

      return results;
    }
  }
}
