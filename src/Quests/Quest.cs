/*
 * Quest drives a quest's life cycle from its child CAT actions, conditions and Stage objects.
 * Setting Status to Active runs the start actions, stops the stop actions and activates the stage
 * named by InitialStage. Leaving Active reverses those steps, and reaching Complete runs the
 * complete actions and notifies the quest service. Status changes and the Status events of the
 * current stage and its steps all go through QueueSave, which folds them into one delayed Save
 * through the conductor. GetState and SetState persist the quest status and each stage's state,
 * and SetState calls Activate afterwards to rebuild the runtime side of a quest that was saved as
 * active.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.Storage;

namespace EldeVia.Quests
{
	[CATAllowChildActionTypes(CATActionType.Stop | CATActionType.Complete)]
	[CATegory("Quests")]
	public class Quest : CATEventManager, IQuestPart, IStorable
	{
		public Sprite questGiver = null;

		/// <summary>
		/// Passed to StorageUtilities to pick the generic storage keys and values that
		/// GetStorageKeys and GetState add.
		/// </summary>
		public StorageLevel storageLevel = StorageLevel.Character;

		/// <summary>
		/// Empty until GetState first assigns a GUID, after which the key stays the same; SetState
		/// replaces it with the saved key.
		/// </summary>
		public string storageKey = "";

		/// <summary>
		/// On activation, InitialStage.value is compared against each child Stage's name; Validate
		/// reports an error when it is empty.
		/// </summary>
		public EnumStage InitialStage;

		public LocalizedValue questName;

		public LocalizedValue description;

		protected QuestStatus status = QuestStatus.Inactive;
		/// <summary>
		/// Assigned directly by the Status setter and by Activate, bypassing the CurrentStage
		/// setter and its save.
		/// </summary>
		private Stage currentStage = null;
		/// <summary>
		/// True only inside SetState; while set, the Status setter records the new value and
		/// returns without events, actions or a save.
		/// </summary>
		private bool initializing = false;
		private List<EldeVia.CAT.EventSubscription> subscriptions;
		/// <summary>
		/// Non-null while a delayed save is pending; Save clears it, so later changes can queue a
		/// new one.
		/// </summary>
		private DelayedCall queuedSaveCall = null;

		public string Name {
			get { return questName.GetLocalizedString(); }
		}

		public string Description {
			get { return description.GetLocalizedString(); }
		}

		public bool IsCompleted {
			get { return status == QuestStatus.Complete; }
		}

		public Sprite Giver {
			get { return questGiver; }
		}

		public QuestStatus Status {
			get { return status; }
			set
			{
				// Assigning the current value is a no-op, so actions are not rerun and no save is
				// queued.
				if( status == value ) { return; }
				QuestStatus prevStatus = status;
				status = value;
				if( initializing ) { return; }
				FireEvent( "Status", status );
				if( status == QuestStatus.Active ) {
					// Activate quest
					List<CATAction> startActions = StartActions;
					for( int i = 0; i < startActions.Count; ++i ) {
						// Every action runs against the parent GameObject, so the quest must sit
						// under a parent transform.
						startActions[i].Run( new CATContext( transform.parent.gameObject ) );
					}
					// Turn off Stop Actions
					List<CATAction> stopActions = StopActions;
					for( int i = 0; i < stopActions.Count; ++i ) {
						stopActions[i].Stop();
					}
					// Make the initial Stage active.
					List<Stage> stages = Stages;
					for( int i = 0; i < stages.Count; ++i ) {
						// Every stage with a matching name is set Active, but currentStage ends on
						// the last match; with no match, currentStage keeps its earlier value.
						if( stages[i].name == InitialStage.value ) {
							currentStage = stages[i];
							currentStage.Status = QuestStatus.Active;
						}
					}
					SubscribeToStageEvents();
				}
				else if( prevStatus == QuestStatus.Active ) {
					// Turn off Start Actions
					List<CATAction> startActions = StartActions;
					for( int i = 0; i < startActions.Count; ++i ) {
						startActions[i].Stop();
					}
					// Turn on Stop Actions
					List<CATAction> stopActions = StopActions;
					for( int i = 0; i < stopActions.Count; ++i ) {
						stopActions[i].Run( new CATContext( transform.parent.gameObject ) );
					}
					// Unset any active stages
					List<Stage> stages = Stages;
					for( int i = 0; i < stages.Count; ++i ) {
						if( stages[i].Status == QuestStatus.Active ) {
							stages[i].Status = QuestStatus.Inactive;
						}
					}
					// Active stages were already made Inactive above, so this setter call only
					// unsubscribes, clears currentStage and queues a save.
					CurrentStage = null;
				}

				// Only for this assignment, not again after a stage done as the quest started has
				// completed it.
				if( value == QuestStatus.Complete ) {
					// Active to Complete runs the stop actions above and then these; Inactive to
					// Complete runs only these, since prevStatus was not Active.
					List<CATAction> completeActions = CompleteActions;
					for( int i = 0; i < completeActions.Count; ++i ) {
						completeActions[i].Run( new CATContext( transform.parent.gameObject ) );
					}
					Conductor conductor = Conductor.GetConductor();
					if( conductor != null ) {
						IQuestService qs = conductor.GetLocalServiceByInterface<IQuestService>();
						if( qs != null ) {
							// ChangedTopQuest fires before QuestCompleted and QuestsChanged, and
							// only when this quest is the service's top quest.
							if( qs.TopQuest == this ) { qs.FireEvent("ChangedTopQuest", this); }
							qs.FireEvent("QuestCompleted", this);
							qs.FireEvent("QuestsChanged", this);
						}
					}

				}

				QueueSave();
			}
		}

		/// <summary>
		/// Restores runtime behaviour after loading; it activates stages already marked Active by
		/// their loaded state, calling Stage.Activate instead of setting Status, and it fires no
		/// event and queues no save.
		/// </summary>
		public void Activate()
		{
			// Activate quest
			List<CATAction> startActions = StartActions;
			for( int i = 0; i < startActions.Count; ++i ) {
				startActions[i].Run( new CATContext( transform.parent.gameObject ) );
			}
			// Turn off Stop Actions
			List<CATAction> stopActions = StopActions;
			for( int i = 0; i < stopActions.Count; ++i ) {
				stopActions[i].Stop();
			}
			// Activate current stage
			List<Stage> stages = Stages;
			for( int i = 0; i < stages.Count; ++i ) {
				if( stages[i].Status == QuestStatus.Active ) {
					currentStage = stages[i];
					currentStage.Activate();
				}
			}
			SubscribeToStageEvents();
		}

		private void SubscribeToStageEvents()
		{
			// Dropping the earlier subscriptions first keeps a stage change from leaving handlers
			// on the old stage or doubling them on the new one.
			UnsubscribeEvents();
			if( currentStage == null ) { return; }
			subscriptions = new List<EventSubscription>();
			subscriptions.Add(
				currentStage.Subscribe("Status", (obj) => { QueueSave(); })
			);
			// Only the current stage and its steps are watched; a Status change on any of them
			// queues a save.
			List<Step> steps = currentStage.Steps;
			for( int i = 0; i < steps.Count; ++i ) {
				subscriptions.Add(
					steps[i].Subscribe("Status", (obj) => { QueueSave(); })
				);
			}
		}

		private void UnsubscribeEvents()
		{
			if( subscriptions == null ) { return; }
			for( int i = 0; i < subscriptions.Count; ++i ) {
				subscriptions[i].Unsubscribe();
			}
		}

		public void QueueSave()
		{
			// Coalesces bursts: three step changes within half a second give a single Save.
			if( queuedSaveCall != null ) { return; }

			queuedSaveCall = Conductor.GetConductor().CallLater( (param) => {
				// If Save already ran directly, it cleared queuedSaveCall, so this callback skips
				// writing again.
				if( queuedSaveCall == null ) { return; }
				Save();
			} , 0.5f);
		}

		public Deferred Save()
		{
			queuedSaveCall = null;
			// With no storage service present, nothing is written and the returned Deferred
			// succeeds with false.
			IStorageService storage = Conductor.GetConductor().GetLocalServiceByInterface<IStorageService>();
			return ( storage != null ) ? 
				        storage.UpdateListItem(this)
				      : Deferred.Succeed(false);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			// save right away
			if( queuedSaveCall != null ) {
				Save();
			}
		}

		/// <summary>
		/// Setting a stage deactivates the old one if it is still Active, activates the new one,
		/// moves the subscriptions and queues a save; null just clears it.
		/// </summary>
		public Stage CurrentStage
		{
			get { return currentStage; }
			set {
				if( value == currentStage ) { return; }
				if( currentStage != null ) {
					if( currentStage.Status == QuestStatus.Active ) {
						currentStage.Status = QuestStatus.Inactive;
					}
					UnsubscribeEvents();
				}
				currentStage = value;
				if( currentStage != null ) {
					currentStage.Status = QuestStatus.Active;
					SubscribeToStageEvents();
				}
				QueueSave();
			}
		}

		protected List<CATAction> StartActions {
			get {
				// Start actions have no action type and neither "stop" nor "complete" in their
				// name, in any case; for example, "StopMusic" with type None counts as a stop
				// action only.
				return FilterChildren<CATAction>(
							delegate( CATAction action ) {
								if( action.name.ToLower().Contains("stop") ) { return false; }
								if( action.name.ToLower().Contains("complete") ) { return false; }
								if( action.actionTypes != CATActionType.None ) { return false; }
								return true;
				} );

			}
		}

		protected List<CATAction> StopActions {
			get {
				// Matches by type or by name, so an action named with "stop" counts even with
				// another type.
				return FilterChildren<CATAction>(
							delegate( CATAction action ) {
								if( action.actionTypes == CATActionType.Stop ) { return true; }
								if( action.name.ToLower().Contains("stop") ) { return true; }
								return false;
				} );

			}
		}

		protected List<CATAction> CompleteActions {
			get {
				return FilterChildren<CATAction>(
							delegate( CATAction action ) {
								if( action.actionTypes == CATActionType.Complete ) { return true; }
								if( action.name.ToLower().Contains("complete") ) { return true; }
								return false;
				} );
			}
		}

		protected List<CATCondition> GrantConditions {
			// Every child condition is a grant condition.
			get { return FilterChildren<CATCondition>(); }
		}

		public List<Stage> Stages {
			// Recomputed from the children on every access, so callers get a fresh list.
			get { return FilterChildren<Stage>(); }
		}

		public List<GameObject> BindableStages {
			get
			{
				List<GameObject> objs = new List<GameObject>();
				foreach( Stage s in Stages ) { objs.Add(s.gameObject); }
				return objs;
			}
		}

		public List<GameObject> BindableSteps {
			get
			{
				List<GameObject> objs = new List<GameObject>();
				foreach( Stage s in Stages ) {
					foreach( GameObject obj in s.BindableSteps ) { objs.Add(obj); }
				}
				return objs;
			}
		}

		public List<GameObject> DisplaySteps {
			get
			{
				List<GameObject> objs = new List<GameObject>();
				foreach( Stage s in Stages ) {
					// Only active stages that do not hide their steps add to the UI list.
					if( !s.hideStepsInUI && s.Status == QuestStatus.Active ) {
						foreach( GameObject obj in s.DisplaySteps ) { objs.Add(obj); }
					}
				}
				return objs;
			}
		}

		public Deferred CanGrant( CATContext context )
		{
			List<CATCondition> conditions = GrantConditions;
			List<Deferred> tasks = new List<Deferred>();
			for( int i = 0; i < conditions.Count; ++i ) {
				// Each condition is checked with its own CATContext built from the caller's
				// context, and the checks are gathered together.
				tasks.Add( conditions[i].Check( new CATContext(context), new List<GameObject>() ) );
			}
			return Deferred.GatherResults( tasks )
				.AddCallback( delegate(object result, object[] args) {
					List<object> results = result as List<object>;
					// Any false result makes the answer false; with no conditions the list is
					// empty and the answer is true.
					for( int i = 0; i < results.Count; ++i ) {
						if( !((bool)results[i]) ) {
							return Deferred.Succeed(false);
						}
					}
					return Deferred.Succeed(true);
				});
		}

		public bool ChangeStage( string stageName )
		{
			List<Stage> stages = Stages;
			for( int i = 0; i < stages.Count; ++i ) {
				// The first stage with the name wins; with no match it returns false and the
				// current stage is unchanged.
				if( stages[i].name == stageName ) {
					CurrentStage = stages[i];
					return true;
				}
			}
			return false;
		}

		public string GetTypeName( IStorageService service )
		{
			return "Quest";
		}

		public List<string> GetStorageKeys( IStorageService service )
		{
			List<string> retVal = StorageUtilities.GetGenericStorageKeys( storageLevel );
			// Adds the field name "storageKey", not its value, to the generic keys.
			retVal.Add("storageKey");
			return retVal;
		}

		public Dictionary<string, object> GetState( IStorageService service )
		{
			Dictionary<string,object> data = new Dictionary<string, object>();
			if( string.IsNullOrEmpty( storageKey )) { storageKey = Guid.NewGuid ().ToString (); }
			data["storageKey"] = storageKey;
			data["name"]        = name;
			data["status"]      = (int)status;
			StorageUtilities.AddGenericStorageKeys( storageLevel, data );

			List<Stage> stages = Stages;
			Dictionary<string,object> state_stages = new Dictionary<string,object>();
			data["stages"] = state_stages;
			// store state of progress
			for( int i = 0; i < stages.Count; ++i ) {
				// Stage states are keyed by stage name, so two stages sharing a name keep only the
				// last one's state.
				state_stages[stages[i].name] = stages[i].GetState(service);
			}

			return data;
		}

		public void SetState( IStorageService service, Dictionary<string,object> state )
		{
			initializing   = true;
			// Missing "storageKey", "status" or "stages" entries make the indexer throw
			// KeyNotFoundException.
			storageKey     = (string)state["storageKey"];
			// The field is written directly, so no Status event, actions or save happen here.
			status         = (QuestStatus)(int)state["status"];
			if( state.ContainsKey( "name" ) ) { name = (string)state["name"]; }
			Dictionary<string,object> state_stages = state["stages"] as Dictionary<string,object>;
			List<Stage> stages = Stages;

			foreach( string key in state_stages.Keys ) {
				Dictionary<string,object> state_stage = state_stages[key] as Dictionary<string,object>;
				for( int j = 0; j < stages.Count; ++j ) {
					// Stages are matched by the "name" inside each saved entry, not by the
					// dictionary key; entries with no matching stage are ignored.
					if( (string)state_stage["name"] == stages[j].name ) {
						stages[j].SetState( service, state_stage );
						break;
					}
				}
			}

			initializing   = false;
			// Only an active quest is reactivated, through Activate, which does not queue a save.
			if( status == QuestStatus.Active ) {
				Activate();
			}
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> results = base.Validate();

			if( InitialStage.IsEmpty )
			{
				results.Add(
					ValidationResult.Error(this,
						"initialStageName",
						"Initial Stage Name must not be empty."
					)
				);
			}

			if( Stages.Count == 0 )
			{
				results.Add(
					ValidationResult.Warning(this,
						"stages",
						"No stages are defined."
					)
				);
			}

			List<CATAction> completeActions = CompleteActions;
			for( int i = 0; i < completeActions.Count; ++i ) {
				// Complete and stop actions run once on a status change, so continuous ones are
				// reported as errors.
				if( completeActions[i].IsContinuous ) {
					results.Add(
						ValidationResult.Error(this,
							"completeActions",
							"Complete Actions must not be continuous, but " + completeActions[i].name + " is."
						)
					);
				}
			}

			List<CATAction> stopActions = StopActions;
			for( int i = 0; i < stopActions.Count; ++i ) {
				if( stopActions[i].IsContinuous ) {
					results.Add(
						ValidationResult.Error(this,
							"stopActions",
							"Stop Actions must not be continuous, but " + stopActions[i].name + " is."
						)
					);
				}
			}

			return results;
		}
	}
}
