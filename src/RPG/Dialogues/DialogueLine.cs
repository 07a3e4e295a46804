namespace EldeVia.RPG.Dialogues {
	using EldeVia.Audio;
	using EldeVia.CAT;
	using EldeVia.CAT.Values;
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;

	[CATAllowChildActionTypes(CATActionType.Stop), CATegory("RPG/Dialogues"),
	CATAllowSubObjects(typeof(CATAction), typeof(CATCondition), typeof(DialogueResponse))]
	public class DialogueLine : CATComponent {
		[Tooltip("The line to display.")]
		public LocalizedValue line;
		[Tooltip("Whether to use windowed or speech bubble.")]
		public DialogueLineDisplayType overrideDisplayType;
		[Tooltip("A delay for how long to show the line")]
		public FloatValue delay;
		[Tooltip("Optionally the name of the next line to show")]
		public StringValue nextLineName;
		[Tooltip("An audio clip to play when this line is displayed")]
		public AudioClip voiceover;
		[Tooltip("Audio options.")]
		public AudioSourceOptions audioSourceOptions;
		[Tooltip("Override the character portrait with this")]
		public GameObjectValue overrideCharacterPortrait;
		[Tooltip("The prefab to use for speech bubbles.")]
		public GameObjectValue overrideSpeechBubblePrefab = new GameObjectValue(CATargetType.None);
		[Tooltip("The prefab to use for the dialogue window")]
		public GameObjectValue overrideDialogWindow = new GameObjectValue(CATargetType.None);
		[Tooltip("Override the character name with this")]
		public LocalizedValue overrideCharacterName;

		private Deferred showDeferred;

		/// <summary>
		/// The window represents the bubble or window.
		/// </summary>
		public GameObject window { get; private set; }

		/// <summary>
		/// Gets a value indicating whether this instance is showing.
		/// </summary>
		/// <value><c>true</c> if this instance is showing; otherwise, <c>false</c>.</value>
		public bool IsShowing { get { return showDeferred != null; } }

		private string overriddenName = null;
		private AudioPlayer audioPlayer;
		private DialogueManager manager;

		/// <summary>
		/// Static, so they are shared by every line. They are filled by the first line whose Start
		/// finds them.
		/// </summary>
		private static IAudioService asvc;
		private static IDialogueService dsvc;

		private void Start() {
			asvc = asvc != null ? asvc : Conductor.GetConductor().GetLocalServiceByInterface<IAudioService>();
			dsvc = dsvc != null ? dsvc : Conductor.GetConductor().GetLocalServiceByInterface<IDialogueService>();
			manager = GetComponentInParent<DialogueManager>();
		}

		/// <summary>
		/// Gets the non-stop child actions of this object.
		/// </summary>
		public List<CATAction> Actions { get { return FilterChildren<CATAction>((a) => { return !a.HasActionType(CATActionType.Stop); } ); } }

		/// <summary>
		/// Gets the child actions of this object as marked by Stop.
		/// </summary>
		public List<CATAction> StopActions { get { return FilterChildren<CATAction>((a) => { return a.HasActionType(CATActionType.Stop); } ); } }

		/// <summary>
		/// Gets the child responses of this line.
		/// </summary>
		public List<DialogueResponse> Responses { get { return FilterChildren<DialogueResponse>(); } }

		/// <summary>
		/// Gets the condition children of this dialogue.
		/// </summary>
		/// <value>The conditions.</value>
		public List<CATCondition> Conditions { get { return FilterChildren<CATCondition>(); } }

		/// <summary>
		/// Gets the audio player.
		/// </summary>
		/// <value>The audio player.</value>
		public AudioPlayer AudioPlayer { get { return audioPlayer; } }

		/// <summary>
		/// Show the specified context with the specified dialog type.
		/// </summary>
		/// <param name="context">Context.</param>
		public Deferred Show(CATContext context, DialogueLineDisplayType dtype, GameObject toSpawn, Transform parent) {
			// Counted as viewed on every call, including calls that return early because the line
			// is already showing.
			SetLineViewed();

			if(showDeferred != null) {
				return showDeferred; // Already showing
			}
			showDeferred = new Deferred();

			// Marks to revert to if the overrides are null
			DialogueLineDisplayType tmpDtype = dtype;

			if(overrideDisplayType != DialogueLineDisplayType.Default) {
				dtype = overrideDisplayType;
				Conductor conductor = Conductor.GetConductor();
				if(conductor != null) {
					IDialogueService dsvc = conductor.GetLocalServiceByInterface<IDialogueService>();
					if(dsvc != null) {
						if(dtype == DialogueLineDisplayType.SpeechBubble) {
							toSpawn = dsvc.GetDefaultSpeechBubblePrefab(context);
							parent = manager.transform;
						} else if(dtype == DialogueLineDisplayType.Windowed) {
							toSpawn = dsvc.GetDefaultDialogWindow(context);
							parent = dsvc.GetWindowParent(context);
						}
					}
				}
			}

			GameObject dialogWindow = null;
			// Determine the dialog window, either with the level default or the override window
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

			// A new instance is created on every Show through this overload. Hide destroys it only
			// when destroyWindow is true.
			window = Instantiate(toSpawn, parent);

			// Set on the caller's context first. It is set again below in case the context is
			// copied for a name override.
			context.scope["DialogueLine"] = new DialogueLineValue(this);
			context.scope["Line"] = new StringValue(line.GetValue(context));

			if(dtype == DialogueLineDisplayType.Windowed) {
				Conductor conductor = Conductor.GetConductor();
				if(conductor != null) {
					IDialogueService dsvc = conductor.GetLocalServiceByInterface<IDialogueService>();
					if(dsvc != null) {
						dsvc.DialogueWindowIsActive = true;
						// Insert the portrait if applicable
						if(dsvc.PortraitInsertSlot != null) {
							GameObject portrait = GetPortrait(context);
							dsvc.PortraitInsertSlot.InsertPortrait(portrait);
						}
					}
				}
			}

			// A copy is used so that the CharacterName override is not seen outside this line and
			// its children.
			if(overrideCharacterName.IsReference || !string.IsNullOrEmpty(overrideCharacterName.value)) {
				// Copy the context and use it going forward, because we don't want to change 
				// behavior outside of this object and its children
				context = new CATContext(context);
				context.scope["CharacterName"] = new StringValue(overrideCharacterName.GetValue(context));
			}
			context.scope["DialogueLine"] = new DialogueLineValue(this);
			context.scope["Line"] = new StringValue(line.GetValue(context));

			// Initialize all response children, so that their data binds will work
			List<DialogueResponse> responses = Responses;
			List<GameObject> responseGOs = new List<GameObject>();
			for(int i = 0; i < responses.Count; i++) {
				responses[i].SetContext(context);
				responseGOs.Add(responses[i].gameObject);
			}
			context.scope["Responses"] = new GameObjectListValue(responseGOs);

			// The data bind is looked for only on the window root or its direct children, not
			// deeper.
			DataBindBase window_dbb = window.GetComponent<DataBindBase>();
			if(window_dbb != null) {
				window_dbb.SetContext(context);
			} else {
				for(int i = 0; i < window.transform.childCount; i++) {
					window_dbb = window.transform.GetChild(i).GetComponent<DataBindBase>();
					if(window_dbb != null) {
						window_dbb.SetContext(context);
					}
				}
			}

			// Trigger actions
			RunActions(Actions, context);

			// context.owner must be set. The event fires only when the owner itself carries a
			// DialogueManager.
			DialogueManager ownerManager = context.owner.GetComponent<DialogueManager>();
			if(ownerManager != null) {
				ownerManager.FireEvent("OnShowDialogueLine", this);
			}

			if(asvc != null && voiceover != null) {
				audioPlayer = asvc.PlayClip(voiceover, dsvc.AudioMixerGroup.GetValue(context), audioSourceOptions);
			}

			// A delay of zero or less starts no timer. The line then stays until MoveNext, a
			// response or a skip.
			float showDelay = delay.GetValue(context);
			if(showDelay > 0) {
				StartCoroutine(ShowDelay(context));
			}

			return showDeferred;
		}

		/// <summary>
		/// The delay is read again after the wait. If a Hide cleared showDeferred in the meantime,
		/// nothing happens.
		/// </summary>
		private IEnumerator ShowDelay(CATContext context) {
			Deferred shown = showDeferred;
			yield return new WaitForSeconds(delay.GetValue(context));
			// Did we get aborted?
			if(showDeferred == null || showDeferred != shown) {
				yield break;
			}
			Dialogue dlg = context.scope["Dialogue"].GetGenericValue(context) as Dialogue;
			string nxt = nextLineName.GetValue(context);
			// When nextLineName is empty a Sequential dialogue moves to the next line in order (the
			// last line hides it); any other dialogue ends.
			if(!string.IsNullOrEmpty(nxt)) {
				dlg.SkipToLine(context, nxt);
			} else if(dlg.playbackType == DialogPlaybackType.Sequential) {
				dlg.MoveNext(context);
			} else {
				dlg.Hide(context);
			}
		}

		/// <summary>
		/// Show the specified context using specified GameObject
		/// </summary>
		/// <param name="context">Context.</param>
		public Deferred Show(CATContext context, GameObject existingGameObject) {
			// This overload reuses an existing window, for skipping, chaining or pooling. It does
			// not instantiate anything and does not set DialogueWindowIsActive.
			SetLineViewed();

			if(showDeferred != null) {
				return showDeferred; // Already showing
			}
			showDeferred = new Deferred();

			window = existingGameObject;
			// Only when lines accumulate is a missing window filled from the manager's pool.
			if(window == null && manager.accumulateLines) {
				window = manager.AcquirePooledSpeechBubble(context);
			}

			Conductor conductor = Conductor.GetConductor();
			if(conductor != null) {
				IDialogueService dsvc = conductor.GetLocalServiceByInterface<IDialogueService>();
				if(dsvc != null) {
					// Insert the portrait
					GameObject portrait = GetPortrait(context);
					PortraitInsert insert = dsvc.PortraitInsertSlot;
					// Here a null portrait is not inserted, so the slot keeps what it held before.
					if(portrait != null && insert != null) {
						insert.InsertPortrait(portrait);
					}
				}
			}

			if(overrideCharacterName.IsReference || !string.IsNullOrEmpty(overrideCharacterName.value)) {
				// Copy the context and use it going forward, because we don't want to change 
				// behavior outside of this object and its children
				context = new CATContext(context);
				context.scope["CharacterName"] = new StringValue(overrideCharacterName.GetValue(context));
			}
			context.scope["DialogueLine"] = new DialogueLineValue(this);
			context.scope["Line"] = new StringValue(line.GetValue(context));

			// Initialize all response children, so that their data binds will work
			List<DialogueResponse> responses = Responses;
			List<GameObject> responseGOs = new List<GameObject>();
			for(int i = 0; i < responses.Count; i++) {
				responses[i].SetContext(context);
				responseGOs.Add(responses[i].gameObject);
			}
			context.scope["Responses"] = new GameObjectListValue(responseGOs);

			DataBindBase window_dbb = window.GetComponent<DataBindBase>();
			if(window_dbb != null) {
				window_dbb.SetContext(context);
			} else {
				for(int i = 0; i < window.transform.childCount; i++) {
					window_dbb = window.transform.GetChild(i).GetComponent<DataBindBase>();
					if(window_dbb != null) {
						window_dbb.SetContext(context);
					}
				}
			}

			DialogueManager ownerManager = context.owner.GetComponent<DialogueManager>();
			if(ownerManager != null) {
				ownerManager.FireEvent("OnShowDialogueLine", this);
			}

			if(asvc != null && voiceover != null) {
				audioPlayer = asvc.PlayClip(voiceover, dsvc.AudioMixerGroup.GetValue(context), audioSourceOptions);
			}

			// Trigger actions
			RunActions(Actions, context);

			float showDelay = delay.GetValue(context);
			if(showDelay > 0) {
				StartCoroutine(ShowDelay(context));
			}

			return showDeferred;
		}

		/// <summary>
		/// Hide the specified context and gameObject
		/// </summary>
		/// <param name="context">Context.</param>
		public Deferred Hide(CATContext context, bool destroyWindow, bool notify) {
			if(audioPlayer != null) {
				asvc.StopClip(audioPlayer);
			}

			// Stop actions
			List<CATAction> actions = Actions;
			for(int i = 0; i < actions.Count; i++) {
				actions[i].Stop();
			}

			// Hide window
			Deferred retDefer = RunActions(StopActions, context).AddCallback((res, par) => {
				if(destroyWindow) {
					Destroy(window);

					// Remove portrait if applicable
					Conductor conductor = Conductor.GetConductor();
					if(conductor != null) {
						IDialogueService dsvc = conductor.GetLocalServiceByInterface<IDialogueService>();
						if(dsvc != null) {
							dsvc.DialogueWindowIsActive = false;
						}
					}
				}
				window = null;
				// With notify false, the parent's HandleNextDialogue is not triggered. The skip
				// and advance paths rely on this to swap lines without recursing.
				if(showDeferred != null && notify) {
					showDeferred.Callback(true);
				}
				showDeferred = null;
				return res;
			});

			return retDefer;
		}

		private GameObject GetPortrait(CATContext context) {
			// Override portrait
			if(overrideCharacterPortrait != null && overrideCharacterPortrait.GetValue(context) != null) {
				return overrideCharacterPortrait.GetValue(context);
			}
			// Default to portrait from the DialogueManager
			return manager.characterPortrait.GetValue(context);

		}

		/// <summary>
		/// Determines if this line is available to show.
		/// </summary>
		/// <returns>A deferred which will trigger a bool result indicating whether this line matches conditions and is available.</returns>
		/// <param name="context">Context.</param>
		public Deferred CheckConditions(CATContext context) {
			List<Deferred> defers = new List<Deferred>();
			List<CATCondition> conditions = Conditions;
			// A line with no conditions is always available.
			if(conditions.Count == 0) {
				return Deferred.Succeed(true);
			}
			List<GameObject> groups = new List<GameObject>();
			for(int i = 0; i < conditions.Count; i++) {
				defers.Add(conditions[i].Check(context, groups));
			}

			// All conditions must be true. This line ignores the dialogue's evaluationRequirement.
			return Deferred.GatherResults(defers).AddCallback((res, p) => {
				List<object> results = res as List<object>;
				for(int i = 0; i < results.Count; i++) {
					if(!(bool)results[i]) {
						return false;
					}
				}
				return true;
			});
		}

		/// <summary>
		/// Responds to a response being clicked, if we aren't showing a multi-response interface we have
		/// to make the other responses deactivate themselves.
		/// </summary>
		/// <param name="response">Response.</param>
		public void ResponseClicked(DialogueResponse response) {
			// Notifies every response except the one clicked.
			List<DialogueResponse> all = Responses;
			for(int i = 0; i < all.Count; i++) {
				if(all[i] != response) {
					all[i].OtherResponseClicked();
				}
			}
		}

		/// <summary>
		/// Records this line as viewed in the parent dialogue.
		/// </summary>
		public void SetLineViewed() {
			// Records the line under its GameObject name in the nearest Dialogue above it. If
			// there is none, nothing is recorded.
			Dialogue dlg = GetComponentInParent<Dialogue>();
			if(dlg != null) {
				dlg.SetLineShown(this.name);
			}
		}
	}

	public class DialogueLineValue : CATValue<DialogueLine> {
		public DialogueLineValue() {
			
		}

		public DialogueLineValue(CATargetType targetType) : base(targetType) {
			
		}

		public DialogueLineValue(DialogueLine line) : base(line) {
			
		}
	}
}
