/*
 * Binds UI data to whatever the bound character is currently targeting. SetContext resolves the
 * bound object, moves the context owner to that object's CombatManager target, and rebinds itself
 * and every child DataBindBase. Each call renews its subscriptions: a fired OnTargetChanged
 * re-runs SetContext, and a data binding that publishes a new reference updates the owner.
 */
using System.Collections.Generic;
using EldeVia.CAT;
using UnityEngine;

namespace EldeVia.RPG.Combat
{
    [CATegory("UI/Combat")]
    public class CombatTargetDataBind : DataBindBase
    {
        public override void SetContext(CATContext newContext)
        {
            // An inactive object only stores the context in setNewContext; nothing is bound on
            // this call.
            if (!this.gameObject.activeInHierarchy)
            {
                this.setNewContext = newContext;
            }
            else if (!this.started)
            {
                // Before the component has started, binding is handed to the DelaySetContext
                // coroutine with the stored context.
                this.setNewContext = newContext;
                StartCoroutine(DelaySetContext());
            }
            else
            {
                this.setNewContext = null;
                var gameObject = bindTo.First(newContext);
                // All earlier subscriptions are dropped first, so repeated calls, including those
                // from OnTargetChanged, do not stack handlers.
                for (int i = 0; i < this.bindSubs.Count; i++)
                {
                    if (this.bindSubs[i] != null)
                    {
                        this.bindSubs[i].Unsubscribe();
                    }
                }
                this.bindSubs.Clear();
                if (gameObject != null)
                {
                    CombatManager component = gameObject.GetComponent<CombatManager>();
                    this.context = new CATContext(newContext, gameObject);
                    // From here gameObject holds the bound character's combat target, which may be
                    // null.
                    gameObject = component.target.GetValue(this.context);
                    this.bindSubs.Add(component.Subscribe("OnTargetChanged", delegate (CATEvent evt)
                    {
                        // A target change reruns the whole binding with the same incoming context,
                        // so the UI follows the new target.
                        SetContext(newContext);
                    }, false));
                }
                if (bindTo.DataBindings != null)
                {
                    for (int i = 0; i < this.bindTo.DataBindings.Count; i++)
                    {
                        this.bindSubs.Add(this.bindTo.DataBindings[i].Subscribe(CATarget.StripTypePrefix(this.bindTo.referenceName), delegate (CATEvent obj)
                        {
                            // The handler edits this.context as it stands when the event fires,
                            // which by then is the combat-target context built below.
                            if (obj.data is GameObject)
                            {
                                this.context.owner = (obj.data as GameObject);
                            }
                            else if (obj.data is List<GameObject> && (obj.data as List<GameObject>).Count > 0)
                            {
                                this.context.owner = (obj.data as List<GameObject>)[0];
                            }
                            else if (obj.data is Component)
                            {
                                this.context.owner = (obj.data as Component).gameObject;
                            }
                            BindData();
                            FilterChildren<DataBindBase>(delegate (DataBindBase binding)
                            {
                                binding.SetContext(this.context);
                                return false;
                            }, false);
                        }, false));
                    }
                }
                // Without a combat target, this.context keeps whatever was set above, which is the
                // bound character's own context when one was found.
                if (gameObject != null)
                {
                    this.context = new CATContext(newContext, gameObject);
                }
                BindData();
                // The callback is used only for its effect on each child; returning false keeps
                // the child out of the returned list.
                FilterChildren<DataBindBase>(delegate (DataBindBase binding)
                {
                    binding.SetContext(this.context);
                    return false;
                }, true);
            }
        }
    }
}
