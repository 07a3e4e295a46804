/*
 * Marks each target GameObject so it survives scene loads. With singleton on, a static list
 * records the kept objects, and a later target whose name matches a kept object that still exists
 * is destroyed instead of kept. Validate warns when no target type is set.
 */
using System;
using UnityEngine;
using EldeVia.CAT.Values;
using System.Collections.Generic;
using Component = UnityEngine.Component;

namespace EldeVia.CAT
{
	[CATegory("Action/Scenes")]
	[CATDescription("Sets a GameObject to not be destroyed on a scene change.",
		"target: The object(s) to not destroy on load.",
		"singleton: Make this object a singleton (only allow one object with this name)")]
	public class DontDestroyOnLoadAction : CATInstantAction
	{
		[Tooltip("The object(s) to not destroy on load.")]
		public CATarget target;
		[Tooltip("Make this object a singleton (only allow one object with this name)")]
		public BoolValue singleton;

		/// <summary>
		/// Static, so it is shared by every instance of this action and lasts across scenes.
		/// Entries are never removed; a destroyed entry compares equal to null and is skipped by
		/// the name check.
		/// </summary>
		public static List<GameObject> singletons = new List<GameObject>();

		protected override void DoAction(CATContext context)
		{
			target.WithTargets(context, (obj) =>
			{
				if (singleton.GetValue(context))
				{
					for (int i = 0; i < singletons.Count; i++)
					{
						// This object is already kept, so nothing is done and it is not added to
						// the list twice.
						if (singletons[i] == obj)
							return;
						// For example, a "Player" kept from the first scene stays, and the new
						// "Player" created when that scene loads again is destroyed.
						if (singletons[i] != null && singletons[i].name == obj.name)
						{
							Destroy(obj);
							return;
						}
					}
					DontDestroyOnLoad(obj);
					singletons.Add(obj);
				} else
				{
					DontDestroyOnLoad(obj);
				}
			});
		}

		public override List<ValidationResult> Validate()
		{
			var results = base.Validate();
			results.AddRange(ValidateField("target", target));
			if (this.target.type == CATargetType.None)
				results.Add(ValidationResult.Warning(this, "target", "No target is specified, so nothing will happen."));
			return results;
		}
	}
}
