/*
 * Turns the target into a chest that is opened and closed through events. Run starts the child
 * traps and subscribes handlers on every CATEventManager of the target, and Stop removes those
 * handlers and stops the traps. Open checks the lock against the key in a target's inventory, then
 * fires the traps, the animation, the child actions, the OnOpen events, optional auto-loot and the
 * sound, and merges all their deferreds into one result. Close does the reverse with the
 * Stop-typed child actions. Open, Close and CanOpen read runContext.owner, so Run must come first.
 */
using System;
using System.Collections.Generic;
using EldeVia.Audio;
using EldeVia.CAT;
using EldeVia.CAT.Extensions;
using EldeVia.CAT.Values;
using EldeVia.RPG.Inventory;
using EldeVia.RPG.Interactions;
using EldeVia.RPG.Loot;
using UnityEngine;

namespace EldeVia.RPG.InteractiveObjects
{
    /// <summary>
    /// Causes the target to act like a Chest that can be opened, locked, and/or trapped.
    /// 
    /// target: The object to make into a chest.
    /// requiredKeyName: If set, an object with this name will be required to unlock the Chest before it can be opened.
    /// destroyKeyOnUse: If set, the key object wil be destroyed when unlocking the Chest.
    /// isOpenOnly: If set, the chest can only be opened.
    /// isOpen: Whether the Chest is open or not.
    /// isLocked: Whether the Chest is locked or not.
    /// unlockWhenKeyIsUsed: Automatically unlock the Chest if the key is used. Otherwise it is just opened.
    /// autoLootOnOpen: Automatically and instantly loot the chest when opened.
    /// openAnimationTrigger: The animation parameter to trigger when opening.
    /// closeAnimationTrigger: The animation parameter to trigger when closing.
    /// animationTarget: The game object with an Animator to trigger animations on.
    /// conditionEvaluationRequirement: How many conditions must be true for the Chest to be opened.
    /// soundTarget: The game object to attach sounds to.
    /// audioMixerGroup: The mixer group to use.
    /// openSound: Sound to play when opening
    /// lockedSound: Sound to play when locked
    /// closeSound: Sound to play when closing
    /// </summary>
    [CATegory("Action/RPG/Interactive Objects")]
    [CATDescription("Causes the target to act like a Chest that can be opened, locked, and/or trapped.", new string[] { "target: The object to make into a chest.", "requiredKeyName: If set, an object with this name will be required to unlock the Chest before it can be opened.", "destroyKeyOnUse: If set, the key object wil be destroyed when unlocking the Chest.", "isOpenOnly: If set, the chest can only be opened.", "isOpen: Whether the Chest is open or not.", "isLocked: Whether the Chest is locked or not.", "unlockWhenKeyIsUsed: Automatically unlock the Chest if the key is used. Otherwise it is just opened.", "autoLootOnOpen: Automatically and instantly loot the chest when opened.", "openAnimationTrigger: The animation parameter to trigger when opening.", "closeAnimationTrigger: The animation parameter to trigger when closing.", "animationTarget: The game object with an Animator to trigger animations on.", "conditionEvaluationRequirement: How many conditions must be true for the Chest to be opened.", "soundTarget: The game object to attach sounds to.", "audioMixerGroup: The mixer group to use.", "openSound: Sound to play when opening", "lockedSound: Sound to play when locked", "closeSound: Sound to play when closing" })]
    [CATAllowSubObjects(typeof(CATAction), typeof(CATCondition))]
    [CATAllowChildActionTypes(CATActionType.Stop)]
    public class ChestBehavior : CATAction
    {
        [Tooltip("The object to make into a chest.")]
        public CATarget target;

        [Tooltip("If set, an object with this name will be required to unlock the Chest before it can be opened.")]
        public StringValue requiredKeyName;

        [Tooltip("If set, the key object wil be destroyed when unlocking the Chest.")]
        public BoolValue destroyKeyOnUse;

        [Tooltip("If set, the chest can only be opened.")]
        public BoolValue isOpenOnly;

        [Tooltip("Whether the Chest is open or not.")]
        public BoolValue isOpen;

        [Tooltip("Whether the Chest is locked or not.")]
        public BoolValue isLocked;

        [Tooltip("Automatically unlock the Chest if the key is used. Otherwise it is just opened.")]
        public BoolValue unlockWhenKeyIsUsed;

        [Tooltip("Automatically and instantly loot the chest when opened.")]
        public BoolValue autoLootOnOpen;

        [Header("Animation")]
        [Tooltip("The animation parameter to trigger when opening.")]
        public StringValue openAnimationTrigger;
        [Tooltip("The animation parameter to trigger when closing.")]
        public StringValue closeAnimationTrigger;
        [Tooltip("How many conditions must be true for the Chest to be opened.")]
        public EvaluationRequirement conditionEvaluationRequirement = EvaluationRequirement.Any;
        [Tooltip("The game object with an Animator to trigger animations on.")]
        public CATarget animationTarget = new CATarget(CATargetType.None);

