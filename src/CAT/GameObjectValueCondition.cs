/*
 * Tests one GameObject from the context against the set of objects a CATarget resolves to, and on
 * a pass adds the tested object to newTargets. Equal and NotEqual treat the set as a single
 * object, so they require exactly one resolved target. In and NotIn scan the whole set with a
 * linear search. Every failing branch returns false without touching newTargets, and Validate
 * warns when compareTo selects nothing for any comparison other than IsNull.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    [CATegory("Condition/Values")]
    [CATDescription(
        "True if the target value fulfils the comparison type of the comparison value.",
        "target: The target GameObject to compare.",
        "comparison: The type of comparison to make.",
        "compareTo: The value the target should be compared against."
        )]
    public class GameObjectValueCondition : CATCondition
    {
        [Tooltip("The target GameObject to compare.")]
        public GameObjectValue target = new GameObjectValue(CATargetType.Owner);

        [Tooltip("The type of comparison to make.")]
        public ObjectComparisonType comparison;

        [Tooltip("The value the target should be compared against.")]
        public CATarget compareTo;

        protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
        {
            GameObject targetObject = target.GetValue(context);

            // Resolved before the switch for every comparison type, including IsNull, which
            // ignores it.
            List<GameObject> comparisonTargets = compareTo.GetTargets(context);

            switch (comparison)
            {
                case ObjectComparisonType.Equal:
                    // Fails when compareTo yields zero or several objects, even if the target is
                    // among them; In handles that case.
                    if (comparisonTargets.Count != 1 || comparisonTargets[0] != targetObject)
                    {
                        return Deferred.Succeed(false);
                    }
                    newTargets.Add(targetObject);
                    return Deferred.Succeed(true);
                case ObjectComparisonType.In:
                    bool inList = false;
                    for (int i = 0; i < comparisonTargets.Count; i++)
                    {
                        if (targetObject == comparisonTargets[i])
                        {
                            inList = true;
                            break;
                        }
                    }

                    if (!inList)
                    {
                        return Deferred.Succeed(false);
                    }
                    newTargets.Add(targetObject);
                    return Deferred.Succeed(true);
                // On a pass the object added to newTargets is null.
                case ObjectComparisonType.IsNull:
                    if (targetObject != null)
                    {
                        return Deferred.Succeed(false);
                    }
                    newTargets.Add(targetObject);
                    return Deferred.Succeed(true);
                // Passes whenever the set is not exactly the target alone, so an empty set, or a
                // set of two that includes the target, both count as not equal.
                case ObjectComparisonType.NotEqual:
                    if (comparisonTargets.Count == 1 && comparisonTargets[0] == targetObject)
                    {
                        break;
                    }
                    newTargets.Add(targetObject);
                    return Deferred.Succeed(true);
                // An empty set always passes NotIn.
                case ObjectComparisonType.NotIn:
                    bool listContains = false;
                    for (int i = 0; i < comparisonTargets.Count; i++)
                    {
                        if (targetObject == comparisonTargets[i])
                        {
                            listContains = true;
                            break;
                        }
                    }

                    if (listContains)
                    {
                        break;
                    }
                    newTargets.Add(targetObject);
                    return Deferred.Succeed(true);
            }

            // Reached by the NotEqual and NotIn failures through break, and by any comparison
            // value without a case.
            return Deferred.Succeed(false);
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> errors = base.Validate();

            errors.AddRange(ValidateField("target"));
            errors.AddRange(ValidateField("compareTo"));

            if (comparison != ObjectComparisonType.IsNull && compareTo.type == CATargetType.None)
            {
                errors.Add(ValidationResult.Warning(this, "compareTo", "No target is specified, so nothing will happen."));
            }

            return errors;
        }
    }
}
