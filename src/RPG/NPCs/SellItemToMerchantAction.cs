/*
 * Action that has the first seller target sell each item target to the first merchant target,
 * through the merchant's MerchantInteraction, then plays an optional sound. It stops without
 * selling if either party resolves to nothing or the merchant's interaction lookup returns null.
 * The sound needs a clip, a conductor and an audio service. It plays on every sound target, and
 * also once with no target object when the sound target type is None.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.RPG.Interactions;
using UnityEngine;
using EldeVia.RPG.Inventory;

namespace EldeVia.RPG.NPCs
{
	[CATegory("Action/RPG/NPCs")]
	[CATDescription("Target will sell item to merchant.",
		"target: The seller.",
		"merchant: The purchaser.",
		"item: The item to sell.",
		"soundTarget: The game object to attach sounds to.",
		"audioMixerGroup: The mixer group to use.",
		"buySound: Sound to play when buying")]
	public class SellItemToMerchantAction : CATYieldAction
	{
		[Tooltip("The seller.")]
		public CATarget target;

		[Tooltip("The purchaser.")]
		public CATarget merchant;

		[Tooltip("The item to sell.")]
		public CATarget item;

		[Header ("Sound")]
		[Tooltip("The game object to attach sounds to.")]
		public CATarget soundTarget = new CATarget (CATargetType.None, null);

		[Tooltip("The mixer group to use.")]
		public AudioMixerGroupValue audioMixerGroup;

		[Tooltip("Audio options.")]
		public EldeVia.Audio.AudioSourceOptions audioSourceOptions;

		[Tooltip("Sound to play when buying")]
		public AudioClipValue sellSound;

		protected override IEnumerator DoAction (CATContext context)
		{
			GameObject tgt = target.First (context);
			if (tgt == null)
			{
				yield break;
			}
			GameObject mch = merchant.First (context);
			if (mch == null)
			{
				yield break;
			}
			InteractionManager iman = mch.GetComponent<InteractionManager> ();
			Deferred dfrd = iman.GetInteraction<MerchantInteraction> (context);
			// Waits for the merchant's interaction lookup; a null result ends the action before
			// any sale.
			yield return dfrd;

			if (dfrd.result == null)
			{
				yield break;
			}

			MerchantInteraction mi = dfrd.result as MerchantInteraction;
			item.WithTargets (context, delegate(GameObject obj) {
				// Item targets without an InventoryItem are skipped, and each remaining item is
				// sold by its own call.
				InventoryItem ii = obj.GetComponent<InventoryItem> ();
				if (ii == null)
				{
					return;
				}
				mi.SellToMerchant(context, ii, tgt, mch);
			});

			// The sound step runs after every sale call, whether or not any item target had an
			// InventoryItem.
			AudioClip clip = sellSound.GetValue (context);
			if (clip != null)
			{
				Conductor conductor = Conductor.GetConductor ();
				if (conductor != null)
				{
					Audio.IAudioService asvc = conductor.GetLocalServiceByInterface<Audio.IAudioService> ();
					if (asvc != null)
					{
						soundTarget.WithTargets (context, delegate (GameObject obj) {
							asvc.PlayClip (clip, obj, audioMixerGroup.GetValue (context), audioSourceOptions);
						});
						if (soundTarget.type == CATargetType.None)
						{
							asvc.PlayClip (clip, audioMixerGroup.GetValue (context), audioSourceOptions);
						}
					}
				}
			}
		}

		public override List<ValidationResult> Validate ()
		{
			// Only the three trade targets are checked; the sound fields are not validated.
			List<ValidationResult> results = base.Validate ();
			results.AddRange (ValidateField ("target"));
			results.AddRange (ValidateField ("merchant"));
			results.AddRange (ValidateField ("item"));
			return results;
		}
	}
}
