/*
 * Keeps a character's quests as Quest components on child objects of this service and answers
 * every quest query by scanning those children afresh, skipping any whose own object is inactive
 * and filtering by status. Initialize loads the character's quests and completed-quest list from
 * storage, and loads them again when another character is selected; HasLoaded turns true and
 * OnQuestsLoaded fires once the completed list is in. Granting, removing, completing and resetting
 * look quests up by object name, change their Status and fire QuestsChanged and related events. A
 * Status handler on each loaded active or granted quest turns its completion into a stored
 * CompletedQuest entry and deletes the quest's own stored entry.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.Localization;
using EldeVia.Storage;

namespace EldeVia.Quests
{
    [CATegory("Services")]
    public class QuestService : ServiceBehaviour,  IQuestService
    {
        /// <summary>
        /// Names of completed quests. It is null until the start-time load's callback sets it, so
        /// GrantQuest, ResetQuest and ResetAllQuests need HasLoaded first. Without storage it
        /// starts as an empty list.
        /// </summary>
        List<CompletedQuest> completedQuests;
        /// <summary>
        /// True once the completed list is set, either from storage or as an empty list when there
        /// is no storage service.
        /// </summary>
        bool hasLoaded;
        /// <summary>
        /// The storage keys of the character whose quests were last loaded; null before the
        /// start-time load.
        /// </summary>
        string loadedKeys;
        /// <summary>
        /// Handler for OnSelectCharacter; set in Initialize and removed in Stop.
        /// </summary>
        EventSubscription selectSubscription;

        public QuestService() { }

        public bool HasLoaded
        {
            get
            {
                return this.hasLoaded;
            }
        }

        public List<CompletedQuest> CompletedQuests
        {
            get
            {
                return this.completedQuests;
            }
            
        }

        /// <summary>
        /// Every direct child with a Quest component whose own object is active (activeSelf, so a
        /// parent's state is not considered), in sibling order and of any status. The list is
        /// rebuilt on each read.
        /// </summary>
        public List<Quest> LoadedQuests
        {
            get
            {
                List<Quest> found = new List<Quest>();
                for (int i = 0; i < this.transform.childCount; i++)
                {
                    Quest quest = this.transform.GetChild(i).GetComponent<Quest>();
                    if (quest == null)
                        continue;
                    if (!quest.gameObject.activeSelf)
                        continue;
                    found.Add(quest);
                }
                return found;
            }
        }

        /// <summary>
        /// Same scan as LoadedQuests, kept to Active status. TopQuest relies on the sibling order
        /// of this list.
        /// </summary>
        public List<Quest> ActiveQuests
        {
            get
            {
                List<Quest> found = new List<Quest>();
                for (int i = 0; i < this.transform.childCount; i++)
                {
                    Quest quest = this.transform.GetChild(i).GetComponent<Quest>();
                    if (quest == null)
                        continue;
                    if (!quest.gameObject.activeSelf)
                        continue;
                    if (quest.Status != QuestStatus.Active)
                        continue;
                    found.Add(quest);
                }
                return found;
            }
        }

        /// <summary>
        /// A name that is not loaded gives null, which the setter reports with a warning and
        /// ignores.
        /// </summary>
        public void SetTopQuest(string questName)
        {
            this.TopQuest = GetQuest(questName);
        }

        /// <summary>
        /// The top quest is the first active quest in sibling order. Example: children [Q1
        /// Inactive, Q2 Active, Q3 Active] give Q2; setting Q3 moves it to the first sibling, so
        /// later reads give Q3.
        /// </summary>
        public Quest TopQuest
        {
            get
            {
                List<Quest> quests = this.ActiveQuests;
                if (quests.Count == 0)
                    return null;
                return quests[0];
            }
            set
            {
                if (value == null)
                {
                    Debug.LogWarning("Tried to set TopQuest to nonexistent Quest");
                    return;
                }

                if (value.Status != QuestStatus.Active)
                {
                    Debug.LogWarning("Quest " + value.name + " is not active, so it cannot be made TopQuest.");
                    return;
                }

                // Moving the object is the only record of the choice; no field holds it.
                value.gameObject.transform.SetAsFirstSibling();
                FireEvent("ChangedTopQuest", value);
            }
        }

        /// <summary>
        /// The GameObject forms of these lists serve binding; each mirrors a Quest list with the
        /// same filters.
        /// </summary>
        public GameObject BindableTopQuest
        {
            get
            {
                Quest top = this.TopQuest;
                if (top == null)
                    return null;
                return top.gameObject;
            }
        }

        public List<GameObject> BindableQuests
        {
            get
            {
                List<GameObject> found = new List<GameObject>();
                for (int i = 0; i < this.transform.childCount; i++)
                {
                    Quest quest = this.transform.GetChild(i).GetComponent<Quest>();
                    if (quest == null)
                        continue;
                    if (!quest.gameObject.activeSelf)
                        continue;
                    found.Add(quest.gameObject);
                }
                return found;
            }
        }

        public List<GameObject> BindableActiveQuests
        {
            get
            {
                List<GameObject> found = new List<GameObject>();
                for (int i = 0; i < this.transform.childCount; i++)
                {
                    Quest quest = this.transform.GetChild(i).GetComponent<Quest>();
                    if (quest == null)
                        continue;
                    if (!quest.gameObject.activeSelf)
                        continue;
                    if (quest.Status != QuestStatus.Active)
                        continue;
                    found.Add(quest.gameObject);
                }
                return found;
            }
        }

        public List<GameObject> BindableCompleteQuests
        {
            get
            {
                List<GameObject> found = new List<GameObject>();
                for (int i = 0; i < this.transform.childCount; i++)
                {
                    Quest quest = this.transform.GetChild(i).GetComponent<Quest>();
                    if (quest == null)
                        continue;
                    if (!quest.gameObject.activeSelf)
                        continue;
                    if (quest.Status != QuestStatus.Complete)
                        continue;
                    found.Add(quest.gameObject);
                }
                return found;
            }
        }

        /// <summary>
        /// Two passes so all active quests come before all complete ones whatever their sibling
        /// order: children [C1 Complete, A1 Active, C2 Complete] give [A1, C1, C2].
        /// </summary>
        public List<GameObject> BindableActiveAndCompleteQuests
        {
            get
            {
                List<GameObject> found = new List<GameObject>();
                for (int i = 0; i < this.transform.childCount; i++)
                {
                    Quest quest = this.transform.GetChild(i).GetComponent<Quest>();
                    if (quest == null)
                        continue;
                    if (!quest.gameObject.activeSelf)
                        continue;
                    if (quest.Status != QuestStatus.Active)
                        continue;
                    found.Add(quest.gameObject);
                }
                for (int i = 0; i < this.transform.childCount; i++)
                {
                    Quest quest = this.transform.GetChild(i).GetComponent<Quest>();
                    if (quest == null)
                        continue;
                    if (!quest.gameObject.activeSelf)
                        continue;
                    if (quest.Status != QuestStatus.Complete)
                        continue;
                    found.Add(quest.gameObject);
                }
                return found;
            }
        }

        /// <summary>
        /// Looked up through Conductor.instance on each read; the as cast yields null when the
        /// registered service is not a LocalizationService.
        /// </summary>
        public LocalizationService LocService
        {
            get
            {
                return Conductor.instance.GetLocalServiceByInterface<ILocalizationService>() as LocalizationService;
            }
        }

        public void Initialize(Conductor conductor)
        {
            // The character's storage keys joined with slashes into one string, so two selections
            // can be compared with ==.
            System.Func<string> characterKeys = () => string.Join("/", StorageUtilities.GenerateGenericStorageKeys(StorageLevel.Character).ToArray());
            System.Action<Conductor> load = (Conductor obj) =>
            {
                // Recorded before loading, so selecting this character again while its load is
                // still running changes nothing.
                loadedKeys = characterKeys();
                IStorageService ssvc = conductor.GetLocalServiceByInterface<IStorageService>();
                
                if (ssvc != null)
                {
                    // Quests are loaded with this transform as parent, so they become the children
                    // every query scans.
                    ssvc.LoadList<Quest>(StorageUtilities.GenerateGenericStorageKeys(StorageLevel.Character), null, this.transform).AddCallback((result, args) => 
                    {

                        // Only quests already Active after loading get the completion handler;
                        // GrantQuest adds its own for quests granted later.
                        List<Quest> added = this.ActiveQuests;

                        for(int i =0; i < added.Count; i++)
                        {
                            added[i].Subscribe("Status", (CATEvent evt) =>
                            {

                                QuestStatus status = (QuestStatus)evt.data;
                                if (status == QuestStatus.Complete)
                                {
                                    CompletedQuest c = new CompletedQuest(evt.source.name);
                                    // The null check covers a completion that happens before the
                                    // completed list has been loaded.
                                    if(this.completedQuests != null)
                                        this.completedQuests.Add(c);
                                    // The completed entry is stored and the quest's own entry
                                    // deleted, so a later load brings the quest back only as a
                                    // CompletedQuest.
                                    ssvc.UpdateListItem(c);
                                    ssvc.DeleteListItem(evt.source.GetComponent<Quest>());
                                }
                            });
                        }




                        // The completed list is loaded only inside the quest list's callback, so
                        // OnQuestsLoaded fires once both are in place.
                        ssvc.LoadList<CompletedQuest>(StorageUtilities.GenerateGenericStorageKeys(StorageLevel.Character)).AddCallback( (result2, args2)=>  {
                            // The as cast leaves completedQuests null when the result is not a
                            // List<CompletedQuest>.
                            completedQuests = result2 as List<CompletedQuest>;
                            hasLoaded = true;
                            CATEventManager.FireGlobalEvent(this.gameObject, "OnQuestsLoaded", this.gameObject);
                            return result2;
                        });
                        return result;
                       
                    });
                }
                else
                {
                    // Without storage nothing is loaded and OnQuestsLoaded is not fired; HasLoaded
                    // is the only sign.
                    completedQuests = new List<CompletedQuest>();
                    hasLoaded = true;
                }
                
            };
            // The load is handed to the conductor instead of being run here; until it runs,
            // loadedKeys stays null.
            conductor.CallOnInitialized(load);
            // A character selected later (in a lobby) gets its own quests: the loaded ones go back
            // to inactive and the selected character's are loaded, as at the start. A selection
            // before the start-time load is left to it, and the character whose quests are loaded,
            // selected again, changes nothing.
            selectSubscription = SubscribeGlobal("OnSelectCharacter", (CATEvent evt) =>
            {
                if (loadedKeys == null || characterKeys() == loadedKeys)
                    return;
                // Deactivate also resets every stage and step, so no stage of the previous
                // character stays Active.
                List<Quest> quests = this.LoadedQuests;
                for (int i = 0; i < quests.Count; i++)
                    Deactivate(quests[i]);
                load(conductor);
            });
        }

        /// <summary>
        /// Expects Initialize to have run, since only it sets selectSubscription.
        /// </summary>
        public Deferred Stop()
        {
            selectSubscription.Unsubscribe();
            return Deferred.Succeed(true);
        }

        public Deferred GrantQuest(CATContext context, Quest quest)
        {
            // Duplicates are refused by name: an active quest or a completed entry with the same
            // name gives false before CanGrant is asked.
            List<Quest> quests = this.ActiveQuests;
            for (int i = 0; i < quests.Count; i++)
            {
                if (quests[i].name == quest.name)
                    return Deferred.Succeed(false);
            }

            for (int i = 0; i < completedQuests.Count; i++)
            {
                if (completedQuests[i].name == quest.name)
                    return Deferred.Succeed(false);
            }

            // CanGrant decides asynchronously; the loaded child is looked up only inside its
            // callback, so the scan sees the children as they are then.
            return quest.CanGrant(context).AddCallback((result, args) =>
            {
                if (!((bool)result))
                    return result;
                
                // A loaded child with this name is reused whatever its status, so a removed quest
                // is reactivated in place; only when none exists is the given quest cloned under
                // this service.
                quests = this.LoadedQuests;
                Quest q = null;
                for (int i = 0; i < quests.Count; i++)
                {
                    if (quests[i].name == quest.name)
                    {
                        q = quests[i];
                        break;
                    }
                }

                if (q == null)
                    q = GameObject.Instantiate(quest.gameObject, this.transform).GetComponent<Quest>();

                // A cloned object without a Quest component ends the grant with false.
                if (q == null)
                    return false;

                // The subscription is added on every grant, so a quest removed and granted again
                // receives one more handler each time. It comes before the quest is set active, so a
                // quest done as it starts is recorded.
                q.Subscribe("Status", (CATEvent evt) =>
                {
                    QuestStatus status = (QuestStatus)evt.data;
                    if (status == QuestStatus.Complete)
                    {
                        CompletedQuest c = new CompletedQuest(evt.source.name);
                        if (this.completedQuests != null)
                            this.completedQuests.Add(c);
                        // Storage is looked up when the quest completes, so without storage the
                        // completion is still recorded in memory.
                        IStorageService storage = Conductor.GetConductor().GetLocalServiceByInterface<IStorageService>();
                        if(storage != null)
                        {
                            storage.UpdateListItem(c);
                            storage.DeleteListItem(evt.source.GetComponent<Quest>());
                        }
                    }
                });
                q.Status = QuestStatus.Active;
                // Once Active the quest is among ActiveQuests; if it is first in sibling order it
                // is now the top quest and listeners are told.
                if (this.TopQuest == q)
                    this.FireEvent("ChangedTopQuest", q);
                this.FireEvent("QuestGranted", q);
                this.FireEvent("QuestsChanged", q);
                return true;
            });            
        }
        
        /// <summary>
        /// Only quests already loaded as children can be granted by name; an unknown name gives
        /// false without calling CanGrant.
        /// </summary>
        public Deferred GrantQuest(CATContext context, string questName)
        {
            List<Quest> quests = this.LoadedQuests;
            for (int i = 0; i < quests.Count; i++)
            {
                if (quests[i].name == questName)
                {
                    return GrantQuest(context, quests[i]);
                }
            }
            return Deferred.Succeed(false);
        }

        public Deferred RemoveQuest(CATContext context, string questName)
        {
            List<Quest> quests = this.LoadedQuests;
            for(int i = 0; i < quests.Count; i++)
            {
                if(quests[i].name == questName)
                {
                    // Read before the status change, because once the quest is Inactive TopQuest
                    // moves on to the next active quest.
                    bool wasTop = this.TopQuest == quests[i];
                    // A quest that is not Active keeps its status, yet the events still fire and
                    // the result is true. Its stages are left as they are, unlike in ResetQuest.
                    if(quests[i].Status == QuestStatus.Active)
                        quests[i].Status = QuestStatus.Inactive;
                    if (wasTop)
                        this.FireEvent("ChangedTopQuest", quests[i]);
                    this.FireEvent("QuestRemoved", quests[i]);
                    this.FireEvent("QuestsChanged", quests[i]);
                    return Deferred.Succeed(true);
                }
            }
            return Deferred.Succeed(false);
        }

        public Deferred CompleteQuest(CATContext context, string questName)
        {
            // Only active quests can be completed. The Status change reaches the handlers added at
            // load or grant, which record the completion; the quest's stages are not changed.
            List<Quest> quests = this.ActiveQuests;
            for (int i = 0; i < quests.Count; i++)
            {
                if (quests[i].name == questName)
                {
                    quests[i].Status = QuestStatus.Complete;
                    return Deferred.Succeed(true);
                }
            }
            return Deferred.Succeed(false);
        }

        /// <summary>
        /// First loaded quest of that name whatever its status, or null.
        /// </summary>
        public Quest GetQuest(string questName)
        {
            List<Quest> quests = this.LoadedQuests;
            for (int i = 0; i < quests.Count; i++)
            {
                if (quests[i].name == questName)
                {
                    return quests[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Resets the loaded quest with its stages and steps first. For an active quest, when storage
        /// exists, its delete result is returned and the completed list is not checked.
        /// </summary>
        public Deferred ResetQuest(string questName)
        {
            List<Quest> quests = this.LoadedQuests;
            for (int i = 0; i < quests.Count; i++)
            {
                if (quests[i].name == questName)
                {
                    // Read before Deactivate, which sets the status to Inactive.
                    bool wasActive = quests[i].Status == QuestStatus.Active;
                    Deactivate(quests[i]);
                    IStorageService storage = Conductor.GetConductor().GetLocalServiceByInterface<IStorageService>();
                    if (storage != null && wasActive)
                        return storage.DeleteListItem(quests[i]);
                } 
            }

            // The completed entries are removed from storage and from memory, which lets GrantQuest
            // grant the quest again. A quest granted twice has one entry per grant's handler.
            for(int i = 0; i < this.completedQuests.Count; i++)
            {
                if (completedQuests[i].name == questName)
                {
                    IStorageService storage = Conductor.GetConductor().GetLocalServiceByInterface<IStorageService>();
                    if (storage != null)
                        storage.DeleteListItem(completedQuests[i]);
                    // i-- keeps the index on the entry that slid into the removed slot. Example:
                    // for [A, A, B], resetting A removes index 0, rechecks index 0, removes the
                    // second A, then passes over B.
                    this.completedQuests.RemoveAt(i--);
                }
            }
            return Deferred.Succeed(true);
        }        

        public Deferred ResetAllQuests(CATContext context)
        {
            // Quests stay as children after this; only their statuses and stored entries are
            // reset.
            IStorageService storage = Conductor.GetConductor().GetLocalServiceByInterface<IStorageService>(); 
            List<Quest> quests = this.LoadedQuests;
            for (int i = 0; i < quests.Count; i++)
            {

                Deactivate(quests[i]);

                if (storage != null)
                    storage.DeleteListItem(quests[i]);
            }

            if (storage != null)
            {
                for (int i = 0; i < this.completedQuests.Count; i++)
                    storage.DeleteListItem(completedQuests[i]);
            }

            // Needs the completed list to be loaded, as it is cleared whether or not storage
            // exists.
            this.completedQuests.Clear();

            return Deferred.Succeed(true);
        }

        /// <summary>
        /// Sets the quest, its stages and their steps back to inactive.
        /// </summary>
        static void Deactivate(Quest quest)
        {
            quest.Status = QuestStatus.Inactive;

            // Stages and steps go through their own Status setters, so a stage leaving Active
            // stops its start actions, runs its stop actions and drops its step handlers.
            List<Stage> stages = quest.Stages;
            for(int s = 0; s < stages.Count; s++)
            {
                stages[s].Status = QuestStatus.Inactive;

                List<Step> steps = stages[s].Steps;
                for (int t = 0; t < steps.Count; t++)
                {
                    steps[t].Status = QuestStatus.Inactive;
                }
            }
        }

        /// <summary>
        /// Clones every Quest found in the given hierarchy, including nested and inactive ones,
        /// without a duplicate-name check. Each copy keeps its quest's name, by which it is granted.
        /// </summary>
        public void LoadQuests(GameObject quests)
        {
            Quest[] questSet = quests.GetComponentsInChildren<Quest>(true);
            for (int i = 0; i < questSet.Length; i++)
                GameObject.Instantiate(questSet[i].gameObject, this.transform).name = questSet[i].name;
        }

        /// <summary>
        /// Only the first match is destroyed. Unity destroys objects at the end of the frame, so
        /// LoadedQuests still lists it until then.
        /// </summary>
        public void UnloadQuest(string questName)
        {
            List<Quest> quests = this.LoadedQuests;
            for (int i = 0; i < quests.Count; i++)
            {
                if(quests[i].name == questName)
                {
                    GameObject.Destroy(quests[i].gameObject);
                    break;
                }
            }
        }

        /// <summary>
        /// The same deferred destruction applies: the quests are still listed until the frame ends.
        /// </summary>
        public void UnloadAllQuests()
        {
            List<Quest> quests = this.LoadedQuests;
            for (int i = 0; i < quests.Count; i++)
            {
                GameObject.Destroy(quests[i].gameObject);
            }
        }
    }
}
