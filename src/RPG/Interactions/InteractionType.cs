/*
 * Defines a kind of interaction as a trigger that fires when a named input button is released or a
 * linked UI button is clicked. GetTarget resolves which nearby InteractionManager should receive
 * the interaction: it finds colliders around each player and keeps managers whose interaction of
 * this type can currently be used. It then returns the one closest to a player. InteractionService
 * starts listening on each type, and when one fires it calls GetTarget and passes the result to
 * that manager's Interact. StartListening stores the context in cachedContext, which Update uses
 * for per-frame button polling. StopListening releases the UI button subscriptions and clears the
 * cached context.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.RPG.Interactions
{
    /// <summary>
    /// Defines a type of interaction.
    /// </summary>
    [CATegory("RPG/Interaction")]
    [CATDescription("Defines a type of interaction.", new [] {
        "label: The name of the interaction.",
        "description: A description of the interaction.",
        "sprite: An icon to use in the interaction selection window.",
        "prefab: A prefab that can be spawned above the character's head for this interaction.",
        "buttonName: The name of an input button that will trigger this interaction.",
        "uiButtonTarget: A UI button that will trigger this interaction.",
        "player: The player for which this interaction type is meant for.",
        "targetSelectionMethod: How targets will be picked for interaction.",
        "radius: The max distance from the player that the interaction will work.",
        "layerMask: A layer mask to determine what objects can be interacted with."
    })]
    public class InteractionType : CATrigger
    {
        #region Public Variables

        /// <summary>
        /// The name of the interaction.
        /// </summary>
        [Tooltip("The name of the interaction.")]
        public LocalizedValue label;

        /// <summary>
        /// A description of the interaction.
        /// </summary>
        [Tooltip("A description of the interaction.")]
        public LocalizedValue description;

        /// <summary>
        /// An icon to use in the interaction selection window.
        /// </summary>
        [Tooltip("An icon to use in the interaction selection window.")]
        public SpriteValue sprite;

        /// <summary>
        /// A prefab that can be spawned above the character's head for this interaction.
        /// </summary>
        [Tooltip("An icon to use in the interaction selection window.")]
        public GameObjectValue prefab;

        /// <summary>
        /// The name of an input button that will trigger this interaction.
        /// </summary>
        [Tooltip("A prefab that can be spawned above the character's head for this interaction.")]
        public StringValue buttonName;

        /// <summary>
        /// A UI button that will trigger this interaction.
        /// </summary>
        [Tooltip("The name of an input button that will trigger this interaction.")]
        public CATarget uiButtonTarget;

        /// <summary>
        /// The player for which this interaction type is meant for.
        /// </summary>
        [Tooltip("A UI button that will trigger this interaction.")]
        public CATarget player = new CATarget(CATargetType.Player);

        /// <summary>
        /// How targets will be picked for interaction.
        /// </summary>
        [Tooltip("The player for which this interaction type is meant for.")]
        public InteractionTargetSelectionMethod targetSelectionMethod;

        /// <summary>
        /// The max distance from the player that the interaction will work.
        /// </summary>
        [Tooltip("The max distance from the player that the interaction will work.")]
        public FloatValue radius;

        /// <summary>
        /// A layer mask to determine what objects can be interacted with.
        /// </summary>
        [Tooltip("A layer mask to determine what objects can be interacted with.")]
        public LayerMaskValue layerMask = new LayerMaskValue(-1);

        #endregion

        #region Public Functions

        /// <summary>
        /// Starts listening to the specified events.
        /// </summary>
        /// <param name="context">The context to start listening with.</param>
        /// <param name="callback">The callback to call when the trigger is fired.</param>
        public override Deferred StartListening(CATContext context, TriggerCallback callback)
        {
            // Starting again only forwards to the base and adds no further button subscriptions.
            if (IsListening)
            {
                return base.StartListening(context, callback);
            }

            var deferred = base.StartListening(context, callback);

            // CheckInput runs from Update, which has no context of its own, so the button name is
            // resolved against this stored context.
            cachedContext = context;

            // The check at start fires only if the button is released on the same frame that
            // listening starts.
            if (checkOnStart)
            {
                CheckInput();
            }

            subscriptions = new List<EventSubscription>();

            // Targets without a Button component are ignored. Those that have one receive a
            // UIButtonEvents component if they lack it, and OnButtonClicked is subscribed to its
            // event.
            uiButtonTarget.WithTargets(context, delegate(GameObject obj)
            {
                var but = obj.GetComponent<Button>();

                if (but != null)
                {
                    var ev = but.gameObject.GetOrAddComponent<UIButtonEvents>();

                    subscriptions.Add(ev.Subscribe(ev.EventName, OnButtonClicked));
                }
            });
            
            return deferred;
        }

        /// <summary>
        /// Gets the valid target of a specific interaction. This is needed because it's not always obvious what target gets the interaction.
        /// </summary>
        /// <param name="context"></param>
        public Deferred GetTarget(CATContext context)
        {
            // Starts as an already-succeeded null, so a selection method that no case handles
            // yields no target; InteractionService's callback then returns without interacting.
            Deferred result = Deferred.Succeed(null);

            switch (targetSelectionMethod)
            {
                // Searches a sphere around each player, using the radius and layer mask read from
                // the context.
                case InteractionTargetSelectionMethod.ClosestWithinRadius3D:
                    {
                        var dlist = new List<Deferred>();
                        var targets = new List<InteractionManager>();

                        player.WithTargets(context, delegate (GameObject obj)
                        {
                            // The layer mask defaults to -1, which has every bit set, so by
                            // default colliders on all layers are found.
                            Collider[] cols = Physics.OverlapSphere(obj.transform.position, radius.GetValue(context), layerMask.GetValue(context).value);

                            foreach (var col in cols)
                            {
                                // The manager must be on the same GameObject as the collider,
                                // because GetComponent does not search parents or children.
                                var mgr = col.GetComponent<InteractionManager>();

                                if (mgr == null)
                                {
                                    continue;
                                }

                                // Ownership is checked first because GetInteractionByType would
                                // return null and CanInteract would then throw; a disabled
                                // interaction is skipped.
                                if (!mgr.HasInteractionType(this) || !mgr.GetInteractionByType(this).gameObject.activeInHierarchy)
                                {
                                    continue;
                                }

                                // The availability check uses a context whose object is the
                                // manager's GameObject and whose only target is this player, the
                                // same shape InteractionService later builds for Interact. A
                                // manager within range of several players can be added more than
                                // once.
                                dlist.Add(mgr.GetInteractionByType(this).CanInteract(new CATContext(context, mgr.gameObject, new List<GameObject> { obj })).AddCallback(delegate (object res, object[] p) {
                                    if ((bool) res)
                                    {
                                        targets.Add(mgr);
                                    }

                                    return res;
                                }));
                            }
                        });

                        // GatherResults waits for every CanInteract check. The loop then keeps the
                        // smallest squared distance over all player–manager pairs. With distances
                        // 3 and 4 it compares 9 and 16 and picks the first, the same order that
                        // plain distances would give. Because the comparison is strict, the
                        // earlier manager wins a tie. An empty list returns null.
                        result = Deferred.GatherResults(dlist).AddCallback(delegate (object res, object[] p)
                        {
                            InteractionManager closest = null;
                            float dist = float.MaxValue;

                            for (int i = 0; i < targets.Count; i++)
                            {
                                player.WithTargets(context, delegate (GameObject obj)
                                {
                                    float cd = (obj.transform.position - targets[i].transform.position).sqrMagnitude;

                                    if (cd < dist)
                                    {
                                        closest = targets[i];
                                        dist = cd;
                                    }
                                });
                            }

                            return closest;
                        });
                        break;
                    }
                // Uses the 2D overlap. Converting the position to Vector2 drops z for the circle
                // test, but the closest-distance comparison below still uses full Vector3
                // positions.
                case InteractionTargetSelectionMethod.ClosestWithinRadius2D:
                    {
                        var dlist = new List<Deferred>();
                        var targets = new List<InteractionManager>();

                        player.WithTargets(context, delegate (GameObject obj)
                        {
                            Collider2D[] cols = Physics2D.OverlapCircleAll(obj.transform.position, radius.GetValue(context), layerMask.GetValue(context).value);

                            foreach (var col in cols)
                            {
                                var mgr = col.GetComponent<InteractionManager>();

                                if (mgr == null)
                                {
                                    continue;
                                }

                                // A manager with no interaction of this type, or one whose
                                // interaction object is inactive in the hierarchy, is skipped.
                                // This also keeps GetInteractionByType from returning null before
                                // CanInteract is called.
                                if (!mgr.HasInteractionType(this) || !mgr.GetInteractionByType(this).gameObject.activeInHierarchy)
                                {
                                    continue;
                                }

                                dlist.Add(mgr.GetInteractionByType(this).CanInteract(new CATContext(context, mgr.gameObject, new List<GameObject> { obj })).AddCallback(delegate (object res, object[] p) {
                                    if ((bool)res)
                                    {
                                        targets.Add(mgr);
                                    }

                                    return res;
                                }));
                            }
                        });

                        result = Deferred.GatherResults(dlist).AddCallback(delegate (object res, object[] p)
                        {
                            InteractionManager closest = null;
                            float dist = float.MaxValue;

                            for (int i = 0; i < targets.Count; i++)
                            {
                                player.WithTargets(context, delegate (GameObject obj)
                                {
                                    float cd = (obj.transform.position - targets[i].transform.position).sqrMagnitude;

                                    if (cd < dist)
                                    {
                                        closest = targets[i];
                                        dist = cd;
                                    }
                                });
                            }

                            return closest;
                        });
                        break;
                    }
            }

            return result;
        }

        #endregion

        #region Non-Public Variables

        /// <summary>
        /// Holds a reference to the cached context
        /// </summary>
        private CATContext cachedContext;

        /// <summary>
        /// Holds an array of subscriptions.
        /// </summary>
        private List<EventSubscription> subscriptions;

        #endregion

        #region Non-Public Functions

        // Polls the input every frame while listening, because button releases arrive through
        // polling rather than events.
        private void Update()
        {
            if (IsListening)
            {
                CheckInput();
            }
        }

        // An empty or missing button name turns off input triggering for this type.
        private void CheckInput()
        {
            var button = buttonName.GetValue(cachedContext);

            if (!string.IsNullOrEmpty(button) && InputWrapper.GetButtonUp(button))
            {
                OnUp();
            }
        }

        private void OnUp()
        {
            // Fires with an empty target list; InteractionService ignores these targets and picks
            // the receiver through GetTarget.
            Fire(true, new List<GameObject>());
        }

        /// <summary>
        /// Stops listening to events.
        /// </summary>
        public override void StopListening()
        {
            if (!IsListening)
            {
                return;
            }

            // After the base stop, Update no longer polls, since it checks IsListening first.
            // Clearing cachedContext therefore does not affect CheckInput.
            base.StopListening();

            for (int i = 0; i < subscriptions.Count; i++)
            {
                subscriptions[i].Unsubscribe();
            }

            subscriptions = null;
            cachedContext = null;
        }

        private void OnButtonClicked(CATEvent evt)
        {
            // Only events whose data is a Button fire; other event data is ignored.
            var btn = evt.data as Button;

            if (btn != null)
            {
                var targets = new List<GameObject>();

                targets.Add(btn.gameObject);

                // Fires with the clicked button's GameObject as the single target.
                Fire(true, targets);
            }
        }

        /// <summary>
        ///  Validates this component.
        /// </summary>
        public override List<ValidationResult> Validate()
        {
            var ret = base.Validate();

            // Each listed field is validated in turn, and its results are added after those from
            // the base validation.
            ret.AddRange(ValidateField("label"));
            ret.AddRange(ValidateField("description"));
            ret.AddRange(ValidateField("sprite"));
            ret.AddRange(ValidateField("prefab"));
            ret.AddRange(ValidateField("buttonName"));
            ret.AddRange(ValidateField("uiButtonTarget"));
            ret.AddRange(ValidateField("player"));
            ret.AddRange(ValidateField("radius"));

            return ret;
        }

        #endregion
    }
}
