using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.CAT.ObjectPooling
{
    /// <summary>
    /// Pulls one or more objects from a pool and reparents and rebinds them.
    /// </summary>
    [CATegory("Action/ObjectPooling")]
    [CATDescription("Pulls one or more objects from a pool and reparents and rebinds them.", 
        "poolName: The name of the pool to pull from.",
        "parent: The new parent for the object.",
        "bindingTarget: The new target to bind the object to.",
        "count: The number of objects to pull.",
        "storeIn: The value to store the new object(s) in.")]
    public class AcquireObjectFromPoolAction : CATRevertOnStopAction
    {
        /// <summary>
        /// The name of the pool to pull from.
        /// </summary>
        [Tooltip("The name of the pool to pull from.")]
        public StringValue poolName;

        /// <summary>
        /// The new parent for the object.
        /// </summary>
        [Tooltip("The new parent for the object.")]
        public CATarget parent;

        /// <summary>
        /// The new target to bind the object to.
        /// </summary>
        [Tooltip("The new target to bind the object to.")]
        public CATarget bindingTarget;

        /// <summary>
        /// The number of objects to pull.
        /// </summary>
        [Tooltip("The number of objects to pull.")]
        public IntegerValue count = new IntegerValue(1);

        /// <summary>
        /// The value to store the new object(s) in.
        /// </summary>
        [Tooltip("The value to store the new object(s) in.")]
        public ValueReference storeIn;

        private List<GameObject> items = new List<GameObject>();
        private CATContext cachedContext;

        protected override void DoAction(CATContext context)
        {
            Conductor conductor = Conductor.GetConductor();

            // Without a conductor there is no pool service, so the action only logs a warning and
            // acquires nothing.
            if (conductor == null)
            {
                Debug.LogWarning("Conductor was not found while trying to Acquire Object From Pool.", gameObject);
                return;
            }
            
            IObjectPoolService service = conductor.GetLocalServiceByInterface<IObjectPoolService>();
            // If the parent resolves to nothing, a null transform is passed to Acquire.
            GameObject parentObject = this.parent.First(context);
            Transform parentTransform = null;
            if (parentObject != null)
            {
                parentTransform = parentObject.transform;
            }

            // Revert has no context of its own, so the context is kept here to resolve the pool
            // name the same way DoAction did.
            cachedContext = context;
            // Count is read once before the loop. A value of zero or less acquires nothing and
            // leaves storeIn unchanged.
            int numToCreate = count.GetValue(context);
            for (int i = 0; i < numToCreate; i++)
            {
                // The binding target is resolved on every pass and wrapped in a child context, so
                // each object is bound through that child context. Every object acquired is kept
                // so that Revert gives them all back.
                GameObject item = service.Acquire(poolName.GetValue(context), parentTransform, new CATContext(context, bindingTarget.First(context)));
                items.Add(item);

                // handle lists and regular references - if the reference is a list the new object is appended to it.
                if (storeIn.GetValue(context) is ICATValue<List<GameObject>>)
                {
                    List<GameObject> list = storeIn.GetValue<List<GameObject>>(context);

                    // Make sure there is at least an empty list, so we don't get nullrefexceptions for outputting it.
                    if (list == null)
                    {
                        list = new List<GameObject>();
                    }

                    list.Add(item);
                    // The list is written back so that a null list in storeIn is replaced by the
                    // new one.
                    storeIn.SetValue(context, list);
                }
                else
                {
                    storeIn.SetValue(context, item);
                }
            }
        }

        protected override void Cleanup()
        {
            base.Cleanup();
            items.Clear();
            cachedContext = null;
        }

        protected override void Revert()
        {
            Conductor conductor = Conductor.GetConductor();

            if (conductor == null)
            {
                Debug.LogWarning("Conductor was not found while trying to Acquire Object From Pool.", gameObject);
                return;
            }
            
            IObjectPoolService service = conductor.GetLocalServiceByInterface<IObjectPoolService>();
            // This relies on the context cached in DoAction. Cleanup clears that context, along
            // with the items.
            foreach (GameObject item in items)
            {
                service.Return(poolName.GetValue(cachedContext), item);
            }
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> retVal = base.Validate();
            retVal.AddRange(ValidateField(nameof(poolName)));
            retVal.AddRange(ValidateField(nameof(parent)));
            retVal.AddRange(ValidateField(nameof(bindingTarget)));
            retVal.AddRange(ValidateField(nameof(count)));
            retVal.AddRange(ValidateField(nameof(storeIn)));
            
            // Only literal values are checked here. Counts and pool names that come from
            // references are only known at runtime.
            if (!count.IsReference && count.value <= 0)
            {
                retVal.Add(ValidationResult.Error(this, nameof(count), "Count must be greater than 0."));
            }

            if (!poolName.IsReference && string.IsNullOrEmpty(poolName.value))
            {
                retVal.Add(ValidationResult.Error(this, nameof(poolName), "Pool Name must be set."));
            }
            
            return retVal;
        }
    }
}
