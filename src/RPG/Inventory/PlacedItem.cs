using System.Collections.Generic;
using EldeVia.Audio;
using EldeVia.CAT;
using EldeVia.CAT.Extensions;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.RPG.Inventory
{
    /// <summary>
    /// An item that is actually placed on the ground
    /// </summary>
    [CATegory("RPG/Inventory", 0, 1)]
    [CATAllowSubObjects(
        typeof(CATAction),
        typeof(CATCondition)
    )]
    public class PlacedItem : StateMachine
    {
        /// <summary>
        /// How many of the item are here.
        /// </summary>
        [Tooltip("How many of the item are here.")]
        public int count = 1;

        /// <summary>
        /// The item to place.
        /// </summary>
        [Tooltip("The item to place.")]
        public InventoryItem item;

        /// <summary>
        /// The animation parameter to trigger when picking up.
        /// </summary>
        [Header("Animation")]
        [Tooltip("The animation parameter to trigger when picking up.")]
        public StringValue animationTrigger;

        /// <summary>
        /// The game object with an Animator to trigger animations on.
        /// </summary>
        [Tooltip("The game object with an Animator to trigger animations on.")]
        public CATarget animationTarget = new CATarget(CATargetType.None, null);

        /// <summary>
        /// The game object to attach sounds to.
        /// </summary>
        [Header("Sound")]
        [Tooltip("The game object to attach sounds to.")]
        public CATarget soundTarget = new CATarget(CATargetType.None, null);

        /// <summary>
        /// The mixer group to use.
        /// </summary>
        [Tooltip("The mixer group to use.")]
        public AudioMixerGroupValue audioMixerGroup;

        /// <summary>
        /// Audio options.
        /// </summary>
        [Tooltip("Audio options.")]
        public AudioSourceOptions audioSourceOptions;

        /// <summary>
        /// Sound to play when crafting
        /// </summary>
        [Tooltip("Sound to play when crafting")]
        public AudioClipValue pickupSound;

        /// <summary>
        /// Attachments added on top of the item's base attachments
        /// </summary>
        public List<Attachment> Attachments
        {
            get
            {
                // Child attachments come first and the item's base attachments last. ItemName and
                // Description apply them in this order.
                List<Attachment> attachments = FilterChildren<Attachment>();
                // item must be assigned, otherwise reading any attachment-based property fails.
                attachments.AddRange(item.Attachments);
                return attachments;
            }
        }

        /// <summary>
        /// The name of the item.
        /// </summary>
        public string ItemName
        {
            get
            {
                List<Attachment> attachments = Attachments;
                CATContext ctx = new CATContext(gameObject);
                string nm = item.ItemName;
                for (int i = 0; i < attachments.Count; i++)
                {
                    // Each attachment receives the name produced by the previous one, so
                    // reordering the children changes the final name.
                    nm = attachments[i].ModifyName(ctx, nm);
                }
                return nm;
            }
        }

        /// <summary>
        /// The description of the item.
        /// </summary>
        public string Description
        {
            get
            {
                List<Attachment> attachments = Attachments;
                CATContext ctx = new CATContext(gameObject);
                string nm = item.Description;
                for (int i = 0; i < attachments.Count; i++)
                {
                    nm = attachments[i].ModifyDescription(ctx, nm);
                }
                return nm;
            }
        }

        /// <summary>
        /// Sets the inventory item from the given item.
        /// </summary>
        /// <param name="nitem">The inventory item</param>
        public void SetItemFrom(InventoryItem nitem)
        {
            item = nitem;
            // The count comes from the source item, which replaces any count set on this pickup
            // earlier.
            count = item.count;
        }

        /// <summary>
        /// Fires the picked up event, plays the pickup sound and triggers the pickup animation.
        /// </summary>
        /// <param name="character">The new Owner</param>
        public void PickUp(GameObject character)
        {
            // The event fires before the sound and animation, so handlers run before any feedback
            // plays.
            FireEvent("OnPickedUp", character);
            CATContext ctx = new CATContext(gameObject);

            PlaySound(ctx, pickupSound.GetValue(ctx));

            string opena = animationTrigger.GetValue(ctx);
            if (!string.IsNullOrEmpty(opena))
            {
                animationTarget.WithTargets(ctx, (char1) =>
                {
                    Animator pow = char1.GetComponent<Animator>();
                    if (pow != null)
                    {
                        // The parameter is checked first, so an Animator without the trigger is
                        // skipped instead of raising a warning.
                        if (pow.HasParameter(opena))
                        {
                            pow.SetTrigger(opena);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Checks to see if the Player can actually pickup the given item.
        /// </summary>
        /// <returns>A deferred that resolves to true or false.</returns>
        public Deferred CanPickUp(CATContext context, GameObject character)
        {
            // The condition context has this pickup as its owner and the picking character as its
            // only target.
            CATContext ocontext = new CATContext(context, gameObject, new List<GameObject>());
            ocontext.targets.Add(character);

            List<Deferred> dlist = new List<Deferred>();
            List<GameObject> newTargets = new List<GameObject>();

            FilterChildren<CATCondition>(arg =>
            {
                dlist.Add(arg.Check(ocontext, newTargets));
                // Returning false keeps the filter from collecting anything. It is used only to
                // visit each condition.
                return false;
            });
            if (dlist.Count == 0)
            {
                // A pickup with no conditions can always be picked up.
                return Deferred.Succeed(true);
            }

            return Deferred.GatherResults(dlist)
            .AddCallback((result, args) =>
            {
                List<object> col = result as List<object>;
                for (int i = 0; i < col.Count; i++)
                {
                    // Every condition result has to be a bool. A single false blocks the pickup.
                    if (!((bool)col[i]))
                    {
                        return false;
                    }
                }
                return true;
            });
        }

        /// <summary>
        /// Applies the attachments to the given item.
        /// </summary>
        /// <param name="context">The runtime context.</param>
        /// <param name="item">The item to attach to.</param>
        /// <returns>A deferred list that resolves when done... or a resulting list of Deferred values.</returns>
        public Deferred ApplyAttachments(CATContext context, InventoryItem item)
        {
            List<Deferred> allds = new List<Deferred>();
            List<Attachment> allatt = Attachments;
            for (int i = 0; i < allatt.Count; i++)
            {
                // Child and base attachments are both added to the target item, and each call gets
                // its own Deferred.
                allds.Add(item.AddAttachment(context, allatt[i]));
            }
            return Deferred.GatherResults(allds);
        }

        private void PlaySound(CATContext context, AudioClip clip)
        {
            if (clip == null)
            {
                return;
            }

            Conductor conductor = Conductor.GetConductor();
            if (conductor == null)
            {
                return;
            }
            IAudioService asvc = conductor.GetLocalServiceByInterface<IAudioService>();
            if (asvc == null)
            {
                return;
            }

            soundTarget.WithTargets(context, (obj) =>
            {
                asvc.PlayClip(clip, obj, audioMixerGroup.GetValue(context), audioSourceOptions);
            });

            // With no sound target the clip plays without a position. Otherwise it plays once on
            // each resolved target.
            if (soundTarget.type == CATargetType.None)
            {
                asvc.PlayClip(clip, audioMixerGroup.GetValue(context), audioSourceOptions);
            }
        }

        /// <summary>
        /// Adds an attachment to this placed item.
        /// </summary>
        /// <param name="context">The runtime context.</param>
        /// <param name="attachment">The attachment.</param>
        public void AddAttachment(CATContext context, Attachment attachment)
        {
            // The attachment is cloned as a child, so FilterChildren finds it and the source asset
            // is left unchanged.
            Attachment nat = GameObject.Instantiate<Attachment>(attachment, transform);
            // The clone is given the source's name so that name-based lookups still match.
            nat.name = attachment.name;
        }

        private static CallbackFunction apb;
    }
}
