/*
 * Makes every running SpawnCampBehavior on each target or its children spawn at once. Inactive
 * children are included because GetComponentsInChildren receives true, and spawn camps that are
 * not running are skipped.
 */
using System;
using EldeVia.CAT;
using EldeVia.CAT.Extensions;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.RPG.InteractiveObjects
{
	[CATegory("Action/RPG/Interactive Objects")]
	public class TriggerSpawnCampAction : CATInstantAction
	{
		public CATarget target;

		protected override void DoAction(CATContext context)
		{
			target.WithTargets(context, delegate(GameObject obj)
			{
				SpawnCampBehavior[] componentsInChildren = obj.GetComponentsInChildren<SpawnCampBehavior>(true);
				foreach (SpawnCampBehavior val in componentsInChildren)
				{
					if (val.IsRunning)
					{
						val.Spawn(context);
					}
				}
			});
		}
	}
}
