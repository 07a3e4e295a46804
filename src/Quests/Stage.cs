/*
 * Tracks one stage of a quest: its status, the step objects among its children and the action
 * objects that run when it starts, stops and completes. Setting Status to Active runs start
 * actions and activates every step after subscribing to it; once all required steps are complete
 * the handler completes the stage. Completing runs complete actions, moves the parent quest to its
 * next stage or completes it, and notifies the quest service. Activate rebuilds the running state
 * without changing the status or firing events, and GetState and SetState save and restore the
 * stage and its steps as nested dictionaries.
 */
using UnityEngine;
using EldeVia.Localization;
using EldeVia.CAT;
using System.Collections.Generic;
using EldeVia.CAT.Values;
using EldeVia.Storage;

namespace EldeVia.Quests
{

    [CATAllowChildActionTypes(CATActionType.Stop | CATActionType.Complete)]
    [CATegory("Quests")]
    public class Stage : CATEventManager, IQuestPart
    {
        public LocalizedValue stageName;
        public LocalizedValue description;
        public bool hideStepsInUI;
        /// <summary>
        /// Backing value for Status; SetState writes it directly, bypassing the setter.
        /// </summary>
        QuestStatus status;

        /// <summary>
        /// Handlers on each step's Status event, created when the stage goes Active or Activate
        /// runs and removed when it leaves Active.
        /// </summary>
        List<EventSubscription> stepSubscriptions;

        /// <summary>
        /// While true the Status setter only stores the value; SetState holds it for the whole
        /// restore.
        /// </summary>
        bool initializing;

        public string Name
        {
            get
            {
                return stageName.GetLocalizedString();
            }
        }

        public string Description
        {
            get
            {
                return description.GetLocalizedString();
            }
        }

        /// <summary>
        /// First Active step in child order, or null when none is active.
        /// </summary>
        public Step TopStep
        {
            get
            {
                List<Step> steps = this.Steps;
                for (int i = 0; i < steps.Count; i++)
                {
                    if (steps[i].Status == QuestStatus.Active)
                        return steps[i];
                }

                return null;
            }
        }

        public GameObject BindableTopStep
        {
            get
            {

                Step top = this.TopStep;
                if (top == null)
                    return null;
                return top.gameObject;
            }
        }

        public QuestStatus Status
        {
            get
            {
                return this.status;
            }

            set
            {
                // Assigning the current status does nothing, so repeated assignments fire no
                // events and run no actions.
                if (status == value)
                    return;
                var oldStatus = this.status;
                status = value;
                // During a restore the value changes with no event, no actions and no step
                // changes.
                if (initializing)
                    return;
                FireEvent("Status", status);

                if (this.status == QuestStatus.Active)
                {
                    List<CATAction> actions = this.StartActions;
                    for (int i = 0; i < actions.Count; i++)
                    {
                        // Actions run in a context built on the parent object, the quest the stage
                        // belongs to.
                        actions[i].Run(new CATContext(this.transform.parent.gameObject));
                    }

                    actions = this.StopActions;
                    for (int i = 0; i < actions.Count; i++)
                        actions[i].Stop();

                    // The steps list is read once and captured by each handler, so steps added
                    // later are not checked.
                    List<Step> steps = Steps;
                    this.stepSubscriptions = new List<EventSubscription>();
                    for (int i = 0; i < steps.Count; i++)
                    {
                        // Every step is activated after its handler is in place, so a step done
                        // as it starts is seen. The handler completes the stage once all
                        // non-optional steps are Complete; optional steps never block completion.
                        this.stepSubscriptions.Add(steps[i].Subscribe("Status", (CATEvent evt) =>
                        {
                            QuestStatus status = (QuestStatus)evt.data;
                            if(status == QuestStatus.Complete)
                            {
                                for(int s = 0; s < steps.Count; s++)
                                {
                                    // isOptional is evaluated in the quest's context on each
                                    // check, so a step's optionality can vary at run time.
                                    // Example: steps [A required Complete, B optional Active, C
                                    // required Complete] let the stage complete.
                                    if (!steps[s].isOptional.GetValue(new CATContext(this.transform.parent.gameObject)) && steps[s].Status != QuestStatus.Complete)
                                        return;
                                }
                                Status = QuestStatus.Complete;
                            }
                            

                        }));
                        steps[i].Status = QuestStatus.Active;
                    }
                }
                else if(oldStatus == QuestStatus.Active)
                {
                    List<CATAction> actions = this.StartActions;
                    for (int i = 0; i < actions.Count; i++)
                        actions[i].Stop();

                    actions = this.StopActions;
                    for (int i = 0; i < actions.Count; i++)
                    {
                        actions[i].Run(new CATContext(this.transform.parent.gameObject));
                    }

                    List<Step> steps = Steps;
                    for(int i = 0; i < steps.Count; i++)
                    {
                        // Completed steps keep their status, so their progress survives the stage
                        // being stopped.
                        if (steps[i].Status != QuestStatus.Complete)
                            steps[i].Status = QuestStatus.Inactive;
                    }
                    // Steps are set Inactive before the handlers are removed; the handlers ignore
                    // any status but Complete.
                    for (int i = 0; i < this.stepSubscriptions.Count; i++)
                    {
                        this.stepSubscriptions[i].Unsubscribe();
                    }
                }

                // Completion runs after the deactivation branch, so stop actions run before
                // complete actions; only for this assignment, not again after a step done as the
                // stage started has completed it.
                if (value == QuestStatus.Complete)
                {
                    List<CATAction> actions = this.CompleteActions;
                    for (int i = 0; i < actions.Count; i++)
                    {
                        actions[i].Run(new CATContext(this.transform.parent.gameObject));
                    }

                    Quest parentQuest = this.transform.parent.gameObject.GetComponent<Quest>();
                    // The quest moves on only when this is its current stage. Example: with stages
                    // [A, B, C], completing B while B is current makes C current; completing C
                    // completes the quest.
                    if (parentQuest != null && parentQuest.CurrentStage == this)
                    {
                        List<Stage> stages = parentQuest.Stages;
                        int ind = stages.IndexOf(this);
                        if (ind + 1 < stages.Count)
                        {
                            parentQuest.CurrentStage = stages[ind + 1];
                        }
                        else
                        {
                            parentQuest.Status = QuestStatus.Complete;
                        }
                    }

                    // Listeners of the quest service hear of the stage's completion, and of a
                    // top-quest change when this stage's quest is the top quest.
                    Conductor cond = Conductor.GetConductor();
                    if (cond != null)
                    {
                        IQuestService questSvc = cond.GetLocalServiceByInterface<IQuestService>();
                        if (questSvc != null)
                        {
                            if (questSvc.TopQuest == parentQuest)
                                questSvc.FireEvent("ChangedTopQuest", parentQuest);
                            questSvc.FireEvent("QuestStageCompleted", this);
                            questSvc.FireEvent("QuestsChanged", this);
                        }
                    }

                    
                }

            }
        }

