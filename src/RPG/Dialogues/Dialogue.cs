namespace EldeVia.RPG.Dialogues {
	using EldeVia.CAT;
	using EldeVia.CAT.Values;
	using System;
	using System.Collections.Generic;
	using System.Collections;
	using UnityEngine;
	using EldeVia.Storage;

	public enum DialogPlaybackType { SingleLine, Sequential, ConditionalSingleLine, RandomConditionedLine }

	/// <summary>
	/// Plays its child DialogueLines in child order. Each step shows the first line, from a start
	/// index onward, whose conditions all pass. It also runs its own non-Stop actions on show and
	/// its Stop actions on hide.
	/// </summary>
	[CATegory("RPG/Dialogues"), CATAllowChildActionTypes(CATActionType.Stop),
	 CATAllowSubObjects(typeof(DialogueLine), typeof(CATAction), typeof(CATCondition))]
	public class Dialogue : CATEventManager {
		public DialogPlaybackType playbackType;
		public GameObjectValue overrideSpeechBubblePrefab = new GameObjectValue(CATargetType.None);
		public GameObjectValue overrideDialogWindow = new GameObjectValue(CATargetType.None);
		public BoolValue restartOnExit = new BoolValue(true);
		public DialogueLineDisplayType overrideDisplayType;
		public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;
		public StorageLevel storageLevel;
		public string dialogueID; // Used to track which dialogue this is, if multiple that are keyed to this character are active, and stored

		/// <summary>
		/// Stays null when storageLevel is None (temporary) or no dialogue service is found. Every use
		/// below is null-guarded, so viewed and chosen tracking is silently skipped in that case.
		/// </summary>
		private DialogueState currentState;

		private Deferred showDeferred;
		private CATContext cachedContext;

		private EventSubscription reloadSub; // For reloading the state

		private DialogueManager manager;

		public DialogueLine currentLine { get; set; }

		/// <summary>
		/// Gets a value indicating whether this instance is showing.
		/// </summary>
		/// <value><c>true</c> if this instance is showing; otherwise, <c>false</c>.</value>
		public bool IsShowing { get { return showDeferred != null; } }

		/// <summary>
		/// Persistent dialogues load their state here and reload it whenever a
		/// "LoadedDialogueState" event carries a matching StorageLevel. Temporary ones never load
		/// or save.
		/// </summary>
		protected override void Start () {
			manager = GetComponentInParent<DialogueManager>();
			if(storageLevel != StorageLevel.None) {
				LoadState();
				// Subscribe to reloads
				reloadSub = SubscribeGlobal("LoadedDialogueState", (evt) => {
					StorageLevel sl = (StorageLevel)evt.data;
					if(sl == storageLevel) {
						LoadState();
					}
				});
			}

			base.Start();
		}

		private void LoadState() {
			Conductor conductor = Conductor.GetConductor();
			if(conductor == null) {
				Debug.LogError("No conductor.", gameObject);
				return;
			}

			IDialogueService sds = conductor.GetLocalServiceByInterface<IDialogueService>();
			if(sds == null) {
				Debug.LogError("No storage service.", gameObject);
				return;
			}

			currentState = sds.GetDialogueState(this);
		}

		/// <summary>
		/// Gets the child DialogLines of this object.
		/// </summary>
		public List<DialogueLine> Lines { get { return FilterChildren<DialogueLine>(); } }

		/// <summary>
		/// Gets the non-stop child actions of this object.
		/// </summary>
		public List<CATAction> Actions { get { return FilterChildren<CATAction>((a) => { return !a.HasActionType(CATActionType.Stop); } ); } }

		/// <summary>
		/// Gets the child actions of this object as marked by Stop.
		/// </summary>
		public List<CATAction> StopActions { get { return FilterChildren<CATAction>((a) => { return a.HasActionType(CATActionType.Stop); } ); } }

		/// <summary>
		/// Gets the condition children of this dialogue.
		/// </summary>
		/// <value>The conditions.</value>
		public List<CATCondition> Conditions { get { return FilterChildren<CATCondition>(); } }

		/// <summary>
		/// Determines whether this instance is available in the specified context.
		/// </summary>
		public Deferred IsAvailable(CATContext context) {
			return CheckConditions(Conditions, context, new List<GameObject>(), evaluationRequirement);
		}

		/// <summary>
		/// Shows the Dialogue using the specified context.
		/// </summary>
		/// <param name="context">Context.</param>
		public Deferred Show(CATContext context, DialogueLineDisplayType dtype, GameObject toSpawn, Transform parent) {
			// Marked as activated even when the call returns early because the dialogue is already
			// showing.
			if(currentState != null) {
				currentState.DialogueActivated = true;
			}

			// Repeated calls share one deferred until Hide resolves it and clears it.
			if(showDeferred != null) {
				return showDeferred; // Already showing
			}

			showDeferred = new Deferred();

			// Starts again from the first passing line when nothing is current or restartOnExit
			// holds. Otherwise it resumes the stored currentLine, which a SkipToLine call made
			// while hidden may have set.
			if(currentLine == null || restartOnExit.GetValue(context)) {
				List<DialogueLine> lines = Lines;
				if(lines.Count > 0) {
					Deferred defer = new Deferred();

					// The line search is a coroutine, so showDeferred is returned before a line is
					// chosen. If no line passes, it resolves with false.
					StartCoroutine(FindNextLine(0, defer));

					defer.AddCallback((res, o) => {
						if(res == null) {
							Deferred failed = showDeferred;
							showDeferred = null;
							failed.Callback(false);
							return res;
						}
						currentLine = res as DialogueLine;

						FinishShow(context, dtype, toSpawn, parent);

						return res;
					});

					return showDeferred;
				}
			}

			return FinishShow(context, dtype, toSpawn, parent);
		}

		public Deferred ShowPooled(CATContext context) {
			if(currentState != null) {
				currentState.DialogueActivated = true;
			}

			if(showDeferred != null) {
				return showDeferred; // Already showing
			}

			showDeferred = new Deferred();

			if(currentLine == null || restartOnExit.GetValue(context)) {
				List<DialogueLine> lines = Lines;
				if(lines.Count > 0) {
					Deferred defer = new Deferred();

					StartCoroutine(FindNextLine(0, defer));

					defer.AddCallback((res, o) => {
						if(res == null) {
							Deferred failed = showDeferred;
							showDeferred = null;
							failed.Callback(false);
							return res;
						}
						currentLine = res as DialogueLine;

						FinishShowPooled(context);

						return res;
					});
					return showDeferred;
				}
			}

			return FinishShowPooled(context);
		}

		private Deferred FinishShow(CATContext context, DialogueLineDisplayType dtype, GameObject toSpawn, Transform parent) {
			Conductor conductor = Conductor.GetConductor();
			IDialogueService dsvc = conductor != null ? conductor.GetLocalServiceByInterface<IDialogueService>() : null;

			// Marks to revert to if the overrides are null
			DialogueLineDisplayType tmpDtype = dtype;

			// A non-Default override replaces the caller's prefab and parent with the service
			// defaults for that display type.
			if(overrideDisplayType != DialogueLineDisplayType.Default) {
				dtype = overrideDisplayType;
				if(conductor != null && dsvc != null) {
					if(dtype == DialogueLineDisplayType.SpeechBubble) {
						toSpawn = dsvc.GetDefaultSpeechBubblePrefab(context);
						parent = GetComponentInParent<DialogueManager>().transform;
					} else if(dtype == DialogueLineDisplayType.Windowed) {
						toSpawn = dsvc.GetDefaultDialogWindow(context);
						parent = dsvc.GetWindowParent(context);
					}
				}
			}

			// Determine the dialog window, either with the level default or the override window
			GameObject dialogWindow = null;
			// The dialogue's own prefab wins when set. When it is not set, dtype reverts to the
			// caller's type, while toSpawn and parent keep whatever the step above chose.
			if(dtype == DialogueLineDisplayType.Windowed) {
				dialogWindow = overrideDialogWindow.GetValue(context);
				if(dialogWindow != null) {
					toSpawn = dialogWindow;
				} else {
					dtype = tmpDtype;
				}
			} else if(dtype == DialogueLineDisplayType.SpeechBubble) {
				dialogWindow = overrideSpeechBubblePrefab.GetValue(context);
				if(dialogWindow != null) {
					toSpawn = dialogWindow;
				} else {
					dtype = tmpDtype;
				}
			}

			// DialogueLine.ShowDelay reads this scope entry to find the dialogue to advance or
			// hide.
			context.scope["Dialogue"] = new DialogueValue(this);

			// Later callbacks, skips and condition searches all run against this context, not the
			// caller's.
			cachedContext = context;

			if(dsvc != null) {
				dsvc.ActiveDialogue = this;
			}
			// HandleNextDialogue runs once the line's deferred resolves, which Hide triggers only
			// with notify true.
			currentLine.Show(context, dtype, toSpawn, parent).AddCallback(HandleNextDialogue, cachedContext);

			// Trigger actions
			RunActions(Actions, context);

			return showDeferred;
		}

		private Deferred FinishShowPooled(CATContext context) {
			Conductor conductor = Conductor.GetConductor();
			IDialogueService dsvc = conductor != null ? conductor.GetLocalServiceByInterface<IDialogueService>() : null;

			context.scope["Dialogue"] = new DialogueValue(this);

			cachedContext = context;
			if(dsvc != null) {
				dsvc.ActiveDialogue = this;
			}
			// Pooled path: it ignores display types and overrides and always uses a speech bubble
			// from the manager's pool.
			currentLine.Show(context, manager.AcquirePooledSpeechBubble(context)).AddCallback(HandleNextDialogue);

			// Trigger actions
			RunActions(Actions, context);
			return showDeferred;
		}

		/// <summary>
		/// Skips to the line of the specified name
		/// </summary>
		/// <param name="lineName">Line name.</param>
		public void SkipToLine(CATContext context, string lineName) {
			if(showDeferred == null) {
				return; // Not currently showing
			}

			List<DialogueLine> lines = Lines;
			DialogueLine line = null;
			for(int i = 0; i < lines.Count; i++) {
				if(lines[i].name == lineName) {
					line = lines[i];
					break;
				}
			}

			if(line == null) {
				Debug.LogWarning("No dialogue line named " + lineName, gameObject);
				return;
			}

			// The window is kept (destroyWindow false) and handed to the target line, so the skip
			// reuses the same bubble or window.
			GameObject windowGO = currentLine.window;
			currentLine.Hide(cachedContext, false, false).AddCallback((object res2, object[] par) => {
				currentLine = line;
				currentLine.Show(cachedContext, windowGO).AddCallback(HandleNextDialogue);
				return res2;
			});
		}

		/// <summary>
		/// Skips to the line of the child at the specified index
		/// </summary>
		/// <param name="index">Index.</param>
		public void SkipToLine(CATContext context, int index) {
			if(index < 0) {
				return;
			}
			List<DialogueLine> lines = Lines;
			if(index >= lines.Count) {
				return;
			}

			if(currentLine != null && showDeferred != null) {
				GameObject windowGO = currentLine.window;
				currentLine.Hide(cachedContext, false, false).AddCallback((object res2, object[] par) => {
					currentLine = lines[index];
					currentLine.Show(cachedContext, windowGO).AddCallback(HandleNextDialogue);
					return res2;
				});
			} else {
				// Not showing, so this only sets where the next Show resumes. It has no effect if
				// restartOnExit is true.
				currentLine = lines[index];
			}
		}

		/// <summary>
		/// Hides the current line.
		/// </summary>
		public void Hide(CATContext context) {
			if(currentLine != null) {
				// The window is destroyed only when lines don't accumulate. Accumulated bubbles
				// stay in place.
				currentLine.Hide(context, !manager.accumulateLines, false);
			}

			// Stop actions
			List<CATAction> actions = Actions;
			for(int i = 0; i < actions.Count; i++) {
				actions[i].Stop();
			}

			// Run exit actions
			RunActions(StopActions, context);

			Save();

			Conductor conductor = Conductor.GetConductor();
			IDialogueService dsvc = conductor != null ? conductor.GetLocalServiceByInterface<IDialogueService>() : null;
			if(dsvc != null) {
				dsvc.ActiveDialogue = null;
			}

			// Resolve first, then clear, so a later Show creates a fresh deferred instead of
			// returning this one.
			if(showDeferred != null) {
				showDeferred.Callback(true);
				showDeferred = null;
			}
		}

		/// <summary>
		/// Moves to the next line, if no response was chosen
		/// </summary>
		public void MoveNext(CATContext context) {
			// A line with responses advances only through a response, never through MoveNext.
			if(currentLine.Responses.Count > 0) {
				return;
			}
			HandleNextDialogue(null, null);
		}

		private void Save() {
			if(storageLevel != StorageLevel.None && currentState != null) {
				currentState.Save();
			}
		}

		/// <summary>
		/// Advances to the first passing line after the current one in child order. A null search
		/// result means the end of the dialogue.
		/// </summary>
		private object HandleNextDialogue(object res, object[] args) {
			if(currentLine == null) {
				// Hide
				Hide(cachedContext);
				return res;
			}
			List<DialogueLine> lines = Lines;
			int nextIndex = lines.IndexOf(currentLine) + 1;

			Deferred defer = new Deferred();
			StartCoroutine(FindNextLine(nextIndex, defer));

			defer.AddCallback((r, x) => {
				GameObject currentGo;

				if(r == null) {
					if(!manager.accumulateLines) {
						Hide(cachedContext);
					}
					return r;
				}

				// When accumulating, each new line gets a fresh pooled bubble and the previous one
				// is left visible.
				if(manager.accumulateLines) {
					currentGo = manager.AcquirePooledSpeechBubble(cachedContext);
				} else {
					currentGo = currentLine.window;
				}

				currentLine.Hide(cachedContext, false, false).AddCallback((object res2, object[] par) => {
					currentLine = r as DialogueLine;
					currentLine.Show(cachedContext, currentGo).AddCallback(HandleNextDialogue);
					return res2;
				});
				return r;
			});

			return res;
		}

		/// <summary>
		/// Checks run one line at a time, each awaited before the next. For example, with lines A,
		/// B, C and index 1, it checks B and then C, and reports null if neither passes.
		/// </summary>
		private IEnumerator FindNextLine(int index, Deferred dfrd) {
			List<DialogueLine> lines = Lines;
			while(index < lines.Count) {
				Deferred defer = lines[index].CheckConditions(cachedContext);
				yield return defer;

				if((bool)defer.result) {
					dfrd.Callback(lines[index]);
					yield break;
				}

				index++;
			}
			dfrd.Callback(null);
		}

		/// <summary>
		/// Keys are line GameObject names, as passed by DialogueLine.SetLineViewed.
		/// </summary>
		public void SetLineShown(string lineID) {
			currentState?.AddToLinesViewed(lineID);
		}

		public void SetResponseChosen(string responseID) {
			currentState?.AddToResponsesChosen(responseID);
		}

		protected override void OnDestroy () {
			// Flushes pending state even for dialogues that are destroyed without being hidden.
			currentState?.SaveIfChangesPending();

			if(reloadSub != null) { 
				reloadSub.Unsubscribe();
			}

			base.OnDestroy();
		}
	}

	[Serializable]
	public class DialogueValue : CATValue<Dialogue> {
		public DialogueValue() {

		}

		public DialogueValue(CATargetType targetType) : base(targetType) {

		}

		public DialogueValue(Dialogue dialogue) : base(dialogue) {
			
		}
	}
}
