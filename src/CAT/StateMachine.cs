/*
 * Keeps one State child of this object active, switching by calling Leave on the old state and
 * Enter on the new one. It relays Unity physics, mouse, enable and visibility callbacks as named
 * events through FireEvent. ChangeState, FinishChange and queuedStates work together: a change
 * started in a frame holds changingState until the end of that frame, and requests made meanwhile
 * are queued and applied one per frame in order. Run waits for the conductor, copies template
 * states and enters the initial state. It also saves and restores itself and the storable
 * components below it, and QueueSave merges the saves caused by state changes into one delayed
 * call.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using UnityEngine.UI;
using EldeVia.Storage;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	[CATegory("States")]
	[CATAllowSubObjects(typeof(CATAction), typeof(State))]
	public class StateMachine : CATEventManager, IStorable
	{
		public bool persistTransform = false;
		public StorageLevel storageLevel = StorageLevel.None;
		public StorageKeyType storageKeyType = StorageKeyType.ClassName;
		public bool storeInList = false;
		public string storageKey = string.Empty;

		public EnumState InitialState;
		public StateMachine template = null;
		public bool runOnStart = true;
		public bool mouseIsDown { get; private set; }
		public bool mouseIsOver { get; private set; }

		/// <summary>
		/// True from the start of a change until FinishChange runs at the end of that frame;
		/// changingTo is the state that change targets.
		/// </summary>
		private bool changingState;
		private State currentState;
		private State changingTo;
		/// <summary>
		/// Requests made while a change is in progress, applied oldest first.
		/// </summary>
		private List<QueuedState> queuedStates = new List<QueuedState> ();
		private Collision currentCollision = null;
		private Collision2D currentCollision2D = null;
		private Collider currentTrigger = null;
		private Collider2D currentTrigger2D = null;
		private bool hasStarted = false;
		/// <summary>
		/// Pending delayed save; a non-null value means one is already scheduled. Save sets it to
		/// null, which also makes the scheduled call do nothing.
		/// </summary>
		private DelayedCall queuedSaveCall;

		public Collision CurrentCollision {
			get {
				return this.currentCollision;
			}
		}

		public Collision2D CurrentCollision2D {
			get {
				return this.currentCollision2D;
			}
		}

		public Collider CurrentTrigger {
			get {
				return this.currentTrigger;
			}
		}

		public Collider2D CurrentTrigger2D {
			get {
				return this.currentTrigger2D;
			}
		}

		/// <summary>
		/// The state instance that is currently active.
		/// </summary>
		/// <value>The current state.</value>
		public State CurrentState {
			get {
				return this.currentState;
			}

			set {
				// Uses a context owned by this object with no affected objects; assigning null
				// leaves the current state without entering another.
				ChangeState (value, new CATContext (gameObject, new List<GameObject> ()));
			}
		}

		/// <summary>
		/// The name of the state that is currently active.
		/// </summary>
		/// <value>The name of the current state.</value>
		public string CurrentStateName {
			get {
				if (currentState != null) {
					return currentState.name;
				}
				return null;
			}

			set {
				if (string.IsNullOrEmpty (value)) {
					return;
				}

				// Transform.Find matches direct children by name, or a slash-separated path, so a
				// plain name only finds states directly under this object.
				Transform next = this.transform.Find (value);
				if (next == null) {
					return;
				}

				State state = next.GetComponent<State> ();
				if (state == null) {
					return;
				}

				this.CurrentState = state;
				return;
			}
		}

		/// <summary>
		/// Every child action except those with a Stop action type; Run starts these, and Stop and
		/// OnEnable reuse the same list.
		/// </summary>
		public virtual List<CATAction> StartActions {
			get {
				List<CATAction> startActions = FilterChildren<CATAction> (delegate (CATAction act) {
					return !act.HasActionType (CATActionType.Stop);
				});
				return startActions;
			}
		}

		public virtual List<State> States {
			get {
				List<State> states = FilterChildren<State> (null);
				return states;
			}
		}

		public Deferred ChangeState (State newState, CATContext context)
		{
			// A context from another owner is rebuilt with this object as owner, keeping its
			// scope.
			if (context.owner != gameObject) {
				var scope = context.scope;
				context = new CATContext (context, gameObject);
				context.scope = scope;
			}
			// An inactive object switches without entering the new state, firing the event or
			// saving; OnEnable enters it later.
			if (!this.gameObject.activeSelf) {
				if (currentState != null) {
					currentState.Leave (context);
				}
				currentState = newState;
				return Deferred.Succeed (true);
			}

			// A request for the state already being changed to counts as done. Any other request
			// waits in the queue, and its Deferred resolves when FinishChange applies it. For
			// example, in state A, requests for B then C in one frame apply B now and C at the end
			// of the frame.
			if (changingState) {
				if (newState != changingTo) {
					var qs = new QueuedState (newState, context);
					queuedStates.Add (qs);
					return qs.dfrd;
				}
				return Deferred.Succeed (true);
			}
			changingState = true;
			changingTo = newState;
			if (currentState != null) {
				currentState.Leave (context);
			}
			currentState = newState;

			Deferred res = Deferred.Succeed (true);
			if (currentState != null) {
				res = currentState.Enter (context);
			}
			// Listeners see the new state already set in CurrentState.
			FireEvent ("changedState", CurrentState);
			if (IsRunning) {
				QueueSave ();
			}
			// Coroutines only start on an object active in the hierarchy, and FinishChange is what
			// clears changingState and drains the queue.
			if (this.gameObject.activeInHierarchy) {
				StartCoroutine (FinishChange ());
			}
			return res;
		}

		/// <summary>
		/// Merges saves into one: the first call schedules Save half a second later, and further
		/// calls before it runs do nothing. Nothing is scheduled without a storage level or a
		/// conductor.
		/// </summary>
		public void QueueSave() {
			if (this.storageLevel == StorageLevel.None) {
				return;
			}
			if (queuedSaveCall != null) {
				return;
			}
			Conductor conductor = Conductor.GetConductor ();
			if (conductor == null) {
				return;
			}
			queuedSaveCall = conductor.CallLater (delegate(object[] param) {
				// A direct Save in the meantime clears queuedSaveCall, so this delayed call then
				// does nothing.
				if(queuedSaveCall == null) {
					return;
				}
				// Save clears queuedSaveCall, so the next change can schedule a new save; failures
				// are only logged.
				this.Save ().AddErrback( delegate(object err, object[] p) {
					Debug.LogError(err as System.Exception);
					return null;
				});
				return;
			}, 0.5f);
		}

		private IEnumerator FinishChange ()
		{
			// Waiting lets every request made in the rest of the frame join the queue.
			yield return new WaitForEndOfFrame ();
			changingState = false;
			if (queuedStates != null && queuedStates.Count > 0) {
				var qs = queuedStates[0];
				queuedStates.RemoveAt (0);
				// The queued change starts its own FinishChange, so a queue of n requests drains
				// over n frames. Its result is passed to the Deferred handed out when it was
				// queued.
				ChangeState (qs.state, qs.context).AddBoth ( delegate(object result, object[] args) {
					qs.dfrd.Callback (result);
					return null;
				});
			}
		}

		private class QueuedState
		{
			public State state;
			public CATContext context;
			public Deferred dfrd;

			public QueuedState(State st, CATContext ctx)
			{
				state = st;
				context = ctx;
				dfrd = new Deferred ();
			}
		}

		/// <summary>
		/// Changes to a state that is a child of this component's GameObject, identified by name.
		/// </summary>
		/// <returns>The state.</returns>
		/// <param name="newStateName">New state name.</param>
		public Deferred ChangeState (string newStateName, CATContext context)
		{
			// Returns null rather than a failed Deferred when the child is missing or has no
			// State, so callers must check before chaining.
			Transform next = this.transform.Find (newStateName);
			if (next == null) {
				Debug.LogWarning ("Couldn't find state " + newStateName, this.gameObject);
				return null;
			}

			State state = next.GetComponent<State> ();
			if (state == null) {
				Debug.LogWarning ("Wasn't a state " + newStateName);
				return null;
			}

			return ChangeState(state, context);
		}

		public bool IsRunning { get; set; }

		protected override void Start ()
		{
			base.Start ();
			if (runOnStart) {
				Run ();
			}
		}

		public void Run ()
		{
			if (this.IsRunning) {
				return;
			}
			// If a conductor exists but has not started, Run is retried once it is initialized;
			// with no conductor it runs at once.
			if (Conductor.GetConductor () != null && !Conductor.GetConductor ().Started) {
				Conductor.GetConductor ().CallOnInitialized (delegate(Conductor conductor) {
					Run ();
				});
				return;
			}
			// hasStarted is set only after ProcessTemplate, so template children that are not
			// states are copied on the first Run only.
			this.IsRunning = true;
			ProcessTemplate ();
			this.hasStarted = true;
			// The initial state applies only when no state is set yet, for example when SetState
			// has not already restored one.
			if (CurrentState == null && this.InitialState != null && this.InitialState.value != null) {
				CurrentStateName = InitialState.value;
			}
			List<CATAction> childActions = StartActions;
			CATContext context = new CATContext ();
			context.owner = this.gameObject;
			for (int i = 0; i < childActions.Count; i++) {
				childActions [i].Run (context);
			}
		}
			
		/// <summary>
		/// Stops the state machine and clears the current state.
		/// </summary>
		public void Stop ()
		{
			if (!this.IsRunning) {
				return;
			}
			this.IsRunning = false;
			// Goes through ChangeState with null, which leaves the current state.
			this.CurrentState = null;
			List<CATAction> childActions = StartActions;
			for (int i = 0; i < childActions.Count; i++) {
				childActions [i].Stop ();
			}
		}

		public State GetStateByName(string stateName) {
			Transform next = this.transform.Find (stateName);
			if (next == null) {
				return null;
			}

			State state = next.GetComponent<State> ();
			if (state == null) {
				return null;
			}

			return state;
		}

		/// <summary>
		/// Copies the template's missing states, matched by name, into this object. Children that
		/// are not states are copied on the first run only, so running again after a Stop adds no
		/// duplicates of them.
		/// </summary>
		private void ProcessTemplate() {
			if (this.template == null) {
				return;
			}

			// An empty initial state name is taken from the template.
			if(this.InitialState.IsEmpty) {
				this.InitialState.value = this.template.InitialState.value;
			}

			for (int i = 0; i < this.template.transform.childCount; i++) {
				Transform childTransform = this.template.transform.GetChild (i);
				State childState = childTransform.GetComponent<State> ();
				if (childState != null) {
					State state = GetStateByName (childState.name);
					if (state == null) {
						// Instantiate appends "(Clone)" to the name, so the name is reset to keep
						// lookups by name and duplicate checks matching the template.
						State newState = Instantiate<State>(childState, this.transform);
						if(newState != null) {
							newState.name = childState.name;
						}
					}
				} else if (!this.hasStarted) {
					Transform newChild = Instantiate<Transform>(childTransform, this.transform);
					if(newChild != null) {
						newChild.name = childTransform.name;
					}
				}
			}
		}

		public override List<ValidationResult> Validate () {
			var results = base.Validate ();
			// Unity's overloaded equality makes a destroyed component compare equal to null.
			if (this == null) {
				return results;
			}

			bool initialStateFound = false;
			var states = this.States;

			for (var i = 0; i < states.Count; i++) {
				if (states [i].name == InitialState.value) {
					initialStateFound = true;
				}

				// Every pair is checked, so a name used three times yields three errors.
				for (var j = i + 1; j < states.Count; j++) {
					if (states [i].name == states [j].name) {
						results.Add (ValidationResult.Error (this, "states", "More than one state has the name " + states [i].name + ". This will cause undefined results when switching to this state. Please rename one of the duplicates."));
					}
				}
			}
			if (this.template != null) {
				// From here on, states holds the template's list, so with a template the
				// unset-name warning depends on how many states the template has.
				states = this.template.States;
				for (var i = 0; i < states.Count; i++) {
					if (states [i].name == InitialState.value) {
						initialStateFound = true;
					}
				}
			}

			if (!initialStateFound) {
				if (InitialState != null && InitialState.IsEmpty) {
					if (states.Count > 0) {
						results.Add (ValidationResult.Warning (this, "InitialState", "Initial State Name is not set, no state will be started."));
					}
				} else if (InitialState != null && InitialState.IsEmpty == false) {
					results.Add (ValidationResult.Error (this, "InitialState", "State named '" + InitialState.value + "' does not exist. Please create it or update the field."));
				}
			}

			ValueHolder valueHolder = GetComponent<ValueHolder> ();
			// Both components would save this object's data, so setting a storage level on both is
			// reported as an error.
			if(valueHolder != null && valueHolder.storageLevel != StorageLevel.None && this.storageLevel != StorageLevel.None) {
				results.Add (ValidationResult.Error (this, "storageLevel", "Can't set a Storage Level on both StateMachine and ValueHolder on the same object."));
			}

			return results;
		}

		#region Monobehaviour Methods

		private void OnDisable ()
		{
			if (!hasStarted) {
				return;
			}
			this.FireEvent ("Disabled", this);
			this.FireEvent ("IsEnabled", false);
			if (currentState != null) {
				currentState.Leave (new CATContext (this.gameObject));
				// Stop clears the current state while running, so it is cleared here to leave it
				// only once.
				if (this.IsRunning) {
					currentState = null;
				}
			}
			this.Stop ();
			// Reset so that a later ChangeState applies directly instead of queuing behind a
			// change whose FinishChange may not run.
			this.changingState = false;
		}

		private void OnEnable ()
		{
			if (!hasStarted) {
				return;
			}
			this.FireEvent ("Enabled", this);
			this.FireEvent ("IsEnabled", true);
			// After a disable while running, the state was cleared, so nothing is entered here.
			// Run is not called, so IsRunning stays false.
			if (currentState != null) {
				currentState.Enter (new CATContext (this.gameObject));
			}
			List<CATAction> childActions = StartActions;
			CATContext context = new CATContext (this.gameObject);
			for (int i = 0; i < childActions.Count; i++) {
				childActions [i].Run (context);
			}
		}

		protected override void OnDestroy ()
		{
			this.FireEvent ("Destroyed", this);
			base.OnDestroy ();
			// A pending delayed save is written now instead of waiting for the scheduled call.
			if (queuedSaveCall != null) {
				this.Save ().AddErrback (delegate(object err, object[] p) {
					Debug.LogError (err as System.Exception);
					return null;
				});
			}
			if (currentState != null) {
				currentState.Leave (new CATContext (this.gameObject));
			}
			this.Stop ();
			// FinishChange checks queuedStates for null, so a coroutine still pending finds
			// nothing to apply.
			queuedStates = null;
		}

		private void OnTriggerEnter (Collider col)
		{
			currentTrigger = col;
			this.FireEvent ("OnTriggerEnter", col);
		}

		private void OnTriggerExit (Collider col)
		{
			// Cleared on any exit, even while another collider is still inside.
			currentTrigger = null;
			this.FireEvent ("OnTriggerExit", col);
		}

		private void OnTriggerEnter2D (Collider2D col)
		{
			currentTrigger2D = col;
			// The 2D callbacks reuse the 3D event names, so the same listeners receive either
			// collider type.
			this.FireEvent ("OnTriggerEnter", col);
		}

		private void OnTriggerExit2D (Collider2D col)
		{
			currentTrigger2D = null;
			this.FireEvent ("OnTriggerExit", col);
		}

		private void OnCollisionEnter (Collision col)
		{
			currentCollision = col;
			this.FireEvent ("OnCollisionEnter", col);
		}

		private void OnCollisionExit (Collision col)
		{
			currentCollision = null;
			this.FireEvent ("OnCollisionExit", col);
		}

		private void OnCollisionEnter2D (Collision2D col)
		{
			currentCollision2D = col;
			this.FireEvent ("OnCollisionEnter", col);
		}

		private void OnCollisionExit2D (Collision2D col)
		{
			currentCollision2D = null;
			this.FireEvent ("OnCollisionExit", col);
		}

		private void OnMouseDown ()
		{
			this.mouseIsDown = true;
			this.FireEvent ("MouseDown", this);
		}

		private void OnMouseUp ()
		{
			this.mouseIsDown = false;
			this.FireEvent ("MouseUp", this);
		}

		private void OnMouseEnter ()
		{
			this.mouseIsOver = true;
			this.FireEvent ("OnMouseEnter", this);
		}

		private void OnMouseExit ()
		{
			this.mouseIsOver = false;
			this.FireEvent ("OnMouseExit", this);
		}

		private void OnMouseUpAsButton ()
		{
			this.FireEvent ("MouseUpAsButton", this);
		}

		private void OnBecameInvisible() {
			this.FireEvent ("IsVisible", false);
		}

		private void OnBecameVisible() {
			this.FireEvent ("IsVisible", true);
		}

		#endregion

		public virtual string GetTypeName (IStorageService service)
		{
			if (this.storageKeyType == StorageKeyType.InstanceName) {
				// Removes the "(Clone)" suffix so instantiated copies store under the same name as
				// the object they came from.
				return this.name.Replace ("(Clone)", string.Empty);
			} else {
				return GetType ().Name;
			}
		}

		public virtual List<string> GetStorageKeys (IStorageService service)
		{
			List<string> keys = StorageUtilities.GetGenericStorageKeys (this.storageLevel);
			keys.Add ("storageKey");
			return keys;
		}

		public Dictionary<string,object> GetState (IStorageService service)
		{
			Dictionary<string,object> state = new Dictionary<string, object>();
			if (string.IsNullOrEmpty (this.storageKey)) {
				// A key is generated once and kept in the field, so later saves reuse it.
				this.storageKey = Guid.NewGuid ().ToString ();
			}
			state ["storageKey"] = this.storageKey;
			StorageUtilities.AddGenericStorageKeys (this.storageLevel, state);
			state ["currentState"] = this.CurrentStateName;
			if (this.persistTransform) {
				state ["position"] = new List<float> () { this.transform.position.x, this.transform.position.y, this.transform.position.z };
				// Raw quaternion components in x, y, z, w order, not Euler angles.
				state ["rotation"] = new List<float> () { this.transform.rotation.x, this.transform.rotation.y, this.transform.rotation.z, this.transform.rotation.w };
			}

			// Get State from components
			Dictionary<string,object> componentStates = new Dictionary<string, object> ();
			// Components on this object are keyed by type name, so with two of the same name only
			// the last one is kept.
			var components = this.GetComponents<IStorable> ();
			for (var i = 0; i < components.Length; i++) {
				if ((components [i] as StateMachine) == this) {
					continue;
				}
				componentStates [components [i].GetTypeName (service)] = components [i].GetState (service);
			}
			state ["components"] = componentStates;

			// Get States from children.
			Dictionary<string,object> childStates = new Dictionary<string, object> ();
			var childComponents = this.GetComponentsInChildren<IStorable> (); 
			for (var i = 0; i < childComponents.Length; i++) {
				// GetComponentsInChildren includes this object and, by default, skips inactive
				// children. Components on this object were saved above, and CATCustomMonoBehaviour
				// ones are left out.
				if (childComponents [i] is CATCustomMonoBehaviour || (childComponents [i] as MonoBehaviour).gameObject == this.gameObject) {
					continue;
				}
				string goName = (childComponents [i] as MonoBehaviour).name;
				// Children are grouped by GameObject name, so children with the same name share
				// one entry, and same-named components in them overwrite each other.
				if (!childStates.ContainsKey (goName)) {
					childStates [goName] = new Dictionary<string, object> ();
				}
				componentStates = childStates [goName] as Dictionary<string, object>;
				componentStates [childComponents [i].GetTypeName (service)] = childComponents [i].GetState (service);
			}
			state ["children"] = childStates;

			return state;
		}

		public void SetState (IStorageService service, Dictionary<string,object> state)
		{
			this.storageKey = (string)state ["storageKey"];
			// Goes through the name setter, so the restored state is entered via ChangeState; an
			// unknown or empty name leaves the state unchanged.
			this.CurrentStateName = (string)state ["currentState"];

			if (this.persistTransform && state.ContainsKey("position")) {
				// Stored numbers may come back as double or int arrays depending on the storage
				// format. Quaternion order is x, y, z, w, as the save writes it.
				double[] posArray = state ["position"] as double[];
				// When the stored value is neither a double array nor an int array, the transform
				// keeps its current value.
				if (posArray != null) {
					this.transform.position = new Vector3 (Convert.ToSingle(posArray [0]), Convert.ToSingle(posArray [1]), Convert.ToSingle(posArray [2]));
				} else {
					int[] iposArray = state ["position"] as int[];
					if(iposArray != null) {
						this.transform.position = new Vector3 (Convert.ToSingle(iposArray [0]), Convert.ToSingle(iposArray [1]), Convert.ToSingle(iposArray [2]));
					}
				}
				posArray = state ["rotation"] as double[];
				if (posArray != null) {
					this.transform.rotation = new Quaternion (Convert.ToSingle(posArray [0]), Convert.ToSingle(posArray [1]), Convert.ToSingle(posArray [2]), Convert.ToSingle(posArray [3]));
				} else {
					int[] iposArray = state ["rotation"] as int[];
					if(iposArray != null) {
						this.transform.rotation = new Quaternion (Convert.ToSingle(iposArray [0]), Convert.ToSingle(iposArray [1]), Convert.ToSingle(iposArray [2]), Convert.ToSingle(iposArray [3]));
					}
				}
			}

			// Reads the same layout GetState writes, with components keyed by type name on this
			// object.
			Dictionary<string,object> componentStates = state ["components"] as Dictionary<string, object>;
			var components = this.GetComponents<IStorable> ();
			for (var i = 0; i < components.Length; i++) {
				if ((components [i] as StateMachine) == this) {
					continue;
				}
				components [i].SetState (service, componentStates [components [i].GetTypeName (service)] as Dictionary<string,object>);
			}

			// Set States on children.
			Dictionary<string,object> childStates = state ["children"] as Dictionary<string, object>;
			var childComponents = this.GetComponentsInChildren<IStorable> (); 
			for (var i = 0; i < childComponents.Length; i++) {
				string goName = (childComponents [i] as MonoBehaviour).name;
				// Children whose name has no saved entry are skipped, along with this object's own
				// components and CATCustomMonoBehaviour ones.
				if (childComponents [i] is CATCustomMonoBehaviour || !childStates.ContainsKey (goName) || (childComponents [i] as MonoBehaviour).gameObject == this.gameObject) {
					continue;
				}
				componentStates = childStates [goName] as Dictionary<string, object>;
				childComponents [i].SetState (service, componentStates [childComponents [i].GetTypeName (service)] as Dictionary<string,object>);
			}
		}

		public Deferred Save () {
			if (this.storageLevel == StorageLevel.None) {
				// If object has storage level of NO, don't bother.
				return Deferred.Succeed(true);
			}
			// Cancels the delayed save from QueueSave, since this save covers it.
			if (queuedSaveCall != null) {
				// Kill the queue
				queuedSaveCall = null;
			}
			var conductor = Conductor.GetConductor ();
			if (conductor == null) {
				return Deferred.Fail( new System.Exception("No storage service."));
			}
			IStorageService service = conductor.GetLocalServiceByInterface<IStorageService> ();
			if (service == null) {
				return Deferred.Fail( new System.Exception("No storage service."));
			}
			// storeInList chooses between updating this object as an item of a list and saving it
			// on its own.
			if (this.storeInList) {
				return service.UpdateListItem (this);
			} else {
				return service.Save (this);
			}
		}
	}
}
