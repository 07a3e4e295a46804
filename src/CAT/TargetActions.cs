/*
 * Actions that build and read lists of GameObjects used as targets. AddTargetToListAction appends
 * resolved targets to a stored list. GetTargetsFromListAction and SetTargetsAction both run their
 * child actions in a new CATContext built from the current one with its targets replaced, either
 * by a slice or random sample of a list or by a freshly resolved CATarget. Removal in
 * GetTargetsFromListAction works on the list read from the context, and it happens before the
 * children run.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	[CATegory("Action/Target Management")]
	[CATDescription("Adds the targeted GameObject to a list.",
		"list: The list the GameObject will be added to",
		"target: The GameObject to add to the list.",
		"allowDuplicates: Should a GameObject have the ability to be added to the list more than once?")]
	public class AddTargetToListAction : CATInstantAction
	{
		[Tooltip("The GameObject to add to the list.")]
		public CATarget target;
		[Tooltip("The list the GameObject will be added to")]
		public GameObjectListValue list = new GameObjectListValue(CATargetType.Owner);
		[Tooltip("Should a GameObject have the ability to be added to the list more than once?")]
		public bool allowDuplicates = true;

		protected override void DoAction(CATContext context)
		{
			List<GameObject> tempList = list.GetValue(context);

			// A list that does not exist yet is created and stored back, so the additions below
			// land in the stored list.
			if (tempList == null)
			{
				tempList = new List<GameObject>();
				list.SetValue(context, tempList);
			}

			target.WithTargets(context, (GameObject obj) => {
			    if (allowDuplicates || !tempList.Contains(obj))
			    {
				    tempList.Add(obj);
			    }
			});

			// Called once after all targets are added, not once per object.
			list.MarkChanged(context);
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> results = base.Validate();
			if (list == null) { return results; } // it's almost certainly managed by InitializedFields. Don't want to error out.
			results.AddRange(ValidateField("list", list));
			results.AddRange(ValidateField("target", target));
			if (!list.IsReference)
			{
				results.Add(ValidationResult.Warning(this, "list", "No list is specified, so nothing will happen."));
			}
			if (target.type == CATargetType.None)
			{
				results.Add(ValidationResult.Warning(this, "target", "No target is specified, so nothing will happen."));
			}
			return results;
		}
	}

	[CATegory("Action/Target Management")]
	[CATDescription("Returns a List of Targets from a GameObject List.",
		"list: The List of GameObjects to pull from.",
		"all: Should all GameObjects in the list be pulled?",
		"start: The first index to pull a GameObject from.",
		"end: The last index to pull a GameObject from.",
		"remove: Should the pulled GameObjects be removed from the original list?",
		"random: Select targets at random from the range.",
		"count: Number of targets to select if random or useCount is set.",
		"useCount: Whether to use the count instead of end.")]
	public class GetTargetsFromListAction : ActionList
	{
		[Tooltip("The List of GameObjects to pull from.")]
		public GameObjectListValue list;
		[Tooltip("Should all GameObjects in the list be pulled?")]
		public BoolValue all;
		[Tooltip("The first index to pull a GameObject from.")]
		public IntegerValue start = new IntegerValue(0);
		[Tooltip("The last index to pull a GameObject from.")]
		public IntegerValue end = new IntegerValue(1);
		[Tooltip("Should the pulled GameObjects be removed from the original list?")]
		public BoolValue remove;
		[Tooltip("Select targets at random from the range.")]
		public BoolValue random;
		[Tooltip("Whether to use the count instead of end.")]
		public BoolValue useCount;
		[Tooltip("Number of random targets to select if random is set.")]
		public IntegerValue count;

		public override Deferred Run(CATContext context)
		{
			// The child context is built from the current one so that only its targets differ.
			CATContext subContext = new CATContext(context);
			subContext.targets = list.GetValue(context);

			if (all.GetValue(context))
			{
				if (random.GetValue(context))
				{
					// Sampling removes each picked entry only when remove is set; otherwise the
					// same object can be picked more than once. It ends early once the list is empty.
					List<GameObject> randomTargets = new List<GameObject>();
					int randomCount = count.GetValue(context);
					for (int i = 0; i < randomCount && subContext.targets.Count > 0; i++)
					{
						int randomIndex = Random.Range(0, subContext.targets.Count);
						randomTargets.Add(subContext.targets[randomIndex]);
						if (remove.GetValue(context))
						{
							subContext.targets.RemoveAt(randomIndex);
						}
					}
					// The children see only the sampled objects.
					subContext.targets = randomTargets;
					return base.Run(subContext);
				}
				else
				{
					// With remove, the stored list is replaced by an empty one, while the children
					// still get the entries read above.
					if (remove.GetValue(context))
					{
						list.SetValue(context, new List<GameObject>());
					}
					return base.Run(subContext);
				}
			}
			else
			{
				List<GameObject> targets = new List<GameObject>();
				int startValue = start.GetValue(context);
				int endValue = end.GetValue(context);
				// With useCount, end becomes start plus count: start 1 and count 3 give end 4,
				// which takes indices 1 to 3.
				if (useCount.GetValue(context))
				{
					endValue = startValue + count.GetValue(context);
				}
				// An out-of-range start is pulled back to the last index: with 5 entries, start 7
				// becomes 4.
				if (startValue >= subContext.targets.Count)
				{
					startValue = subContext.targets.Count - 1;
				}
				// End is exclusive and is capped at the list size, so with 5 entries an end of 9
				// becomes 5.
				if (endValue > subContext.targets.Count)
				{
					endValue = subContext.targets.Count;
				}
				// An empty list runs the children with no targets, before the negative-index steps
				// below.
				if (subContext.targets.Count == 0)
				{
					return (base.Run(subContext));
				}
				// Negative values count back from the end: with 5 entries, start -2 becomes 3, so
				// an end of 5 takes indices 3 and 4.
				while (startValue < 0) { startValue = subContext.targets.Count + startValue; }
				while (endValue < 0) { endValue = subContext.targets.Count + endValue; }
				for (int i = startValue; i < endValue; i++)
				{
					// Skips any index that is still outside the list after the adjustments above.
					if (i < subContext.targets.Count && i >= 0)
					{
						targets.Add(subContext.targets[i]);
					}
				}
				if (random.GetValue(context))
				{
					List<GameObject> randomTargets = new List<GameObject>();
					int randomCount = count.GetValue(context);
					// Without remove, the same object can be picked more than once.
					for (int i = 0; i < randomCount && startValue < endValue; i++)
					{
						// Drawn within the adjusted range, which loses its last index with each
						// removal; the draws end once the range is empty.
						int randomIndex = Random.Range(startValue, endValue);
						randomTargets.Add(subContext.targets[randomIndex]);
						if (remove.GetValue(context))
						{
							subContext.targets.RemoveAt(randomIndex);
							endValue--;
						}
					}
					subContext.targets = randomTargets;
				}
				else
				{
					if (remove.GetValue(context))
					{
						// Removes the adjusted range that was taken above.
						subContext.targets.RemoveRange(startValue, targets.Count);
					}
					// Children see only the contiguous slice gathered above.
					subContext.targets = targets;
				}
				return base.Run(subContext);
			}
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> results = base.Validate();

			results.AddRange(ValidateField("list"));
			results.AddRange(ValidateField("all"));
			results.AddRange(ValidateField("start"));
			results.AddRange(ValidateField("end"));
			results.AddRange(ValidateField("remove"));
			// These checks apply only to values that are not references; a referenced value is
			// resolved at run time.
			if (!start.IsReference && start.value < 0)
			{
				results.Add(ValidationResult.Error(this, "start", "Start Value cannot be less than the List's starting index."));
			}
			// End may equal the list size, since it is exclusive.
			if (!end.IsReference && !list.IsReference && end.value > list.value.Count)
			{
				results.Add(ValidationResult.Error(this, "end", "End Value cannot be greater than the List's size."));
			}
			if (!start.IsReference && !end.IsReference && end.value < start.value)
			{
				results.Add(ValidationResult.Error(this, "start", "Start cannot be less than End."));
				results.Add(ValidationResult.Error(this, "end", "Start cannot be less than End."));
			}
			if (!list.IsReference && list.value.Count == 0)
			{
				results.Add(ValidationResult.Error(this, "list", "The List is empty, nothing will happen."));
			}
			return results;
		}
	}

	[CATegory("Action/Target Management")]
	[CATDescription("Sets the new target(s) to a list of Actions and runs the Actions.",
		"newTargets: The new targets to set.")]
	public class SetTargetsAction : ActionList
	{
		[Tooltip("The new targets to set.")]
		public CATarget newTargets;

		public override Deferred Run(CATContext context)
		{
			CATContext subContext = new CATContext(context);
			
			// Targets are resolved with the current context, then handed to the children in place
			// of the current targets.
			subContext.targets = newTargets.GetTargets(context);
			
			return base.Run(subContext);
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> results = base.Validate();
			
			results.AddRange(ValidateField("newTargets"));
			if (newTargets.type == CATargetType.None)
			{
				// With no target type the children would run with no resolved targets.
				results.Add(ValidationResult.Warning(this, "newTargets", "No new targets are specified, nothing will happen."));
			}
			
			return results;
		}
	}
}