        /// <summary>
        /// Unlike the setter, steps are not set Active here; only steps already Active have their
        /// own Activate called, and no Status event fires.
        /// </summary>
        public void Activate()
        {
            List<CATAction> actions = this.StartActions;
            for (int i = 0; i < actions.Count; i++)
            {
                actions[i].Run(new CATContext(this.transform.parent.gameObject));
            }

            actions = this.StopActions;
            for (int i = 0; i < actions.Count; i++)
                actions[i].Stop();

            List<Step> steps = Steps;
            this.stepSubscriptions = new List<EventSubscription>();
            for (int i = 0; i < steps.Count; i++)
            {
                if(steps[i].Status == QuestStatus.Active)
                {
                    steps[i].Activate();
                }
                this.stepSubscriptions.Add(steps[i].Subscribe("Status", (CATEvent evt) =>
                {
                    QuestStatus status = (QuestStatus)evt.data;
                    if (status == QuestStatus.Complete)
                    {
                        for (int s = 0; s < steps.Count; s++)
                        {
                            if (!steps[s].isOptional.GetValue(new CATContext(this.transform.parent.gameObject)) && steps[s].Status != QuestStatus.Complete)
                                return;
                        }
                        Status = QuestStatus.Complete;
                    }

                    // The return above skips this while a required step is still incomplete, so a
                    // save follows any non-Complete step change or a step completion that finishes
                    // the stage.
                    Quest quest = this.transform.parent.gameObject.GetComponent<Quest>();

                    if(quest != null)
                        quest.QueueSave();
                }));
            }
        }

        /// <summary>
        /// An empty override, so no start-time work from the base class runs for a stage.
        /// </summary>
        protected override void Start()
        {

        }

        public bool IsCompleted
        {
            get
            {
                return this.status == QuestStatus.Complete;
            }
        }

        /// <summary>
        /// Start actions are the children with no action type whose names contain neither "stop"
        /// nor "complete", case-insensitively.
        /// </summary>
        protected List<CATAction> StartActions
        {
            get
            {
                return FilterChildren<CATAction>((CATAction action)=> {

                    if (action.name.ToLower().Contains("stop"))
                        return false;

                    if (action.name.ToLower().Contains("complete"))
                        return false;

                    if (action.actionTypes != CATActionType.None)
                        return false;

                    return true;
                });
            }
        }

