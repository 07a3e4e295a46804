/*
 * Turns each target object into a door whose open, closed and locked state lives in CAT values,
 * driven by "Open", "Close", "Toggle", "OnSwitchOn" and "OnSwitchOff" events received while the
 * action runs. Run stores the context, starts the child traps and subscribes to every event
 * manager on the targets; Stop undoes both. Open checks the lock and key, triggers traps and child
 * actions, then moves the context's targets by a scene load, an area entry or a direct jump to a
 * destination door. Close runs the Stop-typed children instead. Open, Close and CanOpen all read
 * runContext, so Run must have happened first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using EldeVia;
using EldeVia.Audio;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.CAT.Extensions;
using EldeVia.Areas;
using EldeVia.Realms;
using EldeVia.RPG.Inventory;

namespace EldeVia.RPG.InteractiveObjects
{

	[CATegory("Action/RPG/Interactive Objects")]
	[CATDescription("Causes the target to act like a Door that can be opened, locked, and/or trapped.",
	                "target: The object to make into a Door.",
	                "requiredKeyName: If set, an object with this name will be required to unlock the Door before it can be opened.",
	                "destroyKeyOnUse: If set, the key object wil be destroyed when unlocking the Door.",
	                "isOpen: Whether the Door is open or not.",
	                "isOpenOnly: If set, the chest can only be opened.",
	                "isLocked: Whether the Door is locked or not.",
	                "unlockWhenKeyIsUsed: Automatically unlock the Door if the key is used. Otherwise it is just opened.",
					"destinationScene: load a new scene when traversing the door",
	                "mode: Type of scene loading to use when destination scene is set.",
	                "loadProgress: When loading a scene asynchronously, the progress will be stored here.",
	                "destinationAreaID: The ID of the Area to transport to after traversing the door.",
	                "destinationRealmID: The ID of the Realm to transport to after traversing the door.",
	                "destinationDoor: The Door to transport to when traversing.",
	                "openAnimationTrcigger: The animation parameter to trigger when opening.",
	                "closeAnimationTrigger: The animation parameter to trigger when closing.",
	                "animationTarget: The game object with an Animator to trigger animations on.",
	                "closedColliderTarget: A collider to enable when the Door is closed.",
	                "conditionEvaluationRequirement: How many conditions must be true for the Door to be opened.",
	                "soundTarget: The game object to attach sounds to.",
	                "audioMixerGroup: The mixer group to use.",
	                "openSound: Sound to play when opening",
	                "openSound: Sound to play when locked",
	                "closeSound: Sound to play when closing"
	)]
	[CATAllowSubObjects(typeof(CATAction), typeof(CATCondition))]
	[CATAllowChildActionTypes(CATActionType.Stop)]
	public class DoorBehavior : CATAction {

		[Tooltip("The object to make into a door.")]
		public CATarget target;

		[Tooltip("If set, an object with this name will be required to unlock the door before it can be opened.")]
		public StringValue requiredKeyName;

		[Tooltip("If set, the key object wil be destroyed when unlocking the door.")]
		public BoolValue destroyKeyOnUse;

		[Tooltip("If set, the door can only be opened.")]
		public BoolValue isOpenOnly;

		[Tooltip("Whether the door is open or not.")]
		public BoolValue isOpen;

		[Tooltip("Whether the door is locked or not.")]
		public BoolValue isLocked;

		[Tooltip("Automatically unlock the door if the key is used. Otherwise it is just opened.")]
		public BoolValue unlockWhenKeyIsUsed;

		[Tooltip("load a new scene when traversing the door")]
		public StringValue destinationScene;

		[Tooltip("Type of scene loading to use when destination scene is set.")]
		public LoadSceneMode mode = LoadSceneMode.Single;

		[Tooltip("When loading a scene asynchronously, the progress will be stored here.")]
		public ValueReference loadProgress;

		[Tooltip("The ID of the Area to transport to after traversing the door.")]
		public StringValue destinationAreaID;

		[Tooltip("The ID of the Realm to transport to after traversing the door.")]
		public StringValue destinationRealmID;

		[Tooltip("The Door to transport to when traversing.")]
		public CATarget destinationDoor = new CATarget(CATargetType.None);
		
		[Tooltip("The animation parameter to trigger when opening.")]
		public StringValue openAnimationTrigger;

		[Tooltip("The animation parameter to trigger when closing.")]
		public StringValue closeAnimationTrigger;

		[Tooltip("The game object with an Animator to trigger animations on.")]
		public CATarget animationTarget = new CATarget();

		[Tooltip("A collider to enable when the Door is closed.")]
		public CATarget closedColliderTarget = new CATarget(CATargetType.None);
		
		[Tooltip("How many conditions must be true for the door to be opened.")]
		public EvaluationRequirement conditionEvaluationRequirement = EvaluationRequirement.Any;

		[Header("Sound")]

		[Tooltip("The game object to attach sounds to.")]
		public CATarget soundTarget = new CATarget();

		[Tooltip("The mixer group to use.")]
		public AudioMixerGroupValue audioMixerGroup;

		[Tooltip("Audio options.")]
		public AudioSourceOptions audioSourceOptions;

		[Tooltip("Sound to play when opening")]
		public AudioClipValue openSound;

		[Tooltip("Sound to play when locked")]
		public AudioClipValue lockedSound;

		[Tooltip("Sound to play when closing")]
		public AudioClipValue closeSound;

		private List<EventSubscription> subs;

		// The context from Run, whose owner Open and Close resolve the door's own targets with.
		private CATContext runContext;





		// The action stays running until stopped, so the event subscriptions made in Run outlive
		// the Run call itself.
		public override bool IsContinuous {
			get { return true; }
		}

		// These children run on open: every child action except Stop-typed ones and traps, which
		// Open triggers separately.
		public List<CATAction> Actions {
			get { return FilterChildren<CATAction>(act => !act.HasActionType(CATActionType.Stop) && (act as TrapBehavior) == null); }
		}

		// Children flagged Stop run on close, and Open stops any of them still running.
		public List<CATAction> CloseActions {
			get { return FilterChildren<CATAction>(act => act.HasActionType(CATActionType.Stop)); }
		}

		public List<CATCondition> Conditions {
			get { return FilterChildren<CATCondition>(); }
		}

		public List<TrapBehavior> Traps {
			get { return FilterChildren<TrapBehavior>(); }
		}





		// A second Run while already running only calls the base, so traps are not restarted and
		// events are not subscribed twice. Each event is subscribed on every CATEventManager of
		// every target object. The handlers capture this Run's context, which Open and Close then
		// re-wrap with the stored owner.
		public override Deferred Run(CATContext context)
		{
			if (IsRunning) { return base.Run(context); }
			var defer = base.Run(context);
			runContext = context;
			var traplist = Traps;
			for (int i = 0; i < traplist.Count; i++) {
				traplist[i].Run(context);
			}

			subs = new List<EventSubscription>();

			target.WithTargets(context, (obj) => {
				var mgrs = obj.GetComponents<CATEventManager>();
				for (int i = 0; i < mgrs.Length; i++) {

					subs.Add(mgrs[i].Subscribe("Open", (evt) => {
						Open(context);
					}));

					subs.Add(mgrs[i].Subscribe("Close", (evt) => {
						Close(context);
					}));

					subs.Add(mgrs[i].Subscribe("Toggle", (evt) => {
						Toggle(context);
					}));

					subs.Add(mgrs[i].Subscribe("OnSwitchOn", (evt) => {
						Open(context);
					}));

					subs.Add(mgrs[i].Subscribe("OnSwitchOff", (evt) => {
						Close(context);
					}));
				}
			});
			
			return defer;
		}

		// Only a running instance has subscriptions to release. subs is then set to null so that a
		// later Run builds a fresh list, and traps are stopped after the event handlers are gone.
		public override bool Stop()
		{
			if (!IsRunning) {
				return base.Stop();
			}

			for (int i = 0; i < subs.Count; i++) {
				subs[i].Unsubscribe();
			}
			subs = null;
			var traplist = Traps;
			for (int i = 0; i < traplist.Count; i++) {
				traplist[i].Stop();
			}
			
			return base.Stop();
		}

		// Reports whether Open would pass its lock check and conditions, without removing a key or
		// changing any state. When the door is locked, it succeeds with false unless some target
		// of the context has an InventoryManager holding the key name. Otherwise the result is the
		// child conditions checked against conditionEvaluationRequirement.
		public Deferred CanOpen(CATContext context)
		{
			context = new CATContext(context, runContext.owner);
			if (isLocked.GetValue(context)) {

				string key = requiredKeyName.GetValue(context);
				bool usedItem = false;
				context.WithTargets((obj) => {
					// Once one inventory has matched, the remaining targets are skipped.
					if (usedItem) {
						return;
					}

					var inv = obj.GetComponent<InventoryManager>();
					if (inv == null) {
						return;
					}

					if (inv.HasItem(key)) {
						usedItem = true;
					}
				});
				
				if (!usedItem) {
					return Deferred.Succeed(false);
				}
			}

			return CheckConditions(Conditions, context, new List<GameObject>(), conditionEvaluationRequirement);
		}

		// An open door closes unless it is open-only. Every other case goes to Open, which returns
		// true at once for a door that is already open, so toggling an open open-only door changes
		// nothing.
		public Deferred Toggle(CATContext context)
		{
			if (isOpen.GetValue(context) && !isOpenOnly.GetValue(context)) {
				return Close(context);
			}

			return Open(context);
		}

		// Nothing is played when the clip, the Conductor or its audio service is missing.
		private void PlaySound(CATContext context, AudioClip clip)
		{
			if (clip == null) {
				return;
			}

			var conductor = Conductor.GetConductor();
			if (conductor == null) {
				return;
			}

			var asvc = conductor.GetLocalServiceByInterface<IAudioService>();
			if (asvc == null) {
				return;
			}

			// The clip is played once at each sound target object.
			soundTarget.WithTargets(context, (obj) => {
				asvc.PlayClip(clip, obj, audioMixerGroup.GetValue(context), audioSourceOptions);
			});

			// A None target also plays the clip once with no object to attach it to.
			if (soundTarget.type == CATargetType.None) {
				asvc.PlayClip(clip, audioMixerGroup.GetValue(context), audioSourceOptions);
			}
		}

		// Returns true immediately for a door that is already open, and false with the locked
		// sound when the lock holds. Otherwise it gathers the key removal, trap, child-action and
		// travel deferreds into one result. The collider, isOpen, OnOpen and sound changes happen
		// right away, before those deferreds finish.
		public Deferred Open(CATContext context)
		{
			context = new CATContext(context, runContext.owner);
			if (isOpen.GetValue(context)) {
				return Deferred.Succeed(true);
			}

			List<Deferred> dlist = new List<Deferred>();

			if (isLocked.GetValue(context)) {
				string key = requiredKeyName.GetValue(context);
				// A locked door with no key name fails every time; Open itself never unlocks it.
				if (string.IsNullOrEmpty(key)) {
					PlaySound(context, lockedSound.GetValue(context));
					return Deferred.Succeed(false);
				}

				bool usedItem = false;
				// Searches the context's targets for the first InventoryManager that holds the
				// key. When destroyKeyOnUse is set, its removal deferred joins the gathered
				// result.
				context.WithTargets((obj) => {
					if (usedItem) {
						return;
					}

					var inv = obj.GetComponent<InventoryManager>();
					if (inv == null) {
						return;
					}

					if (inv.HasItem(key)) {
						usedItem = true;
						if (destroyKeyOnUse.GetValue(context)) {
							dlist.Add(inv.RemoveItem(inv.GetItemByName(key)));
						}
					}
				});

				if (!usedItem) {
					PlaySound(context, lockedSound.GetValue(context));
					return Deferred.Succeed(false);
				}

				// Without unlockWhenKeyIsUsed the door stays locked, so every later Open needs the
				// key again.
				if (unlockWhenKeyIsUsed.GetValue(context)) {
					isLocked.SetValue(context, false);
				}
			}

			// Close actions still running from an earlier close are stopped before the open
			// actions start.
			StopTheseActions(CloseActions);

			var traplist = Traps;
			for (int i = 0; i < traplist.Count; i++) {
				dlist.Add(traplist[i].Trigger(context));
			}

			// The trigger is set only on Animators that declare that parameter; other targets are
			// skipped.
			string opena = openAnimationTrigger.GetValue(context);
			if (!string.IsNullOrEmpty(opena)) {
				animationTarget.WithTargets(context, (obj) => {
					Animator anmtr = obj.GetComponent<Animator>();
					if (anmtr != null && anmtr.HasParameter(opena)) {
						anmtr.SetTrigger(opena);
					}
				});
			}

			dlist.Add(RunActions(Actions, context));

			// Travel is picked in this order: a scene name wins, then realm plus area, then an
			// area alone in the current realm. Otherwise the context's targets move straight to
			// destinationDoor if it resolves to an object.
			string dest_scene = destinationScene.GetValue(context);
			string dest_realm = destinationRealmID.GetValue(context);
			string dest_area = destinationAreaID.GetValue(context);
			if (!string.IsNullOrEmpty(dest_scene)) {
				Deferred defer = new Deferred();
				// Run on the Conductor, which a Single load does not destroy.
				Conductor.GetConductor().StartCoroutine(DoLoadScene(context, defer));
				dlist.Add(defer);
			}
			else if (!string.IsNullOrEmpty(dest_realm) && !string.IsNullOrEmpty(dest_area)) {
				// With no Conductor, the realm and area travel is skipped and the door still
				// opens.
				var conductor = Conductor.GetConductor();
				if (conductor != null) {
					var asvc = conductor.GetLocalServiceByInterface<IAreaService>();
					// The destination door's name is passed to EnterArea. After entry, the
					// callback moves the context's targets onto that door when it is found and
					// passes the result through unchanged.
					dlist.Add(asvc.EnterArea(dest_realm, dest_area, destinationDoor.named)
									.AddCallback((res, p) => {
										GameObject dest = destinationDoor.First(context);
										if (dest != null) {
											context.WithTargets((obj) => {
												obj.transform.position = dest.transform.position;
											});
										}

										return res;
									})
					);
				}
			}
			else if (!string.IsNullOrEmpty(dest_area)) {
				var conductor = Conductor.GetConductor();
				if (conductor != null) {
					var asvc = conductor.GetLocalServiceByInterface<IAreaService>();
					// The realm ID comes from the realm service's current value, so only the area
					// changes.
					var rsvc = conductor.GetLocalServiceByInterface<IRealmService>();

					dlist.Add(asvc.EnterArea(rsvc.GetRealmID(), dest_area, destinationDoor.named)
									.AddCallback((res, p) => {
										GameObject dest = destinationDoor.First(context);
										if (dest != null) {
											context.WithTargets((obj) => {
												obj.transform.position = dest.transform.position;
											});
										}

										return res;
									})
					);
				}
			}
			else {
				GameObject dest = destinationDoor.First(context);
				if (dest != null) {
					context.WithTargets((obj) => {
						obj.transform.position = dest.transform.position;
					});
				}
			}
			
			// Closed-state colliders are deactivated and isOpen is set before the OnOpen event
			// fires, so listeners see the door as open.
			closedColliderTarget.WithTargets(context, (obj) => {
				obj.SetActive(false);
			});

			isOpen.SetValue(context, true);

			target.WithTargets(context, (obj) => {
				var mgrs = obj.GetComponents<CATEventManager>();
				for (int i = 0; i < mgrs.Length; i++) {
					mgrs[i].FireEvent("OnOpen", this);
				}
			});

			PlaySound(context, openSound.GetValue(context));

			return Deferred.GatherResults(dlist);
		}

		// Loads the destination scene and writes its progress to loadProgress each frame until it
		// is done. It then moves the context's targets to destinationDoor in the new scene and
		// completes dfrd with true.
		private IEnumerator DoLoadScene(CATContext context, Deferred dfrd)
		{
			AsyncOperation sync = null;

			// A -1 index means no keyword was matched. Only the names "current", "next" and
			// "previous" themselves are relative. For example, with active build index 3, "next"
			// loads 4 and "previous" loads 2.
			int sceneIndex = -1;
			string sceneName = destinationScene.GetValue(context);
			if (sceneName == "current") {
				sceneIndex = UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex;
			}
			else if (sceneName == "next") {
				sceneIndex = UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex + 1;
			}
			else if (sceneName == "previous") {
				sceneIndex = UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex - 1;
			}

			// A keyword index is used as it is. Otherwise a numeric string such as "7" loads build
			// index 7, and anything else is loaded by name.
			if (sceneIndex > -1 || int.TryParse(sceneName, out sceneIndex)) {
				sync = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(sceneIndex, mode);
			}
			else {
				sync = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(sceneName, mode);
			}

			if (sync == null) {
				Debug.LogError("Could not load scene: '" + sceneName + "'. Check the Validation to make sure the scene name or index is valid.", gameObject);
				yield break;
			}

			sync.allowSceneActivation = false;

			WaitForEndOfFrame wait = new WaitForEndOfFrame();
			while (!sync.isDone) {
				if (sync != null && loadProgress != null) {
					loadProgress.SetValue(context, sync.progress);
				}

				sync.allowSceneActivation = true;

				yield return wait;
			}
			// One more frame passes after the load finishes before destinationDoor is looked up.
			yield return null;

			GameObject dest = destinationDoor.First(context);
			if (dest != null) {
				context.WithTargets((obj) => {
					obj.transform.position = dest.transform.position;
				});
			}

			dfrd.Callback(true);
		}

		// Returns true without acting when the door is already closed or is open-only. Otherwise
		// it stops the open actions, re-enables the closed-state colliders, runs the Stop-typed
		// children and clears isOpen before OnClose fires. The result gathers only the close
		// actions.
		public Deferred Close(CATContext context)
		{
			context = new CATContext(context, runContext.owner);
			if (!isOpen.GetValue(context) || isOpenOnly.GetValue(context)) {
				return Deferred.Succeed(true);
			}

			StopTheseActions(Actions);

			List<Deferred> dlist = new List<Deferred>();

			string opena = closeAnimationTrigger.GetValue(context);
			if (!string.IsNullOrEmpty(opena)) {
				animationTarget.WithTargets(context, (obj) => {
					Animator anmtr = obj.GetComponent<Animator>();
					if (anmtr != null && anmtr.HasParameter(opena)) {
						anmtr.SetTrigger(opena);
					}
				});
			}

			closedColliderTarget.WithTargets(context, (obj) => {
				obj.SetActive(true);
			});

			dlist.Add(RunActions(CloseActions, context));

			isOpen.SetValue(context, false);

			target.WithTargets(context, (obj) => {
				var mgrs = obj.GetComponents<CATEventManager>();
				for (int i = 0; i < mgrs.Length; i++) {
					mgrs[i].FireEvent("OnClose", this);
				}
			});

			PlaySound(context, closeSound.GetValue(context));

			return Deferred.GatherResults(dlist);
		}

		// Writes the lock flag directly, with no sound, event or key check.
		public void SetLocked(CATContext context, bool locked)
		{
			isLocked.SetValue(context, locked);
		}

		// The validation results of each listed field are appended to the base results.
		public override List<ValidationResult> Validate()
		{
			var results = base.Validate();
			results.AddRange(ValidateField("target"));
			results.AddRange(ValidateField("requiredKeyName"));
			results.AddRange(ValidateField("destroyKeyOnUse"));
			results.AddRange(ValidateField("isOpen"));
			results.AddRange(ValidateField("isLocked"));
			results.AddRange(ValidateField("unlockWhenKeyIsUsed"));
			results.AddRange(ValidateField("destinationScene"));
			results.AddRange(ValidateField("loadProgress"));
			results.AddRange(ValidateField("destinationAreaID"));
			results.AddRange(ValidateField("destinationRealmID"));
			results.AddRange(ValidateField("destinationDoor"));
			results.AddRange(ValidateField("openAnimationTrigger"));
			results.AddRange(ValidateField("closeAnimationTrigger"));
			results.AddRange(ValidateField("animationTarget"));
			results.AddRange(ValidateField("closedColliderTarget"));
			results.AddRange(ValidateField("soundTarget"));
			results.AddRange(ValidateField("audioMixerGroup"));
			results.AddRange(ValidateField("openSound"));
			results.AddRange(ValidateField("lockedSound"));
			results.AddRange(ValidateField("closeSound"));
			return results;
		}
	}

}
