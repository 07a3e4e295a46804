using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.CAT.ObjectPooling;
using EldeVia.Storage;


namespace EldeVia.RPG.Dialogues
{
    /// <summary>
    /// Manages the dialogues placed as child objects and shows at most one of them at a time;
    /// shownDialogue is non-null while one is open.
    /// </summary>
    [CATegory("RPG/Dialogues", 1, 0)]
    [CATAllowSubObjects(typeof(Dialogue))]
    public class DialogueManager : CATEventManager
    {
        public DialogueLineDisplayType overrideDisplayType;
        
        /// <summary>
        /// Speech bubbles will be pooled and accumulate as dialogue is read.
        /// </summary>
        [Tooltip("Only available for speech bubble type dialogues.")]
        public bool accumulateLines;

        public GameObjectValue characterPortrait;
        
        public LocalizedValue characterName;
        
        /// <summary>
        /// Speech bubble prefab to use instead of the globally set default speech bubble prefab.
        /// A custom prefab is necessary currently if the speech bubbles are to be accumulated.
        /// </summary>
        public GameObjectValue overrideSpeechBubblePrefab = new GameObjectValue(CATargetType.None);
        
        /// <summary>
        /// Dialog window to use instead of the globally set default dialog window.
        /// </summary>
        public GameObjectValue overrideDialogWindow = new GameObjectValue(CATargetType.None);

        const DialogueLineDisplayType fallbackDisplayType = DialogueLineDisplayType.Windowed;
        
        #region Internals
        
        ObjectPool bubblePool;
        List<GameObject> acquired;
        Dialogue overrideDialogue;
        bool isDialogueOverridden;
        Dialogue shownDialogue;
        
        
        /// <summary>
        /// When the dialogue is set to an override dialogue will disregard any dialogue conditions. Useful for script-driven or otherwise scripted dialogues.
        /// </summary>
        public Dialogue OverrideDialogue
        {
            get => overrideDialogue;
            set
            {
                overrideDialogue = value;
                isDialogueOverridden = true;
                FireEvent("OnDialogueChanged", overrideDialogue);
            }
        }

        /// <summary>
        /// Unordered list of dialogues. Dialogue manager checks each dialogue's IsAvailable to determine which to offer when dialogue is activated.
        /// </summary>
        public List<Dialogue> Dialogues => this.FilterChildren<Dialogue>();
        #endregion

        protected override void Start()
        {
            base.Start();
            
            // A literal, empty character name falls back to the GameObject's name; referenced
            // names are left alone.
            if (!characterName.IsReference && string.IsNullOrEmpty(characterName.value))
            {
                characterName.value = name;
            }
            
            // Init bubble pool if we're going to use it
            if (accumulateLines)
            {
                Conductor conductor = Conductor.GetConductor();
                var dialog = conductor.GetLocalServiceByInterface<IDialogueService>();
                // Accumulating lines needs speech bubbles from either the service default or this
                // manager's override; otherwise the feature is turned off for this manager.
                if (dialog.DefaultDisplayType != DialogueLineDisplayType.SpeechBubble &&
                    overrideDisplayType != DialogueLineDisplayType.SpeechBubble)
                {
                    Debug.LogWarning("Accumulating dialogue lines are only available with SpeechBubble-type dialogue display.", gameObject);
                    accumulateLines = false;
                    return;
                }

                var pooling = conductor.GetLocalServiceByInterface<IObjectPoolService>();
                if (pooling == null)
                {
                    Debug.LogError($"A DialogueManager with accumulating SpeechBubbles requires the Object Pool service. Please add it in the Conductor.", conductor);
                    accumulateLines = false;
                    return;
                }

                var context = new CATContext(gameObject);

                GameObject prefab = overrideSpeechBubblePrefab.GetValue(context);
                if (prefab == null)
                {
                    prefab = dialog.GetDefaultSpeechBubblePrefab(context);
                }

                // Only logged; the pool is still created with a null prefab.
                if (prefab == null)
                {
                    Debug.LogError($"No speech bubble prefab set in DialogueManager {name}" +
                        $"nor in Dialogue Service.", gameObject);
                }
                // The pool name is built from the GameObject name, so managers on objects sharing
                // a name get the same pool name.
                bubblePool = pooling.CreatePool($"{name}Bubbles", prefab, 0, int.MaxValue);
                acquired = new List<GameObject>();
            }
        }


        /// <summary>
        /// Search for a dialogue by name. Doesn't check IsAvailable.
        /// </summary>
        /// <param name="name">Name of the dialogue to get.</param>
        /// <returns>The dialogue with that name, or null if it isn't set as a child of this dialogue manager.</returns>
        public Dialogue GetDialogue(string name)
        {
            List<Dialogue> dialogues = Dialogues;
            for (int i = 0; i < dialogues.Count; ++i)
            {
                if (dialogues[i].name == name)
                {
                    return dialogues[i];
                }
            }
            return null;
        }

