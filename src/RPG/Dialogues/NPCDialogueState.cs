/*
 * Storable record of an NPC's name and last dialogue ID, written through the storage service as a
 * list item. QueueSave coalesces requests into one delayed Save, and Save cancels any save still
 * pending before writing immediately. A storageLevel of None turns both into no-ops.
 */
using System;
using System.Collections.Generic;
using EldeVia;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;
using UnityEngine.UI;
using EldeVia.Storage;
using System.Xml.Serialization;
using UnityEngine.Events;
using EldeVia.RPG.Interactions;
using EldeVia.RPG.Abilities;

namespace EldeVia.RPG.Dialogues
{
    public class NPCDialogueState : IStorable
    {
        public string npcName;
        public string lastDialogueID;

        public StorageLevel storageLevel;
        private DelayedCall queuedSaveCall;

        #region IStorable

        public string GetTypeName(IStorageService service)
        {
            return GetType().Name;
        }

        public List<string> GetStorageKeys(IStorageService service)
        {
            // The keys are the generic ones plus "npcName"; lastDialogueID is stored as data, not
            // as a key.
            List<string> keys = StorageUtilities.GetGenericStorageKeys(storageLevel);
            keys.Add("npcName");

            return keys;
        }

        public Dictionary<string, object> GetState(IStorageService service)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            StorageUtilities.AddGenericStorageKeys(storageLevel, dict);

            dict.Add("npcName", this.npcName);
            dict.Add("lastDialogueID", this.lastDialogueID);

            // SetState reads this back by parsing its string form, which works for the enum value
            // itself or its name.
            dict.Add("storageLevel", this.storageLevel);

            return dict;
        }

        public void SetState(IStorageService service, Dictionary<string, object> state)
        {
            // All three entries must be present in the dictionary, and the names must hold strings
            // or null.
            this.npcName = (string)state["npcName"];
            this.lastDialogueID = (string)state["lastDialogueID"];
            this.storageLevel = (StorageLevel)System.Enum.Parse(typeof(StorageLevel), state["storageLevel"].ToString());
        }

        #endregion

        public void QueueSave()
        {
            if(storageLevel == StorageLevel.None)
            {
                return;
            }
            // A save is already pending, so further calls in the meantime add nothing.
            if(queuedSaveCall != null)
            {
                return;
            }
            Conductor cond = Conductor.GetConductor();
            if(cond == null)
            {
                return;
            }
            // Schedules a single Save after a 0.5 delay on the conductor.
            queuedSaveCall = cond.CallLater((param) =>
            {
                // A call cancelled by CancelQueuedSave has a null field here and does not save,
                // even if it still runs.
                if(queuedSaveCall == null)
                {
                    return;
                }
                // Save calls CancelQueuedSave, which clears the field so the next QueueSave can
                // schedule again.
                this.Save();
            }, .5f);
        }

        /// <summary>
        /// Drops a delayed save still waiting, so a state that was reset is not written back.
        /// </summary>
        public void CancelQueuedSave()
        {
            if(queuedSaveCall != null)
            {
                queuedSaveCall.Cancel();
                queuedSaveCall = null;
            }
        }

        public Deferred Save()
        {
            if(storageLevel == StorageLevel.None)
            {
                return Deferred.Succeed(true);
            }
            // The pending delayed save is dropped because this call writes the current state now.
            CancelQueuedSave();
            Conductor cond = Conductor.GetConductor();
            if (cond == null)
            {
                return Deferred.Fail(new Exception("No conductor."));
            }
            IStorageService ssrv = cond.GetLocalServiceByInterface<IStorageService>();
            if (ssrv == null)
            {
                return Deferred.Fail(new Exception("No storage service."));
            }

            // UpdateListItem receives this object, which supplies its keys and state through the
            // IStorable members above.
            Deferred d = ssrv.UpdateListItem(this);

            return d;
        }
    }
}
