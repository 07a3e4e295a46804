/*
 * Describes one interaction an object can offer: its child CAT conditions decide whether it is
 * available, and its child CAT actions carry it out. CanInteract checks those conditions against
 * evaluationRequirement. Interact first plays the optional sound, then fires the target and source
 * animator triggers, and finally runs the actions, returning the deferred from running them.
 * GetPrefab reads the prefab from the linked interaction type.
 */
using EldeVia.Audio;
using EldeVia.CAT;
using EldeVia.CAT.Extensions;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.RPG.Interactions
{
    /// <summary>
    /// Base class for an Interaction between two game objects.
    /// </summary>
    [CATegory("RPG/Interaction")]
    [CATAllowSubObjects(typeof(CATAction), typeof(CATCondition))]
    public class Interaction : CATEventManager
    {
        /// <summary>
        /// Besides naming the kind of interaction, this supplies the prefab that GetPrefab returns;
        /// when it is null, GetPrefab returns null.
        /// </summary>
        [Tooltip("The type of interaction. Should link up to one defined on the conductor.")]
        public InteractionType interactionType;

        [Header("Animation")]
        [Tooltip("The animation parameter to trigger on the target when interacting.")]
        public StringValue targetAnimationTrigger;
        [Tooltip("The animation parameter to trigger on the source when interacting.")]
        public StringValue sourceAnimationTrigger;
        [Tooltip("The mixer group to use.")]
        public AudioMixerGroupValue audioMixerGroup;
        [Tooltip("Audio options.")]
        public AudioSourceOptions audioSourceOptions;
        [Tooltip("Sound to play when interacting")]
        public AudioClipValue interactSound;

        [Tooltip("Number of conditions that must pass for this interaction to be available.")]
        public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

        [Tooltip("The source game object with an Animator to trigger animations on.")]
        public CATarget sourceAnimationTarget = new CATarget(CATargetType.None);
        [Tooltip("The target game object with an Animator to trigger animations on.")]
        public CATarget targetAnimationTarget = new CATarget(CATargetType.None);

        [Header("Sound")]
        [Tooltip("The game object to attach sounds to.")]
        public CATarget soundTarget = new CATarget(CATargetType.None);

        /// <summary>
        /// All actions to run when interacting.
        /// </summary>
        public System.Collections.Generic.List<CATAction> Actions
        {
            // Re-filtered from the child objects on every read rather than cached, so changes to
            // the children show up at once; Interact reads it once per call.
            get
            {
                return FilterChildren<CATAction>();
            }
        }

        /// <summary>
        /// All conditions that must pass for this interaction to be available.
        /// </summary>
        public System.Collections.Generic.List<CATCondition> Conditions
        {
            get
            {
                return FilterChildren<CATCondition>();
            }
        }

        /// <summary>
        /// Returns if this interaction can be performed.
        /// </summary>
        public virtual Deferred CanInteract(CATContext context)
        {
            // A fresh empty list is passed for the targets argument on each call, so nothing
            // carries over between checks.
            return CheckConditions(Conditions, context, new System.Collections.Generic.List<GameObject>(), evaluationRequirement);
        }

        /// <summary>
        /// Performs the interaction.
        /// </summary>
        public virtual Deferred Interact(CATContext context)
        {
            // Sound is optional: a null clip, a missing conductor or a missing IAudioService each
            // skip audio silently, and the rest of Interact still runs.
            var clip = interactSound.GetValue(context);
            if (clip != null)
            {
                var conductor = Conductor.GetConductor();
                if (conductor != null)
                {
                    var asvc = conductor.GetLocalServiceByInterface<IAudioService>();
                    if (asvc != null)
                    {
                        // Plays one copy of the clip on each object that soundTarget resolves to,
                        // with the same mixer group and options.
                        soundTarget.WithTargets(context, obj => {
                            asvc.PlayClip(clip, obj, audioMixerGroup.GetValue(context), audioSourceOptions);
                        });
                        // With a None target the clip is played through the overload that takes no
                        // game object.
                        if (soundTarget.type == CATargetType.None)
                        {
                            asvc.PlayClip(clip, audioMixerGroup.GetValue(context), audioSourceOptions);
                        }
                    }
                }
            }
            // The same local holds first the target trigger and then the source trigger; a null or
            // empty name skips that side.
            var open = targetAnimationTrigger.GetValue(context);
            if (!string.IsNullOrEmpty(open))
            {
                targetAnimationTarget.WithTargets(context, obj => {
                    var anim = obj.GetComponent<Animator>();
                    // Objects without an Animator, or whose Animator lacks the parameter, are
                    // skipped instead of having SetTrigger called with an unknown name.
                    if (anim != null && anim.HasParameter(open))
                    {
                        anim.SetTrigger(open);
                    }
                });
            }
            open = sourceAnimationTrigger.GetValue(context);
            if (!string.IsNullOrEmpty(open))
            {
                sourceAnimationTarget.WithTargets(context, obj => {
                    var anim = obj.GetComponent<Animator>();
                    if (anim != null && anim.HasParameter(open))
                    {
                        anim.SetTrigger(open);
                    }
                });
            }
            // Actions run only after the sound and triggers have been started.
            return RunActions(Actions, context);
        }

        /// <summary>
        /// Gets the prefab for this interaction, usually from the InteractionType.
        /// </summary>
        public GameObject GetPrefab(CATContext context, GameObject target)
        {
            // Returns null when either the type or its prefab value is unset; otherwise the prefab
            // is resolved against the given context.
            if (interactionType == null || interactionType.prefab == null)
            {
                return null;
            }
            return interactionType.prefab.GetValue(context);
        }
    }
}
