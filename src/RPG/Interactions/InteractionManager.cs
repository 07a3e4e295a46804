using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.RPG.Interactions
{
    /// <summary>
    /// Allows a GameObject to receive interactions.
    /// </summary>
    [CATAllowSubObjects(typeof(Interaction))]
    public class InteractionManager : CATEventManager
    {
        #region Public Properties

        /// <summary>
        /// If set, this object can be interacted with by clicking on it. Requires a collider.
        /// </summary>
        [Tooltip("If set, this object can be interacted with by clicking on it. Requires a collider.")]
        public BoolValue interactViaMouse = new BoolValue(true);

        /// <summary>
        /// Determines how this interacts with the UI
        /// </summary>
        [Tooltip("Determines how this interacts with the UI")]
        public MouseUIInteractionType uiInteractionType = MouseUIInteractionType.NotOverUI;

        /// <summary>
        /// Max distance mouse interaction works at.
        /// </summary>
        [Tooltip("Max distance mouse interaction works at.")]
        public FloatValue maxMouseInteractDistance = new FloatValue(5.0f);

        /// <summary>
        /// If set, the interaction selection prefab will be shown on interact instead of automatically using the default interaction.
        /// </summary>
        [Tooltip("If set, the interaction selection prefab will be shown on interact instead of automatically using the default interaction.")]
        public BoolValue showInteractionSelectionPrefab = new BoolValue(true);

        /// <summary>
        /// If set, this value will override the interaction selection prefab.
        /// </summary>
        [Tooltip("If set, this value will override the interaction selection prefab.")]
        public GameObjectValue overrideInteractionSelectionPrefab;

        /// <summary>
        /// If set, interact when the mouse is pressed.
        /// </summary>
        [Tooltip("If set, interact when the mouse is pressed.")]
        public BoolValue interactOnMouseDown;

        #endregion

        #region Public Functions

        /// <summary>
        /// Gets all the interactions.
        /// </summary>
        public List<Interaction> Interactions
        {
            get
            {
                // Passing true includes inactive children, so this list can hold interactions that
                // ActiveInteractions leaves out; HasInteractionType and GetInteractionByType see
                // those too.
                return FilterChildren<Interaction>(null, true);
            }
        }

        /// <summary>
        /// Gets all the interactions that are currently active.
        /// </summary>
        public List<Interaction> ActiveInteractions
        {
            get
            {
                // Only currently active child interactions; the filter argument is null, so every
                // active Interaction child is returned.
                return FilterChildren<Interaction>(null);
            }
        }

        /// <summary>
        /// Gets all of the active Interactions as GameObjects, for use in UI binding.
        /// </summary>
        public List<GameObject> BindableActiveInteractions
        {
            get
            {
                // A fresh list is built on each read, so UI binding sees a snapshot taken at read
                // time, not a live view.
                List<Interaction> interactions = ActiveInteractions;
                List<GameObject> objects = new List<GameObject>();

                for (int i = 0; i < interactions.Count; i++)
                {
                    objects.Add(interactions[i].gameObject);
                }

                return objects;
            }
        }

        /// <summary>
        /// Gets all of the Interactions as GameObjects, for use in UI binding.
        /// </summary>
        public List<GameObject> BindableInteractions
        {
            get
            {
                List<Interaction> interactions = Interactions;
                List<GameObject> objects = new List<GameObject>();

                for (int i = 0; i < interactions.Count; i++)
                {
                    objects.Add(interactions[i].gameObject);
                }

                return objects;
            }
        }

        /// <summary>
        /// Gets a list of available interactions.
        /// </summary>
        /// <param name="context">The context of the target/player.</param>
        public Deferred GetAvailableInteractions(CATContext context)
        {
            // Wraps the caller's context with this object so CanInteract checks see this manager's
            // GameObject alongside the player or target.
            context = new CATContext(context, gameObject);

            List<Deferred> deferreds = new List<Deferred>();
            List<Interaction> interactions = new List<Interaction>();
            List<Interaction> children = ActiveInteractions;

            for (int i = 0; i < children.Count; i++)
            {
                // Copy of the loop index captured by the callback; using i directly would read its
                // final value once the deferred completes later.
                int idx = i;
                deferreds.Add(children[idx].CanInteract(context).AddCallback(delegate (object res, object[] p)
                {
                    // If it succeeded, add the interaction.
                    if ((bool) res)
                    {
                        // Interactions are appended in the order their checks complete, not child
                        // order, so "first available" depends on completion order when checks
                        // finish asynchronously.
                        interactions.Add(children[idx]);
                    }

                    return res;
                }));
            }

            // Resolves only after every CanInteract deferred has reported; the result is the list
            // of passing interactions, which may be empty but is never null.
            return Deferred.GatherResults(deferreds).AddCallback(delegate (object res, object[] p)
            {
                return interactions;
            });
        }

        /// <summary>
        /// Gets an available interaction of a specific type.
        /// </summary>
        /// <typeparam name="T">A type of Interaction</typeparam>
        /// <param name="context">The context of the target/player.</param>
        public Deferred GetInteraction<T>(CATContext context) where T : Interaction
        {
            // Returns the first available interaction assignable to T, or null when none match,
            // including when the available list is empty.
            return GetAvailableInteractions(context).AddCallback(delegate (object res, object[] p)
            {
                List<Interaction> interactions = res as List<Interaction>;

                for (int i = 0; i < interactions.Count; i++)
                {
                    if (interactions[i] is T)
                    {
                        return interactions[i];
                    }
                }

                return null;
            });
        }

        /// <summary>
        /// Gets the first available interaction.
        /// </summary>
        /// <param name="context">The context of the target/player.</param>
        public Deferred GetDefaultInteraction(CATContext context)
        {
            // GetAvailableInteractions wraps the context again, so the manager's object is layered
            // twice; this is harmless for a lookup here.
            context = new CATContext(context, gameObject);

            return GetAvailableInteractions(context).AddCallback(delegate (object res, object[] p)
            {
                List<Interaction> interactions = res as List<Interaction>;
                Interaction inter = null;

                // With no available interactions the deferred resolves to null rather than
                // failing.
                if (interactions.Count > 0)
                {
                    inter = interactions[0];
                }

                return inter;
            });
        }

        /// <summary>
        /// Tries to interact with an InteractionType.
        /// </summary>
        /// <param name="interactionType">The InteractionType</param>
        /// <param name="context">The context of the player/target.</param>
        public Deferred Interact(CATContext context, InteractionType interactionType)
        {
            // Build a context
            context = new CATContext(context, gameObject);

            // If this is null, no specific type was requested, so pick from the available interactions.
            if (interactionType == null)
            {
                // No type was requested, so the choice is: a lone option runs directly, otherwise
                // the selection menu, otherwise the first available.
                return GetAvailableInteractions(context).AddCallback(delegate (object res2, object[] p2)
                {
                    List<Interaction> interactions = res2 as List<Interaction>;

                    // If there's only 1 interaction, then interact with that.
                    if (interactions.Count == 1)
                    {
                        // A single option always runs directly, even when
                        // showInteractionSelectionPrefab is set, so the menu never appears for
                        // just one choice.
                        return interactions[0].Interact(context);
                    }

                    // If showing the interaction selection, show it.
                    if (showInteractionSelectionPrefab.GetValue(context))
                    {
                        return ShowInteractionSelection(context);
                    }

                    // Otherwise, pick the first available, and interact with that.
                    return GetDefaultInteraction(context).AddCallback(delegate (object res, object[] p)
                    {
                        // Null means nothing was available; the null is passed on instead of
                        // calling Interact.
                        if (res == null)
                        {
                            return res;
                        }

                        return (res as Interaction).Interact(context);
                    });
                });
            }
            else
            {
                // Otherwise, find the interaction of the correct type, and interact with it.
                return GetAvailableInteractions(context).AddCallback(delegate (object res, object[] p)
                {
                    // Matching is by interactionType name, not reference, so two InteractionType
                    // assets with the same name are treated as the same type.
                    List<Interaction> interactions = res as List<Interaction>;

                    for (int i = 0; i < interactions.Count; i++)
                    {
                        if (interactions[i].interactionType.name == interactionType.name)
                        {
                            return interactions[i].Interact(context);
                        }
                    }

                    // Resolves to null when no available interaction has a matching type name.
                    return null;
                });
            }
        }

        /// <summary>
        /// Shows the prefab inside of the interaction selection.
        /// </summary>
        /// <param name="context">The context of the target/player.</param>
        public Deferred ShowInteractionSelection(CATContext context)
        {
            context = new CATContext(context, gameObject);


            return GetAvailableInteractions(context).AddCallback(delegate (object res, object[] p)
            {
                List<Interaction> interactions = res as List<Interaction>;
                // Separate context for the UI binder so the "Interactions" scope entry does not
                // leak into the caller's context.
                var context2 = new CATContext(context);
                var gos = new List<GameObject>();

                for (int i = 0; i < interactions.Count; i++)
                {
                    gos.Add(interactions[i].gameObject);
                }

                // The selector prefab binds to this scope key; renaming it breaks the binding.
                context2.scope["Interactions"] = new GameObjectListValue(gos);

                // Override the selection prefab
                GameObject sel = overrideInteractionSelectionPrefab.GetValue(context);

                // If there was no override, try grabbing it from the interaction service
                if (sel == null)
                {
                    // Fallback lookup: with no conductor or no IInteractionService, the menu is
                    // skipped and the available list is returned instead of a pending deferred.
                    Conductor conductor = Conductor.GetConductor();

                    if (conductor == null)
                    {
                        return res;
                    }

                    var service = conductor.GetLocalServiceByInterface<IInteractionService>();
                    
                    if (service == null)
                    {
                        return res;
                    }

                    sel = service.GetInteractionSelectionPrefab();
                }

                // If there still isn't one, don't do it.
                if (sel == null)
                {
                    return res;
                }

                // Spawned as a child of this object, so it is destroyed along with it; a previous
                // selector held in the field is hidden first.
                HideInteractionSelection(context);
                interactionSelector = Instantiate(sel, this.transform);
                
                // The binder is looked for on the root first, then on direct children only; deeper
                // descendants are not searched.
                var binder = interactionSelector.GetComponent<DataBindBase>();

                if (binder != null)
                {
                    binder.SetContext(context2);
                }
                else
                {
                    for (int i = 0; i < interactionSelector.transform.childCount; i++)
                    {
                        binder = interactionSelector.transform.GetChild(i).GetComponent<DataBindBase>();

                        if (binder != null)
                        {
                            binder.SetContext(context2);
                        }
                    }
                }
                
                // This deferred stays pending until HideInteractionSelection calls back with true,
                // so callers of Interact wait for the menu to close.
                interactionSelectorDeferred = new Deferred();
                
                return interactionSelectorDeferred;
            });
        }

        /// <summary>
        /// Hides the interaction prefab.
        /// </summary>
        /// <param name="context">The context of the target/player.</param>
        public void HideInteractionSelection(CATContext context)
        {
            // Nothing to hide when no selector is open; the pending deferred is left untouched in
            // that case.
            if (interactionSelector == null)
            {
                return;
            }

            Destroy(interactionSelector);

            // Completes the deferred returned by ShowInteractionSelection, then clears it so it
            // cannot be completed a second time.
            if (interactionSelectorDeferred != null)
            {
                interactionSelectorDeferred.Callback(true);
            }

            interactionSelectorDeferred = null;
        }

        /// <summary>
        /// Returns true if this Entity has an interaction of a specific interactiontype.
        /// </summary>
        /// <param name="interactionType">An InteractionType asset.</param>
        public bool HasInteractionType(InteractionType interactionType)
        {
            // Uses all interactions, inactive ones included, so this reports ownership, not
            // availability; a null interactionType throws.
            List<Interaction> interactions = Interactions;

            for (int i = 0; i < interactions.Count; i++)
            {
                if (interactions[i].interactionType.name == interactionType.name)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gets a specific interactionis of a specific interactiontype.
        /// </summary>
        /// <param name="interactionType">The interactiontype.</param>
        public Interaction GetInteractionByType(InteractionType interactionType)
        {
            // Returns only the first match by name, including inactive interactions; null when
            // none match.
            List<Interaction> interactions = Interactions;

            for (int i = 0; i < interactions.Count; i++)
            {
                if (interactions[i].interactionType.name == interactionType.name)
                {
                    return interactions[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Adds an interaction to the manager.
        /// </summary>
        /// <param name="prefab">The interaction prefab to add.</param>
        public void AddInteraction(Interaction prefab)
        {
            // The new interaction is instantiated as a child so FilterChildren picks it up;
            // listeners such as HasInteractionTypeTrigger recheck on this event.
            Interaction child = Instantiate(prefab, this.transform);

            FireEvent("OnInteractionsChanged", child);
        }

        /// <summary>
        /// Removes all the Interactions of a specific type. 
        /// </summary>
        /// <param name="interactionType">The interactionType of the interactions to remove.</param>
        public void RemoveInteraction(InteractionType interactionType)
        {
            // Only the first interaction with a matching name is destroyed, although the summary
            // says all of them.
            Interaction inter = GetInteractionByType(interactionType);

            if (inter != null)
            {
                Destroy(inter.gameObject);
            }

            // Fired even when nothing was removed. Destroy is deferred to the end of the frame, so
            // a listener checking immediately may still find the removed interaction.
            FireEvent("OnInteractionsChanged", null);
        }

        #endregion
        #region Non-Public Variables

        /// <summary>
        /// Holds reference to the instance of the interactionselection
        /// </summary>
        private GameObject interactionSelector;

        /// <summary>
        /// Holds external reference to show.
        /// </summary>
        private Deferred interactionSelectorDeferred;

        #endregion

        #region Non-Public Functions

        /// <summary>
        /// Returns true if the interaction should happen based on the UI condition.
        /// </summary>
        private bool CheckUI()
        {
            // Any skips the EventSystem query entirely, so it works even when no EventSystem
            // exists.
            if (uiInteractionType == MouseUIInteractionType.Any)
            {
                return true;
            }

            // Requires an EventSystem in the scene, since EventSystem.current is dereferenced
            // here.
            bool overUI = EventSystem.current.IsPointerOverGameObject();

            if (uiInteractionType == MouseUIInteractionType.NotOverUI && !overUI)
            {
                return true;
            }

            if (uiInteractionType == MouseUIInteractionType.OnlyOverUI && overUI)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Function called when clicking.
        /// </summary>
        private void OnMouseUpAsButton()
        {
            CATContext context = new CATContext(this.gameObject);

            if (!CheckUI())
            {
                return;
            }

            if (!interactViaMouse.GetValue(context)) 
            {
                return;
            }

            // When mouse-down interaction is enabled, OnMouseDown handles the click, so release is
            // ignored to avoid interacting twice.
            if (interactOnMouseDown.GetValue(context))
            {
                return;
            }

            float maxDist = maxMouseInteractDistance.GetValue(context);

            GameObject player = new CATarget(CATargetType.Player).First(context);

            // Distance is checked only when a player exists and maxDist is positive; zero or a
            // negative value disables the range limit.
            if (player != null && maxDist > 0)
            {
                // Example: with maxDist 5, a player 6 units away gets no interaction.
                if ((this.transform.position - player.transform.position).magnitude > maxDist)
                {
                    return;
                }
            }

            if (player != null)
            {
                // Without a player the interaction still runs, with no targets set.
                context.targets = new List<GameObject>() { player };
            }

            Interact(context, null);
        }

        /// <summary>
        /// Function called when clicking.
        /// </summary>
        private void OnMouseDown()
        {
            CATContext context = new CATContext(this.gameObject);

            if (!CheckUI())
            {
                return;
            }

            if (!interactViaMouse.GetValue(context))
            {
                return;
            }

            // Mirror of OnMouseUpAsButton: this path acts only when interactOnMouseDown is set.
            if (!interactOnMouseDown.GetValue(context))
            {
                return;
            }

            float maxDist = maxMouseInteractDistance.GetValue(context);

            GameObject player = new CATarget(CATargetType.Player).First(context);

            if (player != null && maxDist > 0)
            {
                if ((this.transform.position - player.transform.position).magnitude > maxDist)
                {
                    return;
                }
            }

            if (player != null)
            {
                context.targets = new List<GameObject>() { player };
            }

            Interact(context, null);
        }

        #endregion
    }
}
