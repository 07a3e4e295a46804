/*
 * Describes one weighted spawn option: the prefabs to create, whether all of them or one picked at
 * random, and where to put them. Spawn instantiates the prefabs at the position's first point and
 * returns the new objects. Validate uses reflection to check the weight, items and position
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.RPG.InteractiveObjects
{
    [Serializable]
    public class SpawnEntry : IValidatable
    {
        public FloatValue weight;
        public SpawnType spawnType;
        public GameObjectListValue items;
        public CATargetPosition position;

        public List<GameObject> Spawn(CATContext context)
        {
            List<GameObject> spawns = new List<GameObject>();
            List<GameObject> itemslist = items.GetValue(context);

            switch (spawnType)
            {
                case SpawnType.All:
                    for (int i = 0; i < itemslist.Count; i++)
                    {
                        GameObject go = GameObject.Instantiate(itemslist[i], position.FirstPosition(context), new Quaternion());
                        // Instantiate appends "(Clone)" to the new object's name; copying the
                        // prefab's name removes it.
                        go.name = itemslist[i].name;
                        spawns.Add(go);
                    }
                    break;
                case SpawnType.Random:
                    // The int overload of Random.Range excludes its maximum, so idx falls in 0 to
                    // Count - 1; with an empty list it returns 0 and the index throws.
                    int idx = UnityEngine.Random.Range(0, itemslist.Count);
                    GameObject newItem = GameObject.Instantiate(itemslist[idx]);
                    newItem.name = itemslist[idx].name;
                    spawns.Add(newItem);
                    newItem.transform.position = position.FirstPosition(context);
                    break;
            }

            return spawns;
        }

        /// <summary>
        /// Relabels each result with the field name and clears its component.
        /// </summary>
        protected List<ValidationResult> ValidateField(string fieldName, IValidatable value)
        {
            var errors = value.Validate();
            for (int i = 0; i < errors.Count; i++)
            {
                errors[i].component = null;
                errors[i].name = fieldName;
            }
            return errors;
        }

        protected List<ValidationResult> ValidateField(string fieldName)
        {
            // A missing or null field yields no results, while a field that is not IValidatable
            // throws.
            System.Reflection.FieldInfo info = this.GetType().GetField(fieldName);
            if (info == null)
                return new List<ValidationResult>();

            object val = info.GetValue(this);
            if (val == null)
                return new List<ValidationResult>();

            IValidatable vField = val as IValidatable;
            if (vField != null)
                return ValidateField(fieldName, vField);
            else
                throw new System.ArgumentException("Field '" + fieldName + "' is not IValidatable for '" + GetType().Name + "'");
        }

        /// <summary>
        /// spawnType is not checked.
        /// </summary>
        public List<ValidationResult> Validate()
        {
            List<ValidationResult> ret = new List<ValidationResult>();

            ret.AddRange(ValidateField("weight"));
            ret.AddRange(ValidateField("items"));
            ret.AddRange(ValidateField("position"));

            return ret;
        }
    }
}
