/*
 * Acts as the dialogue service: it supplies the default display type, prefabs, window parent and
 * player sprite, and tracks whether a dialogue window is open. It also keeps the per-dialogue and
 * per-NPC states, grouped by storage level. Initialize subscribes to character, realm and area
 * change events, so each of those levels is reloaded from the storage service when it changes. The
 * global and account levels are loaded once the conductor is initialized. A load replaces whatever
 * was held for that level, while the getters create new in-memory states on demand; those states
 * reach storage only when they save themselves.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;

using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.Storage;


namespace EldeVia.RPG.Dialogues
{
    [CATegory("Services")]
    public class DialogueService : ServiceBehaviour, IDialogueService
    {
        [Tooltip("Whether to default to windowed or speech bubble.")]
        public DialogueLineDisplayType defaultDisplayType = DialogueLineDisplayType.Windowed;

        [Tooltip("The default prefab to use for speech bubbles.")]
        public GameObjectValue defaultSpeechBubblePrefab;

        [Tooltip("The default prefab to use for the dialogue window")]
        public GameObjectValue defaultDialogWindow;

        [Tooltip("The parent to use for the dialogue window")]
        public CATarget windowParent;

        [Tooltip("A sprite for the player.")]
        public SpriteValue playerSprite;

        [Tooltip("The audio mixer group to use for voiceover.")]
        public AudioMixerGroupValue audioMixerGroup;


        #region Internals
        /// <summary>
        /// Backing field; set it through DialogueWindowIsActive so the activation events fire.
        /// </summary>
        bool dialogueWindowIsActive;
        List<EventSubscription> subs = new List<EventSubscription>();

        // Active dialogue states by storage level. (Character, Realm, Area, Account, Global)
        Dictionary<StorageLevel, List<DialogueState>> dialogueStates = new Dictionary<StorageLevel, List<DialogueState>>();
        /// <summary>
        /// Keyed like dialogueStates. DialogueManager.ShowDialogue looks an NPC up by name and adds
        /// a new entry through AddNPCDialogueState when none exists.
        /// </summary>
        Dictionary<StorageLevel, List<NPCDialogueState>> npcDialogueStates = new Dictionary<StorageLevel, List<NPCDialogueState>>();
        #endregion

        public bool DialogueWindowIsActive
        {
            get => dialogueWindowIsActive;
            set
            {
                // The global event fires on every assignment, even when the value does not change;
                // setting true twice fires DialogueWindowActivated twice.
                dialogueWindowIsActive = value;
                FireGlobalEvent(gameObject, value ? "DialogueWindowActivated" : "DialogueWindowDeactivated");
            }
        }

        #region IDialogueService
        public Dialogue ActiveDialogue
        {
            get;
            set;
        }

        public AudioMixerGroupValue AudioMixerGroup
        {
            get => audioMixerGroup;
            set
            {
                audioMixerGroup = value;
            }
        }
        #endregion

        #region IService
        public void Initialize(Conductor conductor)
        {
            // Create subscriptions
            subs.Add(SubscribeGlobal("OnSelectCharacter", evt => LoadLevel(StorageLevel.Character)));
            subs.Add(SubscribeGlobal("OnRealmChange", evt => LoadLevel(StorageLevel.Realm)));
            subs.Add(SubscribeGlobal("OnAreaChange", evt => LoadLevel(StorageLevel.Area)));

            // The global and account levels are not tied to any change event, so they are loaded
            // once, deferred until the conductor reports it is initialized.
            conductor.CallOnInitialized(c =>
            {
                LoadLevel(StorageLevel.Global);
                LoadLevel(StorageLevel.Account);
            });
        }

        public Deferred Stop()
        {
            // Unsubscribe events
            for(int i = 0; i < subs.Count; ++i)
            {
                // Releases each subscription made in Initialize.
                subs[i].Unsubscribe();
            }
            subs = null;

            return null;
        }
        #endregion

        #region IDialogueService
        public DialogueLineDisplayType DefaultDisplayType => defaultDisplayType;
        
        public GameObject GetDefaultSpeechBubblePrefab(CATContext context)
        {
            return defaultSpeechBubblePrefab.GetValue(context);
        }

        public GameObject GetDefaultDialogWindow(CATContext context)
        {
            return defaultDialogWindow.GetValue(context);
        }

        public Transform GetWindowParent(CATContext context)
        {
            Transform parent = null;
            // Only the first object the target resolves to is used; when it resolves to nothing,
            // the result is null.
            GameObject go = windowParent.First(context);
            if (go != null)
            {
                parent = go.transform;
            }

            return parent;
        }

        public Sprite GetPlayerSprite(CATContext context)
        {
            return playerSprite.GetValue(context);
        }

        public PortraitInsert PortraitInsertSlot
        {
            get;
            set;
        }
        #endregion

        public void ResetDialogueState()
        {
            // The saved states are deleted too, their delayed saves dropped with them, and the
            // dialogues take new states as after a load.
            Conductor conductor = Conductor.GetConductor();
            if (conductor == null)
            {
                Debug.LogWarning("No conductor.", gameObject);
                return;
            }
            var storageService = conductor.GetLocalServiceByInterface<Storage.IStorageService>();
            // Every held state, of either kind, has its pending delayed save cancelled first, so
            // it cannot write the old data back after the deletion. Without a storage service the
            // deletion is skipped, but the in-memory states are still discarded.
            foreach (var levelStates in dialogueStates.Values)
            {
                for (int i = 0; i < levelStates.Count; ++i)
                {
                    levelStates[i].CancelQueuedSave();
                    if (storageService != null)
                    {
                        storageService.DeleteListItem(levelStates[i]);
                    }
                }
            }
            foreach (var levelStates in npcDialogueStates.Values)
            {
                for (int i = 0; i < levelStates.Count; ++i)
                {
                    levelStates[i].CancelQueuedSave();
                    if (storageService != null)
                    {
                        storageService.DeleteListItem(levelStates[i]);
                    }
                }
            }
            // The levels are copied before the dictionaries are replaced. Only levels that held
            // dialogue states get a LoadedDialogueState event, and no LoadedNPCDialogueState event
            // is fired here.
            var levels = new List<StorageLevel>(dialogueStates.Keys);
            dialogueStates = new Dictionary<StorageLevel, List<DialogueState>>();
            npcDialogueStates = new Dictionary<StorageLevel, List<NPCDialogueState>>();
            for (int i = 0; i < levels.Count; ++i)
            {
                FireGlobalEvent(gameObject, "LoadedDialogueState", levels[i]);
            }
        }
     
        /// <summary>
        /// Loads both state lists for one storage level in parallel and returns a Deferred that
        /// gathers the two loads. It returns null without loading when the conductor or the storage
        /// service is missing.
        /// </summary>
        Deferred LoadLevel(StorageLevel storageLevel)
        {
            Conductor conductor = Conductor.GetConductor();
            if (conductor == null)
            {
                Debug.LogWarning("No storage service.", gameObject);
                return null;
            }
            var storageService = conductor.GetLocalServiceByInterface<Storage.IStorageService>();
            if (storageService == null)
            {
                Debug.LogWarning("No storage service.", gameObject);
                return null;
            }

            var keys = Storage.StorageUtilities.GenerateGenericStorageKeys(storageLevel);
            return Deferred.GatherResults(new List<Deferred>()
            {
                storageService.LoadList<DialogueState>(keys)
                    .AddCallback((result, args) =>
                    {
                        // Replaces the list for this level, so states handed out earlier by
                        // GetDialogueState for this level are no longer held here. The cast stores
                        // null when the result is not a List<DialogueState>.
                        dialogueStates[storageLevel] = result as List<DialogueState>;
                        FireGlobalEvent(gameObject, "LoadedDialogueState", storageLevel);
                        FireEvent("LoadedDialogueState", storageLevel);

                        return result;
                    })
                    .AddErrback((e, x) =>
                    {
                        // Load errors are only logged here; the exception object is returned from
                        // the errback.
                        Debug.LogException(e as System.Exception);
                        return e;
                    }),

                storageService.LoadList<NPCDialogueState>(keys)
                    .AddCallback((result, args) =>
                    {
                        npcDialogueStates[storageLevel] = result as List<NPCDialogueState>;
                        FireGlobalEvent(gameObject, "LoadedNPCDialogueState", storageLevel);
                        FireEvent("LoadedNPCDialogueState", storageLevel);

                        return result;
                    })
                    .AddErrback((e, x) =>
                    {
                        Debug.LogException(e as System.Exception);
                        return e;
                    })
            });
        }

        /// <summary>
        /// Returns the state for the dialogue's ID within the dialogue's storage level, creating
        /// and holding a fresh one when none exists. New states are not saved here. Returns null
        /// when there is no storage service, even if a matching state is already held.
        /// </summary>
        public DialogueState GetDialogueState(Dialogue dialogue)
        {
            var storageService = Conductor.instance.GetLocalServiceByInterface<Storage.IStorageService>();
            if (storageService == null)
            {
                Debug.LogWarning("No storage service.", gameObject);
                return null;
            }
            // A level with no list yet, for example before LoadLevel has run for it, gets a new
            // list seeded with the new state.
            if (!dialogueStates.ContainsKey(dialogue.storageLevel))
            {
                dialogueStates[dialogue.storageLevel] = new List<DialogueState>();
                var state = new DialogueState()
                {
                    dialogueID = dialogue.dialogueID,
                    storageLevel = dialogue.storageLevel
                };
                dialogueStates[dialogue.storageLevel].Add(state);
                return state;
            }
        
            List<DialogueState> states = dialogueStates[dialogue.storageLevel];
            for (int i = 0; i < states.Count; ++i)
            {
                if (states[i].dialogueID == dialogue.dialogueID)
                {
                    return states[i];
                }
            }
        
            DialogueState newState = new DialogueState()
            {
                dialogueID = dialogue.dialogueID,
                storageLevel = dialogue.storageLevel
            };
            dialogueStates[dialogue.storageLevel].Add(newState);
            return newState;
        }

        /// <summary>
        /// Searches every level in dictionary order and returns the first ID match, or null. Unlike
        /// the overload above, it never creates a state.
        /// </summary>
        public DialogueState GetDialogueState(string dialogueID)
        {
            foreach (var levelStates in dialogueStates.Values)
            {
                foreach (var state in levelStates)
                {
                    if (state.dialogueID == dialogueID)
                    {
                        return state;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same search as above but by NPC name; returns null when no level holds that NPC.
        /// </summary>
        public NPCDialogueState GetNPCDialogueState(string npcName)
        {
            foreach (var levelStates in npcDialogueStates.Values)
            {
                foreach (var state in levelStates)
                {
                    if (state.npcName == npcName)
                    {
                        return state;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Appends without checking for an existing entry with the same npcName, so callers look it
        /// up first with GetNPCDialogueState. A second add for the same name would leave that
        /// lookup returning whichever entry comes first.
        /// </summary>
        public void AddNPCDialogueState(NPCDialogueState state)
        {
            if (!npcDialogueStates.ContainsKey(state.storageLevel))
            {
                npcDialogueStates[state.storageLevel] = new List<NPCDialogueState>();
            }
            npcDialogueStates[state.storageLevel].Add(state);
        }
    }
}
