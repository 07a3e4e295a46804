using UnityEngine;
using System.Collections.Generic;

namespace EldeVia.CAT.Values {
	/** Values of this type can be placed on actions and work torwards transforming CAT events according to their data Types. **/
	[CATegory("Generic")]
	public class FloatValueComponent : CATGenericValueComponent<float>
	{
		public List<EldeVia.CAT.Values.FloatOperation> operations;
		private bool subscribed = false;

        public override float GetValue(CATContext context)
        {
			float val = base.GetValue(context);
			// Operations run in list order; SetValue undoes them in reverse so a set followed by a
			// get returns the same number.
			for (int i = 0; i < operations.Count; i++)
			{
				val = operations[i].Apply(context, val);
			}
			// Subscription is made lazily, only on the first GetValue, and only once per
			// component, so operations added later get no listener.
			if (!subscribed)
			{
				for (int i = 0; i < operations.Count; i++)
				{
					operations[i].Subscribe(context, (evt) => {
						if (valueHolder != null)
						{
							// Listeners receive the value re-read through GetValue, so it already
							// includes every operation.
							valueHolder.FireEvent(nameSpaceName, GetValue(context));
							valueHolder.FireEvent("ValueChanged", nameSpaceName);
							valueHolder.QueueSave();

							// At any storage level other than None, the owning StateMachine is
							// saved as well.
							if (valueHolder.storageLevel != Storage.StorageLevel.None)
							{
								StateMachine machine = valueHolder.GetComponent<StateMachine>();
								if (machine != null) machine.QueueSave();
							}
						}
					});
				}

				subscribed = true;
			}
			return val;
        }

        public override void SetValue(CATContext context, float val)
        {
			if (operations.Count > 0)
			{
				// Example with Add 2 then Multiply 3: a stored 4 reads as (4+2)*3 = 18; setting 18
				// gives 18/3 = 6, then 6-2 = 4.
				for (int i = operations.Count - 1; i >= 0; i--)
				{
					val = operations[i].Remove(context, val);
				}
			}
			base.SetValue(context, val);
        }

        public override void SetState(Storage.IStorageService service, Dictionary<string, object> state)
        {
			// Convert.ToSingle accepts whatever numeric or string form the storage service
			// returned, not only a boxed float.
			value = System.Convert.ToSingle(state["value"]);
        }
    }
}