        [Header("Sound")]
        [Tooltip("The game object to attach sounds to.")]
        public CATarget soundTarget = new CATarget(CATargetType.None);
        [Tooltip("The mixer group to use.")]
        public AudioMixerGroupValue audioMixerGroup;
        [Tooltip("Sound to play when opening")]
        public AudioClipValue openSound;
        [Tooltip("Sound to play when locked")]
        public AudioClipValue lockedSound;
        [Tooltip("Sound to play when closing")]
        public AudioClipValue closeSound;
        [Tooltip("Audio options.")]
        public AudioSourceOptions audioSourceOptions;

        // Holds the subscriptions Run creates so that Stop can remove each one; it is null before
        // Run and again after Stop.
        List<EventSubscription> subs = null;

        // The context from Run, whose owner Open and Close resolve the chest's own targets with.
        CATContext runContext;

        // Always true, so the chest keeps its event subscriptions from Run until Stop is called.
        public override bool IsContinuous
        {
            get
            {
                return true;
            }
        }

        /*
         * Match all actions that are not Stop or a Trap
         */
        public List<CATAction> Actions
        {
            // Traps are left out because Run starts them and Open triggers them separately.
            // Stop-typed actions are left out because they belong to CloseActions. This keeps each
            // child action in only one of the open or close phases.
            get
            {
                return FilterChildren<CATAction>(act => { return !act.HasActionType(CATActionType.Stop) && act as TrapBehavior == null; });
            }
        }

        /*
         * Match Close actions
         */
        public List<CATAction> CloseActions
        {
            get
            {
                // These are run by Close and stopped by Open, the mirror image of Actions.
                return FilterChildren<CATAction>(act => { return act.HasActionType(CATActionType.Stop); });
            }
        }

        public List<CATCondition> Conditions
        {
            get
            {
                // Only CanOpen evaluates these conditions; Open does not check them, so callers
                // must ask CanOpen first if the conditions should gate opening.
                return FilterChildren<CATCondition>();
            }
        }

        public List<TrapBehavior> Traps
        {
            get
            {
                // Started in Run, stopped in Stop, and triggered on every Open that gets past the
                // lock.
                return FilterChildren<TrapBehavior>();
            }
        }

        public override Deferred Run(CATContext context)
        {
            // A second Run while already running goes straight to the base and skips the
            // subscription step, so each event does not get duplicate handlers.
            if (IsRunning) { return base.Run(context); }
            Deferred def = base.Run(context);
            // Kept so that Open, Close and CanOpen can rebuild any caller's context around the
            // owner from Run.
            runContext = context;
            List<TrapBehavior> traparray = Traps;
            for (int i = 0; i < traparray.Count; i++)
            {
                // The Deferreds returned by the traps' Run are discarded; only their Trigger
                // results in Open are gathered.
                traparray[i].Run(context);
            }

            subs = new List<EventSubscription>();

            target.WithTargets(context, delegate (GameObject obj)
            {
                // Each event manager on each target gets five subscriptions. For example, two
                // targets with one manager each leave ten entries in subs.
                foreach (CATEventManager em in obj.GetComponents<CATEventManager>())
                {
                    // The handlers capture the context from Run rather than the event, so every
                    // event-driven open or close uses the context that started the chest.
                    subs.Add(em.Subscribe("Open", delegate (CATEvent evt) { Open(context); }));
                    subs.Add(em.Subscribe("Close", delegate (CATEvent evt) { Close(context); }));
                    subs.Add(em.Subscribe("Toggle", delegate (CATEvent evt) { Toggle(context); }));
                    subs.Add(em.Subscribe("OnSwitchOn", delegate (CATEvent evt) { Open(context); }));
                    subs.Add(em.Subscribe("OnSwitchOff", delegate (CATEvent evt) { Close(context); }));
                }
            });
            return def;
        }

        public override bool Stop()
        {
            // When the chest is not running, subs may still be null, so the unsubscribe loop must
            // be skipped.
            if (!IsRunning) { return base.Stop(); }

            for (int i = 0; i < subs.Count; i++)
            {
                subs[i].Unsubscribe();
            }
            // Cleared so that the next Run starts a fresh list instead of adding to old, dead
            // subscriptions.
            subs = null;
            List<TrapBehavior> traparray = Traps;
            for (int i = 0; i < traparray.Count; i++)
            {
                traparray[i].Stop();
            }

            return base.Stop();
        }

