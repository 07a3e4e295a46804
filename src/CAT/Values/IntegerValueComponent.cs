using UnityEngine;
using System.Collections.Generic;

namespace EldeVia.CAT.Values {
	/** Values of this type can be placed on actions and work torwards transforming CAT events according to their data Types. **/
	[CATegory("Generic")]
	public class IntegerValueComponent : CATGenericValueComponent<int>
	{
		public List<EldeVia.CAT.Values.IntegerOperation> operations;
		private bool subscribed = false;

        public override int GetValue(CATContext context)
        {
			// Same pattern as the float version: operations apply in list order here and are
			// undone in reverse in SetValue.
			int val = base.GetValue(context);
			for (int i = 0; i < operations.Count; i++)
			{
				val = operations[i].Apply(context, val);
			}
			// Listeners are attached only on the first GetValue and only once, so modifier changes
			// notify nothing until the value has been read.
			if (!subscribed)
			{
				for (int i = 0; i < operations.Count; i++)
				{
					operations[i].Subscribe(context, (evt)=>{
						if (valueHolder != null)
						{
							// The fired value goes through GetValue again, so it reflects the
							// modified result rather than the stored base.
							valueHolder.FireEvent(nameSpaceName, GetValue(context));
							valueHolder.FireEvent("ValueChanged", nameSpaceName);
							valueHolder.QueueSave();

							// At storage levels other than None the StateMachine on the holder is
							// also queued to save.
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

        public override void SetValue(CATContext context, int val)
        {
			if (operations.Count > 0)
			{
				for (int i = operations.Count - 1; i >= 0; i--)
				{
					val = operations[i].Remove(context, val);
				}
			}
			base.SetValue(context, val);
        }
    }
}
