/*
 * Runs a craft as a yielding action with sound and animation around it. It starts a looping craft
 * sound and an animator trigger, then for each crafter and recipe pair checks CanCraft and, when
 * that passes, calls Craft. A failed check stops the loop and plays the failure sound; a finished
 * craft stops it and plays the success sound. The coroutine ends by yielding the gathered
 * deferreds of all pairs.
 */
using System.Collections;
using System.Collections.Generic;
using EldeVia.Audio;
using EldeVia.CAT;
using EldeVia.CAT.Extensions;
using EldeVia.CAT.Values;
using EldeVia.RPG.Inventory;
using UnityEngine;

namespace EldeVia.RPG.Crafting
{
    [CATegory("Action/RPG/Crafting", 0, 0)]
    [CATDescription("Start crafting an item.", new string[] {
        "crafter: The one doing the crafting.",
        "recipe: The recipe to use."})]
    public class CraftItemAction : CATYieldAction
    {
        [Tooltip("The one doing the crafting")]
        public CATarget crafter;
        [Tooltip("The recipe to use")]
        public CATarget recipe;

        [Tooltip("The game object with an Animator to trigger animations on.")]
        public CATarget animationTarget = new CATarget(CATargetType.None);
        [Header("Animation")]
        [Tooltip("The animation parameter to trigger when crafting.")]
        public StringValue animationTrigger;

        [Header("Sound")]
        [Tooltip("The game object to attach sounds to.")]
        public CATarget soundTarget = new CATarget(CATargetType.None);
        [Tooltip("The mixer group to use.")]
        public AudioMixerGroupValue audioMixerGroup;
        [Tooltip("Audio options.")]
        public AudioSourceOptions audioSourceOptions;

        [Tooltip("Sound to play when crafting")]
        public AudioClipValue craftSound;
        [Tooltip("Sound to play when crafting fails")]
        public AudioClipValue craftFailedSound;
        [Tooltip("Sound to play when succeeding")]
        public AudioClipValue craftSucceedSound;

        // Plays a clip through the conductor's local IAudioService and returns its player, or null
        // when the clip, the conductor or the service is missing. With a soundTarget of type None
        // the clip is played unattached; otherwise it is played on each target object, and the
        // player started last is the one returned.
        private AudioPlayer PlaySound(CATContext context, AudioClip clip)
        {
            if (clip == null)
            {
                return null;
            }

            Conductor conductor = Conductor.GetConductor();
            if (conductor == null)
            {
                return null;
            }

            IAudioService svc = conductor.GetLocalServiceByInterface<IAudioService>();

            if (svc == null)
            {
                return null;
            }

            AudioPlayer res = null;
            soundTarget.WithTargets(context, obj =>
            {

                res = svc.PlayClip(clip, obj, audioMixerGroup.GetValue(context), audioSourceOptions);
            });

            if(soundTarget.type == CATargetType.None)
            {
                res = svc.PlayClip(clip, audioMixerGroup.GetValue(context), audioSourceOptions);
            }

            return res;
        }

        protected override IEnumerator DoAction(CATContext context)
        {
            List<Deferred> dlist = new List<Deferred>();

            AudioPlayer craftPlayer = PlaySound(context, craftSound.GetValue(context));

            // Looping keeps the craft sound running until a callback below, or the empty case at
            // the end, stops it.
            if (craftPlayer != null)
            {
                craftPlayer.Player.loop = true;
            }

            string anim = animationTrigger.GetValue(context);
            // An empty or null trigger name skips animation entirely, and SetTrigger is called
            // only on animators that have that parameter.
            if (!string.IsNullOrEmpty(anim))
            {
                animationTarget.WithTargets(context, obj =>
                {
                    Animator animator = obj.GetComponent<Animator>();

                    if (animator == null)
                    {
                        return;
                    }

                    if (animator.HasParameter(anim))
                    {
                        animator.SetTrigger(anim);
                    }
                });
            }

            crafter.WithTargets(context, obj =>
            {
                InventoryManager mgr = obj.GetComponent<InventoryManager>();

                if (mgr == null)
                {
                    return;
                }

                // Recipe targets are resolved again for each crafter with an InventoryManager, so
                // every valid pair gets its own chained check and craft.
                recipe.WithTargets(context, rec =>
                {
                    CraftingRecipe recipe = rec.GetComponent<CraftingRecipe>();
                    if (recipe == null)
                    {
                        return;
                    }

                    // On a failed check the callback stops the loop, plays the failure sound and
                    // passes the false result on; otherwise it returns Craft's deferred, whose
                    // callback stops the loop, plays the success sound and passes Craft's result
                    // on.
                    dlist.Add(recipe.CanCraft(context, mgr).AddCallback((res, p) =>
                    {
                        if (!(bool)res)
                        {
                            if (craftPlayer != null)
                            {
                                craftPlayer.Stop();
                            }

                            PlaySound(context, craftFailedSound.GetValue(context));

                            return res;
                        }

                        return recipe.Craft(context, mgr).AddCallback((res2, p2) =>
                        {
                            if (craftPlayer != null)
                            {
                                craftPlayer.Stop();
                            }

                            PlaySound(context, craftSucceedSound.GetValue(context));

                            return res2;
                        });
                    }));
                });
            });

            // When no crafter and recipe pair qualified, no callback exists to stop the looping
            // sound, so it is stopped here.
            if (dlist.Count == 0 && craftPlayer != null)
            {
                craftPlayer.Stop();
            }

            // Yielding the gathered deferred makes the action wait on the results of all pairs
            // before it completes.
            yield return Deferred.GatherResults(dlist);
        }

        public override List<ValidationResult> Validate()
        {
            // Every configurable field is validated here except audioSourceOptions.
            List<ValidationResult> res = base.Validate();

            res.AddRange(ValidateField("crafter"));
            res.AddRange(ValidateField("recipe"));
            res.AddRange(ValidateField("animationTrigger"));
            res.AddRange(ValidateField("animationTarget"));
            res.AddRange(ValidateField("soundTarget"));
            res.AddRange(ValidateField("audioMixerGroup"));
            res.AddRange(ValidateField("craftSound"));
            res.AddRange(ValidateField("craftFailedSound"));
            res.AddRange(ValidateField("craftSucceedSound"));

            return res;
        }
    }
}