        public GameObject AcquirePooledSpeechBubble(CATContext context)
        {
            // Every bubble handed out is tracked so HideDialogue and ClearAccumulatedLines can
            // return them all to the pool.
            GameObject bubble = bubblePool.Acquire(transform, context);
            acquired.Add(bubble);

            return bubble;
        }

        /// <summary>
        /// Evaluates all the dialogues for availability.
        /// </summary>
        /// <param name="context">CATContext to pass to the conditions.</param>
        /// <returns>Deferred to a list of available dialogues.</returns>
        public Deferred GetAvailableDialogues(CATContext context)
        {
            context = new CATContext(context, gameObject);
            List<Deferred> checks = new List<Deferred>();

            var availableDialogues = new List<Dialogue>();
            var allDialogues = Dialogues;
            for(int i = 0; i < allDialogues.Count; ++i)
            {
                // j is copied per iteration so each callback captures its own index rather than
                // the shared loop variable.
                int j = i;
                // Each check adds its dialogue only when it resolves true, so the list order
                // follows the order in which checks finish, not the child order.
                var check = allDialogues[j].IsAvailable(context).AddCallback((res, p) =>
                {
                    if ((bool)res)
                    {
                        availableDialogues.Add(allDialogues[j]);
                    }
                    return res;
                });
                checks.Add(check);
            }

            // Resolves to the filled list only after every availability check has finished; an
            // empty list means none were available.
            return Deferred.GatherResults(checks).AddCallback((res, p) => availableDialogues);
        }

        /// <summary>
        /// Stops using the dialogue manager's OverrideDialogue, and start going through the conditions again.
        /// </summary>
        public void ClearOverrideDialogue()
        {
            isDialogueOverridden = false;
        }


        /// <summary>
        /// Gets the dialogue that should be shown. This will be the first dialogue that is available, based on when the dialogue manager checks the conditions. If any dialogue is overridden, always returns that dialogue.
        /// </summary>
        /// <param name="context">The CATContext to use for conditions.</param>
        /// <returns>A Deferred to the Dialogue to invoke, or null if no dialogue is available.</returns>
        public Deferred GetCurrentDialogue(CATContext context)
        {
            // An override set to null does not count, so conditions are checked again in that
            // case.
            if (isDialogueOverridden && overrideDialogue != null)
            {
                return Deferred.Succeed(overrideDialogue);
            }

            return GetAvailableDialogues(context)
                .AddCallback((res, p) =>
                {
                    var dialogues = res as List<Dialogue>;
                    // A null or empty result yields null, which ShowDialogue treats as nothing to
                    // show.
                    if (dialogues != null && dialogues.Count > 0)
                    {
                        return dialogues[0];
                    }
                    return null;
                });
        }

