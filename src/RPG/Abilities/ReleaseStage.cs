/*
 * Starts the presentation of an ability release, then hands over to the ActionList run it extends.
 * When the stage is not already running, Run plays the release clip through the conductor's local
 * audio service and sets an animator trigger on the animation targets. Either part is skipped if
 * its value, the conductor or the service is missing. Validate expects an Ability as parent and
 * warns when there are no EffectGroup children.
 */
using System.Collections.Generic;
using EldeVia.Audio;
using EldeVia.CAT;
using EldeVia.CAT.Extensions;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.RPG.Abilities
{
    [CATAllowSubObjects(new System.Type[] { typeof(CATAction) })]
    public class ReleaseStage : ActionList
    {
        [Header("Animation")]
        [Tooltip("The animation trigger to set on the animation target when warming up.")]
        public StringValue animationTrigger;

        [Header("Sound")]
        [Tooltip("The game object to attach sounds to.")]
        public CATarget soundTarget = new CATarget(CATargetType.None);

        [Tooltip("The mixer group to use.")]
        public AudioMixerGroupValue audioMixerGroup;

        [Tooltip("Audio options.")]
        public AudioSourceOptions audioSourceOptions;

        [Tooltip("Sound to play when buying")]
        public AudioClipValue releaseSound;

        [Tooltip("The game object with an Animator to set animations on.")]
        public CATarget animationTarget= new CATarget(CATargetType.None);

        public override Deferred Run(CATContext context_)
        {
            // A second call during a run goes straight to the base, so sound and animation play
            // once per run.
            if (IsRunning)
            {
                return base.Run(context_);
            }

            // Play release sound, if any
            var warmUpClip = releaseSound.GetValue(context_);
            if (warmUpClip != null)
            {
                var conductor = Conductor.GetConductor();
                if (conductor != null)
                {
                    var service = conductor.GetLocalServiceByInterface<IAudioService>();
                    if (service != null)
                    {
                        // The clip is played once for each resolved sound target, attached to that
                        // object through the service.
                        soundTarget.WithTargets(context_, (GameObject obj) =>
                        {
                            service.PlayClip(warmUpClip, obj, audioMixerGroup.GetValue(context_), audioSourceOptions);
                        });

                        // With type None the clip is also played through the overload that takes
                        // no game object, so a release without a sound target still plays the
                        // clip.
                        if (soundTarget.type == CATargetType.None)
                        {
                            service.PlayClip(warmUpClip, audioMixerGroup.GetValue(context_), audioSourceOptions);
                        }
                    }
                }
            }

            // Set any animation states
            var animationTriggerVal = animationTrigger.GetValue(context_);
            if (!string.IsNullOrEmpty(animationTriggerVal))
            {
                animationTarget.WithTargets(context_, (GameObject obj) =>
                {
                    Animator anim = obj.GetComponent<Animator>();
                    if (anim != null)
                    {
                        // Objects without an Animator, or whose Animator lacks a parameter of that
                        // name, are passed over, so one trigger name can be aimed at mixed
                        // targets.
                        if (anim.HasParameter(animationTriggerVal))
                        {
                            anim.SetTrigger(animationTriggerVal);
                        }
                    }
                });
            }

            // Sound and trigger are started before the base run, so they accompany the stage's
            // actions rather than follow them.
            return base.Run(context_);
        }

        /// <summary>
        /// Validate the script and resolve any issues that validate can.
        /// </summary>
        /// <returns>human readable string of issues.</returns>
        public override List<ValidationResult> Validate()
        {
            var results = base.Validate();

            // A missing parent fails this check the same way as a parent without Ability.
            if (transform.parent == null ||
                transform.parent.GetComponent<Ability>() == null)
            {
                results.Add(ValidationResult.Error(this, string.Empty, "Must have an Ability as a parent."));
            }

            // Only EffectGroups returned by FilterChildren count, so a stage holding other actions
            // alone still gets this warning.
            if (FilterChildren<EffectGroup>().Count == 0)
            {
                results.Add(ValidationResult.Warning(this, string.Empty, "This release has no effect groups."));
            }

            results.AddRange(ValidateField("soundTarget"));
            results.AddRange(ValidateField("audioMixerGroup"));
            results.AddRange(ValidateField("releaseSound"));
            results.AddRange(ValidateField("animationTrigger"));
            results.AddRange(ValidateField("animationTarget"));

            return results;
        }
    }

}
