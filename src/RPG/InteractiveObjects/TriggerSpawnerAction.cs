/*
 * Makes every running SpawnerBehavior on each target or its children spawn once. The default
 * GetComponentsInChildren call leaves out inactive children, and spawners that are not running are
 * ignored.
 */
using System;
using EldeVia.CAT;
using EldeVia.CAT.Extensions;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.RPG.InteractiveObjects
{
	[CATegory("Action/RPG/Interactive Objects")]
	public class TriggerSpawnerAction : CATInstantAction
	{
		public CATarget target;

		protected override void DoAction(CATContext context)
		{
			target.WithTargets(context, delegate(GameObject obj)
			{
				SpawnerBehavior[] componentsInChildren = obj.GetComponentsInChildren<SpawnerBehavior>();
				foreach (SpawnerBehavior val in componentsInChildren)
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
