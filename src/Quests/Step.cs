using System;
using UnityEngine;
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.Storage;

namespace EldeVia.Quests
{
	/// <summary>
	/// A Step is a specific instance of a StageStep that has been activated and is trackable. Configures its children to
	/// interface with those of the StageStep.
	/// </summary>
	[CATAllowChildActionTypes(CATActionType.Stop | CATActionType.Complete)]
	[CATegory("Quests")]
	public class Step : CATEventManager, IQuestPart
	{
		/// <summary>
		/// Name of this Step.
		/// </summary>
		public LocalizedValue stepName;
		/// <summary>
		/// Name of this Step.
		/// </summary>
		public string Name
		{
			get
			{
				return stepName.GetLocalizedString();
			}
		}

		/// <summary>
		/// Description of this Step.
		/// </summary>
		public LocalizedValue description;
		/// <summary>
		/// Description of this Step.
		/// </summary>
		public string Description
		{
			get
			{
				return description.GetLocalizedString();
			}
		}

		/// <summary>
		/// IF set to True, this Step is not necessary for the Quest and does not need to be complete in order for the
		/// parent Stage or Quest to be considered completed.
		/// </summary>
		public BoolValue isOptional;
		/// <summary>
		/// If set to False, this Step should be displayed in the UI for quest tracking.
		/// </summary>
		public bool hideInUI;

		/// <summary>
		/// How many times this Step's CompleteTriggers need to fire before the Step can advance.
		/// </summary>
		public IntegerValue count;
		/// <summary>
		/// Current Status of this step.
		/// </summary>
		private QuestStatus status;
		/// <summary>
		/// Current status of this Step.
		/// </summary>
		public QuestStatus Status
		{
			get
			{
				return status;
			}
			set
			{
				// Setting the same status again is a no-op, so no events fire and no actions
				// rerun.
				if (status == value) return;

				QuestStatus old = status;
				status = value;
				// While loading saved state the field changes silently; no events, actions or
				// triggers run.
				if (initializing) return;

				// Listeners see the new status before any start, stop or complete actions run.
				FireEvent("Status", status);
				if (status == QuestStatus.Active)
				{
					// The count is resolved against the grandparent object (the quest) each time
					// the step becomes active, so a reference value is read at that moment.
					remain = count.GetValue(new CATContext(transform.parent.parent.gameObject));
					Activate();
				}
				else if (old == QuestStatus.Active)
				{
					List<CATAction> actionList = StartActions;
					for (int i = 0; i < actionList.Count; i++)
					{
						actionList[i].Stop();
					}
					actionList = StopActions;
					for (int i = 0; i < actionList.Count; i++)
					{
						actionList[i].Run(new CATContext(transform.parent.parent.gameObject));
					}
					List<CATrigger> triggerList = CompleteTriggers;
					for (int i = 0; i < triggerList.Count; i++)
					{
						triggerList[i].StopListening();
					}
				}

				// Complete actions and service events run only on the transition into Complete,
				// after the stop sequence above; only for this assignment, not again after a trigger
				// that fired as the step started has completed it.
				if (value == QuestStatus.Complete)
				{
					List<CATAction> actionList = CompleteActions;
					for (int i = 0; i < actionList.Count; i++)
					{
						actionList[i].Run(new CATContext(transform.parent.parent.gameObject));
					}

					// With no conductor or quest service the step still completes; only the
					// service notifications are skipped.
					Conductor conductor = Conductor.GetConductor();
					if (conductor != null)
					{
						IQuestService service = conductor.GetLocalServiceByInterface<IQuestService>();
						if (service != null)
						{
							service.FireEvent("QuestStepCompleted", this);
							service.FireEvent("QuestsChanged", this);
						}
					}
				}
			}
		}

		/// <summary>
		/// How many times this Step's CompleteTriggers need to fire before the Step can advance.
		/// </summary>
		private int remain;
		/// <summary>
		/// Variable to prevent state change events from firing while initializing Step to a previous state from load data.
		/// </summary>
		private bool initializing;

		/// <summary>
		/// Activate this Step, setting up its triggers/actions/state. Is automatically called when status transitions to Active.
		/// </summary>
		public void Activate()
		{
			List<CATAction> actionList = StartActions;
			for (int i = 0; i < actionList.Count; i++)
			{
				actionList[i].Run(new CATContext(transform.parent.parent.gameObject));
			}
			actionList = StopActions;
			for (int i = 0; i < actionList.Count; i++)
			{
				actionList[i].Stop();
			}

			List<CATrigger> triggerList = CompleteTriggers;
			for (int i = 0; i < triggerList.Count; i++)
			{
				// Each trigger gets a fresh empty target list in its context.
				triggerList[i].StartListening(new CATContext(transform.parent.parent.gameObject, new List<GameObject>()),
					delegate(CATrigger TriggerList, bool State, List<GameObject> SetTargets)
					{
						// Only a true firing counts; a trigger reporting false never decrements or
						// completes.
						if (!State) return;
						// Completion needs count firings (0 and 1 both complete on the first): with
						// count 2, firing 1 drops remain to 1 and firing 2 completes.
						if (remain <= 1)
						{
							Status = QuestStatus.Complete;
						}
						else
						{
							remain--;
						}
					});
			}
		}

