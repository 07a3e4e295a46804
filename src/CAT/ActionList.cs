/*
 * Runs the active child actions of this object as a group: one after another (serial, shuffle,
 * multipleRandom), all at once (parallel), or one random pick (singleRandom). Run copies the
 * incoming context and calls StartActions, which builds the list, starts the first action and
 * chains completion callbacks. RunNext advances the sequential modes and FinishedAction counts
 * parallel completions; both call FinishedActions once currentActionIndex reaches actionCount.
 * When child triggers exist, they drive the advance instead of completions. Stop ends whichever
 * children are running, stops the triggers listening and clears the per-run state.
 */
using UnityEngine;
using System.Collections.Generic;

namespace EldeVia.CAT {
	[CATegory("Action/Utility")]
	[CATAllowSubObjects(typeof(CATAction), typeof(CATrigger))]
	[CATDescription("Action Lists let you manage groups of actions. You can set them to run in parallel, series or just a single random action.", new string[]{"runType: Set to serial to run each action after the previous finishes, parallel to run all actions at the same time, or single random to pick a random action to run."})]
	public class ActionList : CATAction {
		[Tooltip("Set to serial to run each action after the previous finishes, parallel to run all actions at the same time, or single random to pick a random action to run.")]
		public RunType runType = RunType.serial;
		// Bounds for how many shuffled actions multipleRandom runs, passed to the integer
		// Random.Range, whose upper bound is exclusive: min 1 and max 3 yields 1 or 2 actions.
		public Values.IntegerValue minimumRandom;
		public Values.IntegerValue maximumRandom;
		
		// Counts finished or advanced actions and is compared with actionCount to decide when the
		// list is done.
		private int currentActionIndex = 0;
		private int actionCount = 0;
		private CATAction currentAction;
		protected CATContext context;
		// Set only for shuffle and multipleRandom, so that Actions keeps returning the same
		// shuffled and trimmed order while running and RunNext's positions match it.
		private List<CATAction> actionsToRun;

		public ActionList() : base() {}
		
		// True if any active child is continuous; a list with no children is not continuous.
		public override bool IsContinuous {
			get {
				List<CATAction> actions = Actions;
				for(int i = 0; i < actions.Count; i++) {
					if(actions[i].IsContinuous) {
						return true;
					}
				}
				return false;
			}
		}
		
		// True only if every active child is instant, so an empty list counts as instant.
		public override bool IsInstant {
			get {
				List<CATAction> actions = Actions;
				for(int i = 0; i < actions.Count; i++) {
					if(!actions[i].IsInstant) {
						return false;
					}
				}
				return true;
			}
		}
		
		public override Deferred Run(CATContext context_) {
			// Stored in a field so every child of this run shares one copied context; it is
			// replaced even when the list is already running.
			this.context = new CATContext(context_);

			// A repeated Run on a running list goes to the base class and does not restart the
			// children.
			if(IsRunning) {
				return base.Run(context);
			}
			Deferred deferred = base.Run(context);

			StartActions();
			return deferred;
		}

		protected virtual List<CATAction> Actions {
			get {
				// Otherwise the list is rebuilt on every read, in hierarchy order, skipping
				// children without a CATAction and children whose own activeSelf is false.
				if(IsRunning && actionsToRun != null){
					return actionsToRun;
				}

				List<CATAction> list = new List<CATAction>();
				for(int i = 0; i < transform.childCount; i++) {
					CATAction action = transform.GetChild(i).GetComponent<CATAction>();
					if(action == null) {
						continue;
					}
					if(!action.gameObject.activeSelf) {
						continue;
					}
					list.Add(action);
				}
				return list;
			}
		}
		
		private List<CATrigger> Triggers {
			get {
				return FilterChildren<CATrigger>();
			}
		}