        public Deferred CanOpen(CATContext context)
        {
            // Rebuilds the caller's context with the owner from Run, so the chest's values resolve
            // the same way here as in Open.
            context = new CATContext(context, runContext.owner);
            // When the chest is locked, at least one target of the context must hold the key item
            // in an InventoryManager. Unlike Open, this check only looks for the key and never
            // removes it.
            if (isLocked.GetValue(context))
            {
                string item = requiredKeyName.GetValue(context);
                bool usedItem = false;
                context.WithTargets(delegate (GameObject obj)
                {
                    // Once a holder has been found, the remaining targets are skipped.
                    if (usedItem) { return; }

                    InventoryManager inventory = obj.GetComponent<InventoryManager>();
                    if (inventory == null) { return; }

                    if (inventory.HasItem(item))
                    {
                        usedItem = true;
                    }
                });

                // With no key holder found the result is false at once, and the conditions are not
                // evaluated.
                if (!usedItem) { return Deferred.Succeed(false); }
            }

            // An empty object list is passed. The conditions are combined using
            // conditionEvaluationRequirement, which defaults to Any.
            return CheckConditions(Conditions, context, new List<GameObject>(), conditionEvaluationRequirement);
        }

        public Deferred Toggle(CATContext context)
        {
            // On an open-only chest this always goes to Open, which returns true at once when the
            // chest is already open, so toggling never closes it.
            if (isOpen.GetValue(context) && !isOpenOnly.GetValue(context))
            {
                return Close(context);
            }
            else
            {
                return Open(context);
            }
        }

        private void PlaySound(CATContext context, AudioClip clip)
        {
            // A missing clip, Conductor or audio service makes the sound silently skipped rather
            // than failing the open or close.
            if (clip == null) { return; }

            Conductor cond = Conductor.GetConductor();
            if (cond == null) { return; }

            IAudioService asvc = cond.GetLocalServiceByInterface<IAudioService>();
            if (asvc == null) { return; }

            // The clip is played once on each resolved sound target, through the chosen mixer
            // group.
            soundTarget.WithTargets(context, delegate (GameObject obj)
            {
                asvc.PlayClip(clip, obj, audioMixerGroup.GetValue(context), audioSourceOptions);
            });

            // A soundTarget of type None falls back to the overload that takes no GameObject, so
            // the sound still plays.
            if (soundTarget.type == CATargetType.None)
            {
                asvc.PlayClip(clip, audioMixerGroup.GetValue(context), audioSourceOptions);
            }
        }

        public Deferred Open(CATContext context)
        {
            // Same owner rebuild as CanOpen, so the lock, key and open-state values refer to the
            // chest set up by Run.
            context = new CATContext(context, runContext.owner);
            // Opening an open chest succeeds with true but repeats no traps, animations, actions
            // or sounds.
            if (isOpen.GetValue(context)) { return Deferred.Succeed(true); }

            List<Deferred> dlist = new List<Deferred>();

            if (isLocked.GetValue(context))
            {
                string item = requiredKeyName.GetValue(context);

                // A locked chest with no key name cannot be unlocked by a key. It plays the locked
                // sound and reports false.
                if (string.IsNullOrEmpty(item))
                {
                    PlaySound(context, lockedSound.GetValue(context));
                    return Deferred.Succeed(false);
                }
                
                bool usedItem = false;
                // The targets are searched in order until the first one that holds the key.
                context.WithTargets(delegate (GameObject obj)
                {
                    if (usedItem) { return; }

                    InventoryManager inventory = obj.GetComponent<InventoryManager>();
                    if (inventory == null) { return; }

                    if (inventory.HasItem(item))
                    {
                        usedItem = true;
                        // Only the first holder loses the key. The removal's Deferred joins the
                        // gathered result.
                        if (destroyKeyOnUse.GetValue(context))
                        {
                            dlist.Add(inventory.RemoveItem(inventory.GetItemByName(item)));
                        }
                    }
                });

                // No holder was found, so the open is refused with the locked sound, and no traps,
                // animation or actions are started.
                if (!usedItem)
                {
                    PlaySound(context, lockedSound.GetValue(context));
                    return Deferred.Succeed(false);
                }

                // Without this the chest stays locked: it opens this time, but a later Open after
                // a Close needs the key again.
                if (unlockWhenKeyIsUsed.GetValue(context)) { isLocked.SetValue(context, false); }
            }

            // Stops any close actions still running, so they don't overlap with the open actions
            // started below.
            StopTheseActions(CloseActions);

            // Trigger traps
            List<TrapBehavior> traparray = Traps;
            for (int i = 0; i < traparray.Count; i++)
            {
                // Each trap is triggered on every successful Open, and its Deferred is added to
                // the gathered result.
                dlist.Add(traparray[i].Trigger(context));
            }

            // An empty trigger name skips the animation step entirely.
            string opena = openAnimationTrigger.GetValue(context);

            if (!string.IsNullOrEmpty(opena))
            {
                animationTarget.WithTargets(context, delegate (GameObject obj)
                {
                    Animator an = obj.GetComponent<Animator>();
                    // Animators that lack the parameter are skipped, so the animation target may
                    // include objects without this trigger.
                    if (an != null && an.HasParameter(opena))
                    {
                        an.SetTrigger(opena);
                    }
                });
            }

            dlist.Add(RunActions(Actions, context));
            // The open state is set after the actions start but before OnOpen fires, so handlers
            // of that event already see the chest as open.
            isOpen.SetValue(context, true);

            target.WithTargets(context, delegate (GameObject obj)
            {
                CATEventManager[] em = obj.GetComponents<CATEventManager>();

                for (int i = 0; i < em.Length; i++)
                {
                    // The chest itself is passed along with the event to every manager on the
                    // target.
                    em[i].FireEvent("OnOpen", this);
                }

                InteractionManager im = obj.GetComponent<InteractionManager>();
                if (im != null)
                {
                    List<EldeVia.RPG.Interactions.Interaction> inters = im.Interactions;

                    for (int i = 0; i < inters.Count; i++)
                    {
                        // Each not-yet-looted loot interaction is triggered on Open only when
                        // autoLootOnOpen is set.
                        LootInteraction loot = inters[i] as LootInteraction;
                        if (loot != null && !loot.Looted && autoLootOnOpen.GetValue(context))
                        {
                            dlist.Add(inters[i].Interact(context));
                        }
                    }
                }
            });

            PlaySound(context, openSound.GetValue(context));

            // Merges the key removal, the trap triggers, the child actions and the loot
            // interactions into the single Deferred returned.
            Deferred gd = Deferred.GatherResults(dlist);

            return gd;
        }