        /// <summary>
        /// Finds the first available dialogue, and shows it if possible. Doesn't do anything if another dialogue is already active.
        /// </summary>
        /// <param name="context">CATContext to use.</param>
        /// <returns>A Deferred that succeeds when the dialogue invokation is finished.</returns>
        public Deferred ShowDialogue(CATContext context)
        {
            return GetCurrentDialogue(context)
                .AddCallback((dres, pp) =>
                {
                    // Checked after the dialogue lookup resolves, so a second call made while the
                    // first is still pending is also rejected here.
                    if (shownDialogue != null)
                    {
                        return Deferred.Succeed(false);
                    }
                    
                    var dialogue = dres as Dialogue;

                    if (dialogue == null)
                    {
                        return Deferred.Succeed(false);
                    }

                    // Get the default dialogue display and prefab
                    DialogueLineDisplayType displayType = DialogueLineDisplayType.Windowed;
                    GameObject dialogObject = null;
                    Transform dialogParent = null;
                    Sprite playerSprite = null;
                    string playerName = null;

                    Conductor conductor = Conductor.GetConductor();
                    if (conductor != null)
                    {
                        IDialogueService dialog = conductor.GetLocalServiceByInterface<IDialogueService>();
                        if (dialog != null)
                        {
                            // Another dialogue window is already open, so nothing is shown and the
                            // result is false.
                            if (dialog.DialogueWindowIsActive)
                            {
                                return Deferred.Succeed(false);
                            }

                            displayType = dialog.DefaultDisplayType;
                            if (displayType == DialogueLineDisplayType.Windowed)
                            {
                                dialogObject = dialog.GetDefaultDialogWindow(context);
                            }
                            else
                            {
                                dialogObject = dialog.GetDefaultSpeechBubblePrefab(context);
                            }
                            dialogParent = dialog.GetWindowParent(context);
                            playerSprite = dialog.GetPlayerSprite(context);
                            
                            // Update npc state
                            var npcState = dialog.GetNPCDialogueState(name);
                            // Progress is stored at the level set on a StateMachine on this
                            // object; without one the level stays None and QueueSave does nothing.
                            var npcStorageLevel = StorageLevel.None;
                            var statemach = GetComponent<StateMachine>();
                            if (statemach != null)
                            {
                                npcStorageLevel = statemach.storageLevel;
                            }
                            if (npcState == null)
                            {
                                npcState = new NPCDialogueState()
                                {
                                    npcName = this.name,
                                    storageLevel = npcStorageLevel
                                };
                                dialog.AddNPCDialogueState(npcState);
                            }
                            npcState.lastDialogueID = dialogue.dialogueID;
                            npcState.QueueSave();
                        }
                        var player = conductor.GetLocalServiceByInterface<Player.IPlayerService>();
                        if (player != null && player.GetCharacter() != null)
                        {
                            playerName = player.GetCharacter().name;
                        }
                    }

                    // Override global default, if possible
                    if (!accumulateLines)
                    {
                        // With accumulateLines the display settings chosen above are unused
                        // because ShowPooled is called instead.
                        if (overrideDisplayType != DialogueLineDisplayType.Default)
                        {
                            displayType = overrideDisplayType;
                            if (conductor != null)
                            {
                                IDialogueService dialog = conductor.GetLocalServiceByInterface<IDialogueService>();
                                if (dialog != null)
                                {
                                    if (displayType == DialogueLineDisplayType.SpeechBubble)
                                    {
                                        dialogObject = dialog.GetDefaultSpeechBubblePrefab(context);
                                        dialogParent = transform;
                                    }
                                    else if (displayType == DialogueLineDisplayType.Windowed)
                                    {
                                        dialogObject = dialog.GetDefaultDialogWindow(context);
                                        dialogParent = dialog.GetWindowParent(context);
                                    }
                                }
                            }
                        }

                        GameObject overriddenPrefab = null;
                        if (displayType == DialogueLineDisplayType.Windowed)
                        {
                            overriddenPrefab = overrideDialogWindow.GetValue(context);
                            if (overriddenPrefab != null)
                            {
                                dialogObject = overriddenPrefab;
                            }
                            else
                            {
                                // A windowed display with no override prefab keeps the window
                                // chosen earlier.
                                displayType = DialogueLineDisplayType.Windowed;
                            }
                        }
                        else if (displayType == DialogueLineDisplayType.SpeechBubble)
                        {
                            overriddenPrefab = overrideSpeechBubblePrefab.GetValue(context);
                            if (overriddenPrefab != null)
                            {
                                dialogObject = overriddenPrefab;
                            }
                            else
                            {
                                // A speech bubble display without an override prefab keeps the
                                // speech bubble prefab chosen earlier.
                                displayType = DialogueLineDisplayType.SpeechBubble;
                            }
                        }
                    }

                    CATContext dialogContext = new CATContext(context, gameObject);
                    // These scope values are what the dialogue's lines can use for the speaker
                    // name, the player's sprite and the player's name.
                    dialogContext.scope["CharacterName"] = new StringValue(characterName.GetValue(context));
                    dialogContext.scope["PlayerSprite"] = new SpriteValue(playerSprite);
                    dialogContext.scope["PlayerName"] = new StringValue(playerName);
                    
                    // Show the dialogue
                    FireEvent("OnDialogueShown", dialogue);
                    FireGlobalEvent(gameObject, "OnDialogueShown", dialogue);
                    // Set before showing and cleared when the show completes, which blocks any
                    // other ShowDialogue call in the meantime.
                    shownDialogue = dialogue;
                    if (accumulateLines)
                    {
                        return dialogue.ShowPooled(dialogContext)
                            .AddCallback((res, p) =>
                            {
                                shownDialogue = null;
                                return res;
                            });
                    }
                    else
                    {
                        return dialogue.Show(dialogContext, displayType, dialogObject, dialogParent)
                            .AddCallback((res, p) =>
                            {
                                shownDialogue = null;
                                // The pooled path does not fire OnDialogueHidden when it
                                // completes; only HideDialogue does.
                                FireEvent("OnDialogueHidden", dialogue);
                                return res;
                            });
                    }
                });
        }

        /// <summary>
        /// If lines are accumulated for this dialog manager, this will clear them.
        /// </summary>
        public void ClearAccumulatedLines()
        {
            if (accumulateLines && acquired != null)
            {
                // The acquired list is cleared after returning, so bubbles are returned only once.
                bubblePool.Return(acquired);
                acquired.Clear();
            }
            else
            {
                Debug.LogWarning($"Tried to clear accumulated lines in DialogueManager {name}, but it is " +
                    $"not set to accumulate lines.", gameObject);
            }
        }

        public void HideDialogue(CATContext context)
        {
            if (shownDialogue == null)
            {
                return;
            }

            Dialogue dialogue = shownDialogue;
            // Cleared before Hide so that anything Hide triggers sees no dialogue as shown.
            shownDialogue = null;
            dialogue.Hide(context);
            if (bubblePool != null)
            {
                bubblePool.Return(acquired);
                acquired.Clear();
            }
            FireEvent("OnDialogueHidden", dialogue);
        }
    }
}
