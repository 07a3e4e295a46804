/*
 * Checks the first active child condition, then runs either the main child actions or the else
 * child actions together, and stops itself once all of them have completed. Children whose name
 * contains "else" in any case, or whose actionTypes is not None, are left out of the main branch;
 * the else branch takes those marked Else or named with "else". The condition fills a fresh target
 * list that becomes the targets of the chosen actions. Stop stops both branches.
 */
using UnityEngine;
using System.Collections.Generic;

namespace EldeVia.CAT {
	[CATegory("Action/Utility")]
	[CATDescription("Requires a Condition to be childed to it. If the Condition is met, the Actions underneath the Condition will Fire.")]
	[CATAllowSubObjects(typeof(CATCondition), typeof(CATAction))]
	[CATAllowChildActionTypes(CATActionType.Else)]
	public class ConditionalAction : CATAction {

		/// <summary>
		/// Only the main branch is checked; else actions do not make this action continuous.
		/// </summary>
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

		/// <summary>
		/// A child whose actionTypes is neither None nor Else and whose name lacks "else" belongs
		/// to neither branch.
		/// </summary>
		public List<CATAction> Actions {
			get {
				return FilterChildren<CATAction>(delegate(CATAction action) {
					if(action.name.ToLower().Contains("else")) {
						return false;
					}
               if(action.actionTypes != CATActionType.None)
                  return false;
					return true;
				});
			}
		}
		
		public List<CATAction> ElseActions {
			get {
				return FilterChildren<CATAction>(delegate(CATAction action) {
					if(action.actionTypes == CATActionType.Else) {
						return true;
					}
					if(action.name.ToLower().Contains("else")) {
						return true;
					}
					return false;
				});
			}
		}

		/// <summary>
		/// Returns the first active child with a CATCondition in hierarchy order, or null. Run uses
		/// it without a null check, so a condition child is required; Validate reports its absence
		/// as an error.
		/// </summary>
		public CATCondition Condition {
			get {
				for(int i = 0; i < transform.childCount; i++) {
					CATCondition con = transform.GetChild(i).GetComponent<CATCondition>();
					if(con == null) {
						continue;
					}
					if(!con.gameObject.activeSelf) {
						continue;
					}
					return con;
				}
				return null;
			}
		}

		public override Deferred Run(CATContext context) {
			if(IsRunning) {
				return base.Run(context);
			}
			Deferred returnValue = base.Run(context);

			CATContext newContext = new CATContext(context);
			// A new, empty target list replaces the inherited targets; the condition fills it, so
			// the chosen actions act on what the condition found.
			newContext.targets = new List<GameObject>();

			Condition.Check(context, newContext.targets).AddBoth(new CallbackFunction(delegate(object result, object[] args) {
				// The condition can complete after this action was stopped; its result is then
				// ignored.
				if(!IsRunning) {
					return null;
				}

				List<CATAction> actions;
				List<Deferred> actionRuns = new List<Deferred>();

				// The condition's result is cast to bool, so its deferred must yield a bool.
				if((bool)result) {
					actions = Actions;
				}
				else {
					actions = ElseActions;
				}

				for(int i = 0; i < actions.Count; i++) {
					actionRuns.Add(actions[i].Run(newContext));
				}

				// AddBoth makes the action stop after the gathered runs complete, whether they
				// succeed or fail.
				Deferred.GatherResults(actionRuns).AddBoth(new CallbackFunction(delegate(object result2, object[] args2) {
					Stop();
					return null;
				}));
				return null;
			}));

			return returnValue;
		}

		public override bool Stop() {
			if(!IsRunning) {
				return base.Stop();
			}

			List<CATAction> actions = Actions;
			for(int i = 0; i < actions.Count; i++) {
				actions[i].Stop();
			}
			
			actions = ElseActions;
			for(int i = 0; i < actions.Count; i++) {
				actions[i].Stop();
			}
			
			return base.Stop();
		}

		public override List<ValidationResult> Validate() {
			List<ValidationResult> errs = base.Validate();

			List<CATCondition> conditions = FilterChildren<CATCondition>();
			int conditionCount = conditions.Count;

			bool hasAction = false;
			
			// Any child with a CATAction counts here, including inactive ones and else actions.
			foreach(Transform child in transform){
				if(child.GetComponent<CATAction>() != null){
					hasAction = true;
				}
			}

			if(conditionCount > 1){
				errs.Add(ValidationResult.Warning(this, "ConditionalAction", "You have multiple Conditions childed to this Conditional Action. Conditional Action will only evaluate the top most Condition."));
			}else if(conditionCount == 0){
				errs.Add(ValidationResult.Error(this, "ConditionalAction", "You need at least one Condition childed to Conditional Action."));
			}

			if(!hasAction){
				errs.Add(ValidationResult.Warning(this, "ConditionalAction", "You have no Actions childed to this Conditional Action. Nothing will happen."));
			}

			return errs;
		}
	}
}