		protected void StartActions() {
			// actionsToRun is cleared before Actions is read, so the getter builds a fresh list
			// from the children rather than returning the previous run's order.
			currentActionIndex = 0;
			actionCount = 0;
			currentAction = null;
			actionsToRun = null;
			
			List<CATrigger> triggers = Triggers;
			List<CATAction> instantActions = new List<CATAction>();
			List<CATAction> actions = Actions;

			if(runType == RunType.shuffle || runType == RunType.multipleRandom){
				Extensions.CATExtensions.Shuffle(actions);

				actionsToRun = actions;
				if(runType == RunType.multipleRandom){
					// GetRange needs amtToRun to be no larger than the number of active children.
					int amtToRun = Random.Range(minimumRandom.GetValue(context), maximumRandom.GetValue(context));
					actionsToRun = actionsToRun.GetRange(0, amtToRun);
					actions = actionsToRun;
				}
			}

			// For the sequential modes the first action becomes currentAction only when there are
			// no triggers; with triggers the first trigger report starts it. actionCount ends
			// equal to the number of actions in the list.
			for(int i = 0; i < actions.Count; i++) {
				CATAction action = actions[i];
				if(runType == RunType.serial || runType == RunType.multipleRandom || runType == RunType.shuffle) {
					if(actionCount == 0 && triggers.Count == 0) {
						currentAction = action;
					}
				}
				actionCount++;
				if(runType == RunType.parallel || runType == RunType.singleRandom) {
					instantActions.Add(action);
				}
			}

			if(runType == RunType.parallel) {
				for(int i = 0; i < instantActions.Count; i++) {
					// Each child's completion calls FinishedAction, so the list finishes after
					// actionCount completions; with no children nothing runs and nothing calls
					// FinishedActions.
					instantActions[i].Run(context).AddBoth(new CallbackFunction(FinishedAction));
				}
			}
			else if(runType == RunType.singleRandom){
				// With no active children there is nothing to pick, so the list finishes at once.
				if(instantActions.Count == 0) {
					FinishedActions();
					return;
				}
				// The integer Random.Range excludes its maximum, so with 4 actions the index is 0
				// to 3.
				int rand = Random.Range(0, instantActions.Count);
				currentAction = instantActions[rand];
				currentAction.Run(context).AddBoth(new CallbackFunction(delegate(object result, object[] args) {
					FinishedActions();
					return null;
				}));
			}
			else if(runType == RunType.serial || runType == RunType.multipleRandom || runType == RunType.shuffle){
				// With triggers present currentAction is still null here, so nothing starts until
				// a trigger reports.
				if(currentAction != null) {
					currentAction.Run(context).AddBoth(new CallbackFunction(RunNext));
				}
			}

			for(int i = 0; i < triggers.Count; i++) {
				triggers[i].StartListening(context, delegate(CATrigger trig, bool state, List<GameObject> newTargets) {
					if(triggers.Count == 0 && state && IsRunning && currentAction != null) {
						currentAction.Stop();
					}
					
					// Any trigger report while running advances the list: the current action is
					// stopped and RunNext starts the next one, or, if none has started yet, the
					// first action is run. Neither path chains the action's completion to RunNext,
					// so with triggers only trigger reports move the list forward.
					if(triggers.Count != 0 && IsRunning) {
						if(currentAction != null) {
							currentAction.Stop();
						}
						else {
							currentAction = Actions[0];
							if(currentAction != null) {
								currentAction.Run(context);
							}
							return;
						}
						RunNext(null, null);
					}
				});
			}
		}

		// Called when every action has finished; by default it stops the whole list, and
		// subclasses can override it.
		protected virtual void FinishedActions() {
			Stop();
		}

		// Advances the index and walks Actions to the entry at that position. With three actions,
		// after the first finishes the index is 1 and the second starts; after the third it
		// reaches 3, which equals actionCount, so FinishedActions runs.
		private object RunNext(object result, object[] args) {
			if(!IsRunning) {
				return null;
			}
			currentActionIndex++;
			// Check if running elements should keep on running.
			if(currentActionIndex >= actionCount) {
				FinishedActions();
				return null;
			}

			int index = 0;
			List<CATAction> actions = Actions;
			for(int i = 0; i < actions.Count; i++) {
				CATAction action = actions[i];
				if(runType == RunType.serial || runType == RunType.multipleRandom || runType == RunType.shuffle) {
					if(index == currentActionIndex) {
						currentAction = action;
						Deferred def = action.Run(context);
						if(Triggers.Count == 0) {
							def.AddBoth(new CallbackFunction(RunNext));
						}
						break;
					}
				}
				index++;
			}
			return null;
		}

		// Parallel completion counter: each finished child adds one, and the list finishes when
		// the count reaches actionCount.
		private object FinishedAction(object result, object[] args) {
			if(!IsRunning) {
				return null;
			}
			currentActionIndex++;
			// Check if running elements should keep on running.
			if(currentActionIndex >= actionCount) {
				FinishedActions();
			}

			return null;
		}

		public override bool Stop() {
			if(!IsRunning) {
				return base.Stop();
			}

			if(runType == RunType.serial || runType == RunType.singleRandom || runType == RunType.multipleRandom || runType == RunType.shuffle) {
				// Pushing the index to actionCount means a completion callback fired while the
				// child stops takes the finishing branch in RunNext instead of starting another
				// action.
				currentActionIndex = actionCount;
				if(currentAction != null) {
					currentAction.Stop();
				}
			}
			else {
				// Parallel mode has no single current action, so every active child is stopped.
				List<CATAction> actions = Actions;
				for(int i = 0; i < actions.Count; i++) {
					CATAction action = actions[i];
					action.Stop();
				}
			}

			List<CATrigger> triggers = Triggers;
			for(int i = 0; i < triggers.Count; i++) {
				triggers[i].StopListening();
			}
			
			currentAction = null;
			actionsToRun = null;
			base.Stop();
			return true;
		}
		
		public override List<ValidationResult> Validate() {
			List<ValidationResult> errs = base.Validate();
			
			List<CATAction> actions = Actions;
			if(actions.Count == 0) {
				errs.Add(ValidationResult.Warning(this, string.Empty, "Action list is empty, it will not do anything without sub actions."));
			}
			List<CATrigger> triggers = Triggers;
			// One error is added for each continuous child in a serial list without triggers.
			if(runType == RunType.serial) {
				for(int i = 0; i < actions.Count; i++) {
					if(actions[i].IsContinuous && triggers.Count == 0) {
						errs.Add(ValidationResult.Error(this, "runType", "Run Type can not be set to Serial with continuous actions."));
					}
				}
			}
			// Parallel and singleRandom lists get an error whenever they have triggers.
			if(runType == RunType.parallel || runType == RunType.singleRandom) {
				if(triggers.Count != 0) {
					errs.Add(ValidationResult.Error(this, "runType", "Run Type can not be set to Parallel with Triggers."));
				}
			}
			return errs;
		}
	}
}
