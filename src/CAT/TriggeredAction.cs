/*
 * Runs a group of child actions whenever a child trigger fires, and a separate group of else
 * actions when the trigger releases. The main group excludes children whose name contains "else"
 * or that carry any action type; the else group takes children named "else" or marked Else. When
 * the trigger is targeted and some child action is not instant, each newly fired target gets its
 * own instantiated copies of the actions, tracked per target in _active. Otherwise the shared
 * child actions run on the fired targets and are stopped on release. Stop detaches the listener
 * and tears down everything.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;

namespace EldeVia.CAT
{
    [CATegory("Action/Utility")]
    [CATDescription("Requires at least one childed Action and exactly one Trigger. When the Trigger Fires, all childed Actions will run.",
        "triggerForNewTargets: If any targets are added, should this run?")]
    [CATAllowSubObjects(typeof(CATAction), typeof(CATrigger))]
    [CATAllowChildActionTypes(CATActionType.Else)]
    public class TriggeredAction : CATAction
    {
        /// <summary>
        /// Per-target clones that are still running. Run creates the map afresh, it shrinks as
        /// clones finish or are stopped, and Stop sets it to null, which tells late completion
        /// callbacks that teardown has already happened.
        /// </summary>
        private Dictionary<GameObject, List<CATAction>> _active;
        /// <summary>
        /// The Triggered Action is continuous if any of it's child actions are continuous.
        /// </summary>
        public override bool IsContinuous
        {
            get
            {
                // Actions is rebuilt from the children on every access, so the answer reflects the
                // current hierarchy.
                List<CATAction> actions = Actions;
                for (int i = 0; i < actions.Count; i++)
                {
                    if (actions[i].IsContinuous)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// The Actions that will run when the Trigger is pulled. This is all Action childed to this Triggered Action that do not have the name "else".
        /// </summary>
        public List<CATAction> Actions
        {
            get
            {
                // Any child with a non-default actionTypes is left out here, so a child marked
                // Else lands only in ElseActions; a name containing "else" in any letter case
                // moves a child there as well.
                return FilterChildren<CATAction>(action =>
                {
                    if (action.name.ToLower().Contains("else"))
                    {
                        return false;
                    }
                    if (action.actionTypes != default(CATActionType))
                    {
                        return false;
                    }
                    return true;
                }, false);
            }
        }

        /// <summary>
        /// The Actions that will run when the Trigger is inverted. This is all Action childed to this Triggered Action that have the name "else".
        /// </summary>
        public List<CATAction> ElseActions
        {
            get
            {
                return FilterChildren<CATAction>(action =>
                {
                    if (action.actionTypes == CATActionType.Else)
                    {
                        return true;
                    }
                    if (action.name.ToLower().Contains("else"))
                    {
                        return true;
                    }
                    return false;
                }, false);
            }
        }

        /// <summary>
        /// Gets the first active Trigger childed to this TriggeredAction.
        /// </summary>
        public CATrigger Trigger
        {
            get
            {
                // Only direct children are scanned, in hierarchy order, and a trigger on an
                // inactive child is skipped; e.g. with an inactive first trigger and an active
                // second one, the second is returned.
                for (int i = 0; i < transform.childCount; i++)
                {
                    CATrigger trigger = transform.GetChild(i).GetComponent<CATrigger>();
                    if (trigger == null)
                    {
                        continue;
                    }
                    if (!trigger.gameObject.activeSelf)
                    {
                        continue;
                    }
                    return trigger;
                }
                return null;
            }
        }

        public override Deferred Run(CATContext context)
        {
            if (IsRunning)
            {
                return base.Run(context);
            }
            Deferred deferred = base.Run(context);
            CATrigger trigger = Trigger;
            List<CATAction> actions = Actions;
            List<CATAction> elseActions = ElseActions;

            // allInstant chooses the mode: when it is false and the trigger is targeted, each
            // target gets clones; otherwise the shared actions run directly. An empty action list
            // counts as all instant.
            bool allInstant = true;
            for (int i = 0; i < actions.Count; i++)
            {
                if (!actions[i].IsInstant)
                {
                    allInstant = false;
                    break;
                }
            }

            // Without an active trigger the run is logged and stopped at once, and the deferred of
            // the already stopped run is returned.
            if (Trigger == null)
            {
                Debug.LogError("Triggered action is missing a trigger!", gameObject);
                Stop();
                return deferred;
            }
            // tnt fixes for the whole run whether the trigger is targeted, based on its type when
            // Run starts.
            bool tnt = Trigger.TriggerType == CATriggerType.TargetedTrigger;
            if (trigger == null)
            {
                return deferred;
            }
            // The map is made fresh on each run, so clone records from an earlier run do not carry
            // over.
            _active = new Dictionary<GameObject, List<CATAction>>();
            // The listener gets its own child context. Each callback reports whether the trigger
            // is now on and which targets changed.
            trigger.StartListening(new CATContext(context), delegate (CATrigger firingTrigger, bool state, List<GameObject> newTargets)
            {
                if (state)
                {
                    // Firing first stops any else actions still running from the previous release.
                    for (int i = 0; i < elseActions.Count; i++)
                    {
                        elseActions[i].Stop();
                    }
                    if (tnt)
                    {
                        if (!allInstant)
                        {
                            for (int i = 0; i < newTargets.Count; i++)
                            {
                                // A target that already has clones is skipped, so firing again for
                                // the same object does not stack more copies.
                                if (!_active.ContainsKey(newTargets[i]))
                                {
                                    _active[newTargets[i]] = new List<CATAction>();
                                    for (int j = 0; j < actions.Count; j++)
                                    {
                                        // Instantiate copies the action's GameObject, and each
                                        // copy runs with a context that holds only this one
                                        // target.
                                        CATAction iact = Instantiate(actions[j]);
                                        List<GameObject> targets = new List<GameObject>();
                                        targets.Add(newTargets[i]);
                                        if (!_active.ContainsKey(newTargets[i]))
                                        {
                                            _active[newTargets[i]] = new List<CATAction>();
                                        }
                                        _active[newTargets[i]].Add(iact);
                                        // The target is passed as the callback argument. When the
                                        // clone's run completes, the callback removes the clone
                                        // from that target's entry, drops the entry once it is
                                        // empty, and destroys the clone. The null check covers
                                        // completions that arrive after Stop has cleared _active.
                                        iact.Run(new CATContext(context.owner, targets)).
                                            AddBoth(delegate (object result, object[] args)
                                            {
                                                if (_active == null)
                                                {
                                                    return null;
                                                }
                                                GameObject gameObject = args[0] as GameObject;
                                                _active[gameObject].Remove(iact);
                                                if (_active[gameObject].Count == 0)
                                                {
                                                    _active.Remove(gameObject);
                                                }
                                                Destroy(iact.gameObject);
                                                return null;
                                            }, newTargets[i]);
                                    }
                                }
                            }
                        }
                        
                    }
                    // Shared actions run when the trigger fired with no specific targets, is not
                    // targeted, or has only instant actions; e.g. a targeted trigger with one
                    // continuous child and two new targets skips this and relies on the clones.
                    if (newTargets.Count == 0 || !tnt || allInstant)
                    {
                        RunActions(actions, new CATContext(context.owner, newTargets));
                    }
                }
                else
                {
                    if (tnt)
                    {
                        if (!allInstant)
                        {
                            for (int i = 0; i < newTargets.Count; i++)
                            {
                                // Releasing a targeted trigger stops and destroys only the clones
                                // of the released targets. The loop works on a copy because
                                // completion callbacks edit the stored list.
                                if (_active.ContainsKey(newTargets[i]))
                                {
                                    List<CATAction> actionsList = new List<CATAction>(_active[newTargets[i]]);
                                    for (int j = 0; j < actionsList.Count; j++)
                                    {
                                        CATAction action = actionsList[j];
                                        Debug.Log("Stopping " + action.name + " for " + newTargets[i].name);
                                        action.Stop();
                                        Destroy(action.gameObject);
                                    }
                                    _active.Remove(newTargets[i]);
                                }
                            }
                        }
                    }


                    if (newTargets.Count == 0 || !tnt || allInstant)
                    {

                        // Releasing an untargeted or all-instant trigger, or a release with no
                        // targets, tears down every remaining clone and stops the shared actions.
                        List<GameObject> targets = new List<GameObject>(_active.Keys);
                        for (int i = 0; i < targets.Count; i++)
                        {
                            List<CATAction> actionsList = new List<CATAction>(_active[targets[i]]);
                            for (int j = 0; j < actionsList.Count; j++)
                            {
                                CATAction action = actionsList[j];
                                action.Stop();
                                Destroy(action.gameObject);
                            }
                        }
                        _active.Clear();
                        for (int i = 0; i < actions.Count; i++)
                        {
                            actions[i].Stop();
                        }
                    }

                    // Else actions run only once no clone is left active; any that is still
                    // running is stopped first, so it restarts with the released targets.
                    if (_active.Count == 0)
                    {
                        for (int i = 0; i < elseActions.Count; i++)
                        {
                            CATAction elseAction = elseActions[i];
                            if (elseAction.IsRunning)
                            {
                                elseAction.Stop();
                            }
                            elseAction.Run(new CATContext(context.owner, newTargets));
                        }
                    }
                }
            });
            
            return deferred;
        }

        public override bool Stop()
        {
            if (!IsRunning)
            {
                // An action that is already stopped goes straight to the base, and its children
                // are left alone.
                return base.Stop();
            }
            // Trigger is looked up again, so listening stops on whichever child is the first
            // active trigger at this moment.
            if (Trigger != null)
            {
                Trigger.StopListening();
            }
            List<CATAction> actions = Actions;
            for (int i = 0; i < actions.Count; i++)
            {
                actions[i].Stop();
            }
            actions = ElseActions;
            for (int i = 0; i < actions.Count; i++)
            {
                actions[i].Stop();
            }
            if (_active != null)
            {
                List<GameObject> targets = new List<GameObject>(_active.Keys);
                for (int i = 0; i < targets.Count; i++)
                {
                    List<CATAction> actionsList = _active[targets[i]];
                    if (actionsList == null)
                    {
                        continue;
                    }
                    // The list is copied because stopping a clone can fire its callback, which
                    // removes the clone from the stored list.
                    actionsList = new List<CATAction>(actionsList);
                    for (int j = 0; j < actionsList.Count; j++)
                    {
                        CATAction act = actionsList[j];
                        act.Stop();
                        // This is checked after Stop because the clone's completion callback may
                        // already have destroyed it.
                        if (act != null && act.gameObject != null)
                        {
                            Destroy(act.gameObject);
                        }
                    }
                }
                // Setting the map to null makes any pending clone callbacks return without doing
                // anything.
                _active = null;
            }
            return base.Stop();
        }

        /// <summary>
        /// Check for fatal errors and warnings in this action.
        /// </summary>
        /// <returns>The outcome of the validation for this action.</returns>
        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            int triggerCount = FilterChildren<CATrigger>(null, false).Count;
            bool hasAction = false;
            // Any direct child with a CATAction component counts, else actions included.
            foreach (Transform child in transform)
            {
                if (child.GetComponent<CATAction>() != null)
                {
                    hasAction = true;
                }
            }
            // More than one trigger is only a warning, because the Trigger property uses the first
            // active one; having no trigger is an error.
            if (triggerCount > 1)
            {
                results.Add(ValidationResult.Warning(this,"TriggeredAction","You have multiple Triggers childed to this Triggered Action. Triggered Action will only listen to the top most Trigger."));
            }
            else if (triggerCount == 0)
            {
                results.Add(ValidationResult.Error(this, "TriggeredAction", "You need at least one Trigger childed to Triggered Action."));
            }
            if (!hasAction)
            {
                results.Add(ValidationResult.Warning(this, "TriggeredAction", "You have no Actions childed to this Triggered Action. Nothing will happen."));
            }
            return results;
        }
    }
}