        /// <summary>
        /// Either test qualifies an action. A child of type None named "CompleteStopper" lands in
        /// both StopActions and CompleteActions, while one whose type is exactly Stop | Complete,
        /// with neither word in its name, is in none of the three lists.
        /// </summary>
        protected List<CATAction> StopActions
        {
            get
            {
                return FilterChildren<CATAction>((CATAction action) => {

                    if (action.actionTypes == CATActionType.Stop)
                        return true;

                    if (action.name.ToLower().Contains("stop"))
                        return true;

                    return false;
                });
            }
        }

        protected List<CATAction> CompleteActions
        {
            get
            {
                return FilterChildren<CATAction>((CATAction action) => {

                    if (action.actionTypes == CATActionType.Complete)
                        return true;

                    if (action.name.ToLower().Contains("complete"))
                        return true;

                    return false;
                });
            }
        }

        /// <summary>
        /// The Step children found by FilterChildren, in that order; TopStep and the completion
        /// check use this order.
        /// </summary>
        public virtual List<Step> Steps
        {
            get
            {
                return FilterChildren<Step>();
            }
        }


        public List<GameObject> BindableSteps
        {
            get
            {
                List<GameObject> found = new List<GameObject>();
                List<Step> steps = this.FilterChildren<Step>();
                for (int i = 0; i< steps.Count; i++)
                {
                    found.Add(steps[i].gameObject);
                }
                return found;
            }
        }

        /// <summary>
        /// Like BindableSteps, leaving out steps marked hideInUI.
        /// </summary>
        public List<GameObject> DisplaySteps
        {
            get
            {
                List<GameObject> found = new List<GameObject>();
                List<Step> steps = this.FilterChildren<Step>();
                for (int i = 0; i < steps.Count; i++)
                {
                    if(!steps[i].hideInUI)
                        found.Add(steps[i].gameObject);
                }
                return found;
            }
        }

        /// <summary>
        /// Status is stored as its int value and steps under their object names, so two steps
        /// sharing a name keep only the last one's state.
        /// </summary>
        public Dictionary<string, object> GetState(IStorageService service)
        {
            Dictionary<string, object> state = new Dictionary<string, object>();
            state["name"] = this.name;
            state["status"] = (int)status;


            List<Step> steps = this.Steps;
            Dictionary<string, object> stepStates = new Dictionary<string, object>();
            state["steps"] = stepStates;
            for(int i =0; i < steps.Count; i++)
            {
                stepStates[steps[i].name] = steps[i].GetState(service);
            }

            return state;
        }

        public void SetState(IStorageService service, Dictionary<string, object> state)
        {
            // Requires the "steps" and "status" entries; each step entry is matched by its own
            // "name" field, not by its dictionary key.
            Dictionary<string, object> stepStates = state["steps"] as Dictionary<string, object>;
            List<Step> steps = this.Steps;
            initializing = true;
            // Assigned to the field, so no event fires, no actions run and no step handlers are
            // made.
            status = (QuestStatus)state["status"];
            var it = stepStates.Keys.GetEnumerator();
            while(it.MoveNext())
            {
                Dictionary<string, object> ss = stepStates[it.Current] as Dictionary<string, object>;                
                // Entries with no matching step are ignored, and steps with no entry keep their
                // current state.
                for(int i = 0; i < steps.Count; i++)
                {
                    if((string)ss["name"] == steps[i].name)
                    {                        
                        steps[i].SetState(service, ss);
                        break;
                    }
                }
            }
            initializing = false;
        }

        /// <summary>
        /// Reports a stage without steps or outside a Quest as warnings, and any continuous
        /// complete or stop action as an error.
        /// </summary>
        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> found = base.Validate();
            if (this.Steps.Count == 0)
                found.Add(ValidationResult.Warning(this, "steps", "No steps are defined."));
            List<CATAction> actions = this.CompleteActions;
            for (int i = 0; i < actions.Count; i++)
            {
                if (actions[i].IsContinuous)
                    found.Add(ValidationResult.Error(this, "completeActions", "Complete Actions must not be continuous, but " + actions[i].name + " is."));
            }
            actions = this.StopActions;
            for (int i = 0; i < actions.Count; i++)
            {
                if (actions[i].IsContinuous)
                    found.Add(ValidationResult.Error(this, "stopActions", "Stop Actions must not be continuous, but " + actions[i].name + " is."));
            }

            // Action contexts and the quest to advance both come from the parent, so a stage
            // outside a Quest has no quest to move on.
            if (this.transform.parent == null || this.transform.parent.GetComponent<Quest>() == null)
                found.Add(ValidationResult.Warning(this, "", "Please move this Stage to be a child of a Quest."));
            return found;

        }


    }
}