		/// <summary>
		/// Returns a list of actions that should be run by this Step when it starts.
		/// </summary>
		protected List<CATAction> StartActions
		{
			get
			{
				// An action counts as a start action only if its type is exactly Run and its name
				// mentions neither stop nor complete, case-insensitive.
				return FilterChildren<CATAction>(delegate(CATAction action)
				{
					if (action.name.ToLower().Contains("stop")) return false;
					if (action.name.ToLower().Contains("complete")) return false;
					if (action.actionTypes != CATActionType.None) return false;
					return true;
				});
			}
		}

		/// <summary>
		/// Returns a list of actions that should be run by this Step when it stops.
		/// </summary>
		protected List<CATAction> StopActions
		{
			get
			{
				// Matched by type or by a name containing "stop"; an action whose name holds both
				// words appears in both stop and complete lists.
				return FilterChildren<CATAction>(delegate(CATAction action)
				{
					if (action.actionTypes == CATActionType.Stop) return true;
					if (action.name.ToLower().Contains("stop")) return true;
					return false;
				});
			}
		}

		/// <summary>
		/// Returns a list of actions that should be run by this Step when it completes.
		/// </summary>
		protected List<CATAction> CompleteActions
		{
			get
			{
				return FilterChildren<CATAction>(delegate(CATAction action)
				{
					if (action.actionTypes == CATActionType.Complete) return true;
					if (action.name.ToLower().Contains("complete")) return true;
					return false;
				});
			}
		}

		/// <summary>
		/// Returns a list of CATriggers that should be listened to by this Step to determine when it completes.
		/// </summary>
		protected List<CATrigger> CompleteTriggers
		{
			get
			{
				List<CATrigger> triggers = new List<CATrigger>();
				// Only direct children are scanned, and inactive trigger objects are skipped, so
				// disabling one removes it from completion.
				for (int i = 0; i < transform.childCount; i++)
				{
					CATrigger trigger = transform.GetChild(i).GetComponent<CATrigger>();
					if (trigger == null) continue;
					if (!trigger.gameObject.activeSelf) continue;
					triggers.Add(trigger);
				}

				return triggers;
			}
		}

		/// <summary>
		/// True if this Step has been completed.
		/// </summary>
		public bool IsCompleted
		{
			get
			{
				return status == QuestStatus.Complete;
			}
		}

		/// <summary>
		/// True if the Step is either Complete, or Inactive because its quest is Complete.
		/// </summary>
		public bool IsCompleteOrInactive
		{
			get
			{
				// Assumes a Quest exists among the parents; otherwise this throws for an inactive
				// step.
				return (status == QuestStatus.Complete || (status == QuestStatus.Inactive && GetComponentInParent<Quest>().Status == QuestStatus.Complete));
			}
		}

		#region State
		/// <summary>
		/// Returns key data about this Step as a Dictionary.
		/// </summary>
		/// <returns>The state.</returns>
		public Dictionary<string, object> GetState(IStorageService service)
		{
			Dictionary<string, object> state = new Dictionary<string, object>();
			// Saved under the GameObject name, so renaming a step breaks matching with older save
			// data.
			state["name"] = name;
			state["status"] = (int)status;
			state["remain"] = remain;

			return state;
		}

		/// <summary>
		/// Loads this Step from save data expressed as a Dictionary.
		/// </summary>
		/// <param name="state">State.</param>
		public void SetState(IStorageService service, Dictionary<string, object> state)
		{
			// The backing field is set directly, so restoring does not call Activate or restart
			// triggers.
			initializing = true;
			status = (QuestStatus)state["status"];
			remain = (int)state["remain"];
			initializing = false;
		}
		#endregion State

		#region Validation
		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> results = base.Validate();
			results.AddRange(ValidateField("isOptional"));
			results.AddRange(ValidateField("count"));
			// Referenced counts cannot be checked here because their value is only known at run
			// time.
			if (!count.IsReference && count.value < 0) results.Add(ValidationResult.Error(this, "count", "Negative counts are not allowed."));
			if (CompleteTriggers.Count == 0) results.Add(ValidationResult.Warning(this, "completeTriggers", "No completion triggers are defined."));
			List<CATAction> actions = CompleteActions;
			for (int i = 0; i < actions.Count; i++)
			{
				if (actions[i].IsContinuous) results.Add(ValidationResult.Error(this, "completeActions", "Complete Actions must not be continuous, but " + actions[i].name + " is."));
			}
			actions = StopActions;
			for (int i = 0; i < actions.Count; i++)
			{
				if (actions[i].IsContinuous) results.Add(ValidationResult.Error(this, "stopActions", "Stop Actions must not be continuous, but " + actions[i].name + " is."));
			}
			// The parent is expected to be a Stage, and Status uses the grandparent as the action
			// context.
			if (transform.parent == null || transform.parent.GetComponent<Stage>() == null) results.Add(ValidationResult.Warning(this, string.Empty, "Please move this Step to be a child of a Stage."));
			return results;
		}
		#endregion Validation
	}
}
