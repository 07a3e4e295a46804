/*
 * Records one dialogue's persistent progress: whether it was activated, which lines were viewed
 * and which responses were chosen. It converts that progress to and from the dictionary form the
 * storage service reads and writes. Each change goes through QueueSave, which schedules one save
 * half a second later through the conductor, so several changes in a row produce a single write.
 * Save and CancelQueuedSave both clear that pending call. A storage level of None keeps the state
 * in memory only.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;

using EldeVia.CAT;
using EldeVia.Storage;


namespace EldeVia.RPG.Dialogues
{
    [CATegory("RPG/Dialogues", 0, 1)]
    public class DialogueState : IStorable
    {
        /// <summary>
        /// Together with the level's generic keys, this key identifies the stored list item, as
        /// GetStorageKeys shows.
        /// </summary>
        public const string DIALOGUE_ID_KEY = "dialogueID";

        public const string LINES_VIEWED = "linesViewedState";

        public const string RESPONSES_CHOSEN = "responsesChosenState";

        public const string DIALOGUE_ACTIVATED = "dialogueActivated";

        public const string STORAGE_LEVEL_KEY = "storageLevel";

        #region IStorable
        public string dialogueID;

        bool dialogueActivated;
        DelayedCall queuedSaveCall;

        public StorageLevel storageLevel = StorageLevel.Character;

        List<string> linesViewedState = new List<string>();

        List<string> responsesChosenState = new List<string>();
        

        public bool DialogueActivated
        {
            get => dialogueActivated;
            set
            {
                dialogueActivated = value;
                QueueSave();
            }
        }

        /// <summary>
        /// Read-only wrappers over the live lists: they reflect later additions but cannot add, so
        /// changes go through the Add methods that queue a save.
        /// </summary>
        public ReadOnlyCollection<string> LinesViewedState => linesViewedState.AsReadOnly();

        public ReadOnlyCollection<string> ResponsesChosenState => responsesChosenState.AsReadOnly();

        public string GetTypeName(Storage.IStorageService service)
        {
            return GetType().Name;
        }

        public List<string> GetStorageKeys(Storage.IStorageService service)
        {
            var keys = StorageUtilities.GetGenericStorageKeys(storageLevel);
            keys.Add(DIALOGUE_ID_KEY);
            
            return keys;
        }

        public Dictionary<string, object> GetState(Storage.IStorageService service)
        {
            var state = new Dictionary<string, object>();
            StorageUtilities.AddGenericStorageKeys(storageLevel, state);

            state.Add(DIALOGUE_ID_KEY, dialogueID);
            state.Add(DIALOGUE_ACTIVATED, dialogueActivated);
            state.Add(LINES_VIEWED, linesViewedState);
            state.Add(RESPONSES_CHOSEN, responsesChosenState);
            state.Add(STORAGE_LEVEL_KEY, storageLevel);

            return state;
        }

        public void SetState(Storage.IStorageService service, Dictionary<string, object> state)
        {
            dialogueID = (string)state[DIALOGUE_ID_KEY];
            dialogueActivated = (bool)state[DIALOGUE_ACTIVATED];
            // The stored value is turned to text and parsed, so either a member name or its
            // numeric text is accepted.
            storageLevel = (StorageLevel)System.Enum.Parse(typeof(StorageLevel), state[STORAGE_LEVEL_KEY].ToString());
            
            // When the stored value is not a string array, the list already held is kept
            // unchanged.
            if (state[LINES_VIEWED] is string[])
            {
                linesViewedState = (state[LINES_VIEWED] as string[]).ToList();
            }

            if (state[RESPONSES_CHOSEN] is string[])
            {
                responsesChosenState = (state[RESPONSES_CHOSEN] as string[]).ToList();
            }
        }
        #endregion

        /// <summary>
        /// QueueSave will wait half a second before saving, to allow for multiple state variable changes
        /// and minimize save events.
        /// </summary>
        public void QueueSave()
        {
            if (storageLevel == StorageLevel.None)
            {
                return;
            }

            // If we're already queued to save, don't do anything.
            if (queuedSaveCall != null)
            {
                return;
            }
            
            Conductor conductor = Conductor.GetConductor();
            if (conductor == null)
            {
                return;
            }

            // The callback checks the field again, so a save cancelled after scheduling is
            // skipped. Save itself clears the field through CancelQueuedSave, which lets the next
            // change queue a new save.
            queuedSaveCall = conductor.CallLater((param) =>
            {
                if (queuedSaveCall == null)
                {
                    // Cancelled.
                    return;
                }

                Save();
            }, 0.5f);

        }

        public void AddToLinesViewed(string line)
        {
            // Duplicates are ignored and queue no save; viewing the same line twice queues a save
            // only the first time.
            if (linesViewedState.Contains(line))
            {
                return;
            }
            linesViewedState.Add(line);
            QueueSave();
        }

        public void AddToResponsesChosen(string responseID)
        {
            if (!responsesChosenState.Contains(responseID)) {
                responsesChosenState.Add(responseID);
                QueueSave();
            }
        }

        /// <summary>
        /// Writes immediately only when a delayed save is pending; with nothing queued it does
        /// nothing.
        /// </summary>
        public void SaveIfChangesPending()
        {
            if (queuedSaveCall != null)
            {
                Save();
            }
        }

        /// <summary>
        /// Drops a delayed save still waiting, so a state that was reset is not written back.
        /// </summary>
        public void CancelQueuedSave()
        {
            if (queuedSaveCall != null)
            {
                queuedSaveCall.Cancel();
                queuedSaveCall = null;
            }
        }

        public Deferred Save()
        {
            if (storageLevel == StorageLevel.None)
            {
                // No save.
                return Deferred.Succeed(true);
            }

            // Cancel any pending queued calls
            CancelQueuedSave();

            var conductor = Conductor.GetConductor();
            if (conductor == null)
            {
                return Deferred.Fail(new System.Exception("No conductor."));
            }

            var storage = conductor.GetLocalServiceByInterface<Storage.IStorageService>();
            if (storage == null)
            {
                return Deferred.Fail(new System.Exception("No storage service."));
            }
            // The returned Deferred is the storage service's update of this item, which is
            // identified by the keys from GetStorageKeys.
            var sub = storage.UpdateListItem(this);

            return sub;
        }
    }
}