        public Deferred Close(CATContext context)
        {
            // Same owner rebuild as Open, so both read and write the same isOpen value.
            context = new CATContext(context, runContext.owner);
            // An open-only chest ignores Close and reports success, so Close or OnSwitchOff events
            // leave it open.
            if (isOpenOnly.GetValue(context)) { return Deferred.Succeed(true); }
            if (!isOpen.GetValue(context)) { return Deferred.Succeed(true); }

            // Stops the open actions before the close actions run, mirroring the step in Open.
            StopTheseActions(Actions);

            List<Deferred> dlist = new List<Deferred>();
            // The variable is reused from Open but here holds the close trigger. An empty value
            // skips the animation.
            string opena = closeAnimationTrigger.GetValue(context);

            if (!string.IsNullOrEmpty(opena))
            {
                animationTarget.WithTargets(context, delegate (GameObject obj)
                {
                    Animator an = obj.GetComponent<Animator>();
                    if (an != null && an.HasParameter(opena))
                    {
                        an.SetTrigger(opena);
                    }
                });
            }

            dlist.Add(RunActions(CloseActions, context));
            // Cleared after the close actions start and before OnClose fires, matching the order
            // in Open.
            isOpen.SetValue(context, false);

            target.WithTargets(context, delegate (GameObject obj)
            {
                CATEventManager[] em = obj.GetComponents<CATEventManager>();

                for (int i = 0; i < em.Length; i++)
                {
                    em[i].FireEvent("OnClose", this);
                }
            });

            PlaySound(context, closeSound.GetValue(context));

            Deferred gd = Deferred.GatherResults(dlist);

            return gd;
        }

        // Changes only the stored lock state. No sound, animation or event accompanies it.
        public void SetLocked(CATContext context, bool locked)
        {
            isLocked.SetValue(context, locked);
        }

        public override List<ValidationResult> Validate()
        {
            // Adds each named field's validation results to the base results, in the order listed
            // below.
            List<ValidationResult> results = base.Validate();

            results.AddRange(ValidateField("target"));
            results.AddRange(ValidateField("requiredKeyName"));
            results.AddRange(ValidateField("destroyKeyOnUse"));
            results.AddRange(ValidateField("isOpenOnly"));
            results.AddRange(ValidateField("isOpen"));
            results.AddRange(ValidateField("isLocked"));
            results.AddRange(ValidateField("unlockWhenKeyIsUsed"));
            results.AddRange(ValidateField("autoLootOnOpen"));
            results.AddRange(ValidateField("openAnimationTrigger"));
            results.AddRange(ValidateField("closeAnimationTrigger"));
            results.AddRange(ValidateField("animationTarget"));
            results.AddRange(ValidateField("soundTarget"));
            results.AddRange(ValidateField("audioMixerGroup"));
            results.AddRange(ValidateField("openSound"));
            results.AddRange(ValidateField("lockedSound"));
            results.AddRange(ValidateField("closeSound"));

            return results;
        }
    }
}
