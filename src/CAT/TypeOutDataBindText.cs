using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using EldeVia.CAT.Values;
using EldeVia.Audio;

namespace EldeVia.CAT
{
	/// <summary>
	/// Used with static text to have it type it self out.
	/// </summary>
	public class TypeOutDataBindText : ModifyDataBindText
	{
		#region Core Options
		/// <summary>
		/// When this occurs then we should re-start.
		/// </summary>
        public BoolValue restartOnChange = new BoolValue(false);
        /// <summary>
        /// The duration.
        /// </summary>
        public FloatValue duration;

		/// <summary>
		/// The delay between characters.
		/// </summary>
		public FloatValue delayMin;

		/// <summary>
		/// The delay between characters.
		/// </summary>
		public FloatValue delayMax;


        /// <summary>
        /// The cursor to use.
        /// </summary>
        public StringValue cursor;

        /// <summary>
        /// Should we remove a cursor if done.
        /// </summary>
        public BoolValue removeCursorOnFinish = new BoolValue(true);
		#endregion

		#region Audio Options
		/// <summary>
		/// The game object to attach sounds to.
		/// </summary>
        [Header("Sound")]
        [Tooltip("The game object to attach sounds to.")]
        public CATarget soundTarget = new CATarget(CATargetType.None);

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
		/// Sound to play when there's a new character
		/// </summary>
		[Tooltip("Sound to play when there's a new character")]
		public AudioClipValue typeSound;

		/// <summary>
		/// Sound to play when done
		/// </summary>
		[Tooltip("Sound to play when done")]
		public AudioClipValue doneSound;
		#endregion

		/// <summary>
		/// The last value we looked at.
		/// </summary>
        string lastValue = string.Empty;

		/// <summary>
		/// Our current position.
		/// </summary>
		int position;
		/// <summary>
		/// The coroutine we are running
		/// </summary>
		Coroutine coroutine;
		/// <summary>
		/// We don't want to get stuck in an infinite loop, so use a flag for when in an event from us.
		/// </summary>
		bool updating;
		/// <summary>
		/// Have we finished.
		/// </summary>
		bool done;

		/// <summary>
		/// Modifies the text. 
		/// </summary>
		/// <returns>The text.</returns>
		/// <param name="context">The context to use.</param>
		/// <param name="text">The current text.</param>
		protected override string ModifyText(CATContext context, string text)
		{
			// Typing works on the joined text in ModifyFullText, so the per-part pass changes
			// nothing.
			return text;
		}

		/// <summary>
		/// Modifies just the full text value.
		/// </summary>
		/// <param name="context">The map to use.</param>
		/// <param name="text">The text to modify.</param>
        public override string ModifyFullText(CATContext context, string text)
		{
			// Turns off CheckText on the text events; GetComponent throws if this object has no
			// UITextEvents.
			GetComponent<UITextEvents>().CheckText = false;
			// if we are type and should restart on changed then lets stop.
            if (!this.updating && this.coroutine != null && this.lastValue != text && this.restartOnChange.GetValue(context))
			{
				// The restart is skipped while updating, because the coroutine's own callback
				// re-enters this method with the same text.
				StopCoroutine(this.coroutine);
				this.lastValue = text;
				this.coroutine = StartCoroutine(TypeOut(context));
			}
			// TypeOut reads lastValue, so storing the newest text lets a running type-out pick up
			// later changes without a restart.
			this.lastValue = text;
			// Start Coroutine
			if (this.coroutine == null)
			{
				this.coroutine = StartCoroutine(this.TypeOut(context));
			}

			// Before the first character, only the cursor is shown.
			if (this.position == 0)
			{
				return this.cursor.GetValue(context);
			}
			else
			{
				// The sound plays on every rebuild, not once per character; after done, any later
				// rebuild of the text plays the done sound again.
				if (this.done)
				{
					AudioClip clip = this.doneSound.GetValue(context);
					if (clip != null)
					{
						PlaySound(context, clip);
					}
				}
				else
				{
					AudioClip clip = this.typeSound.GetValue(context);
					if (clip != null)
					{
						PlaySound(context, clip);
					}
				}

				// For example, with text "Hi" and position 1, the result is "H" plus the cursor;
				// at position 2 the cursor is dropped only if removeCursorOnFinish is set.
				if (this.position >= text.Length  && this.removeCursorOnFinish.GetValue(context))
				{
					return text;
				}
				else
				{
					return text.Substring(0, Mathf.Min(this.position, text.Length)) + this.cursor.GetValue(context);
				}
			}
		}

		/// <summary>
		/// Types the out.
		/// </summary>
		/// <returns>The out.</returns>
		/// <param name="context">Context.</param>
		IEnumerator TypeOut(CATContext context)
		{
			// The counters are reset here rather than in ModifyFullText, so a restart begins again
			// from the first character.
			this.position = 0;
			this.done = false;

			while (this.position < this.lastValue.Length)
			{
				float dur = this.duration.GetValue(context);
				float delay = 0;
				if (this.lastValue.Length > 0)
				{
					// The duration is spread evenly across the characters: a duration of 2 over 10
					// characters gives 0.2 s each, plus the random extra from the next line.
					delay = dur / this.lastValue.Length;
				}

				// Random.Range with floats includes both ends; min and max are read again for each
				// character.
				delay += Random.Range(this.delayMin.GetValue(context), this.delayMax.GetValue(context));

				yield return new WaitForSeconds(delay);

				this.position++;

				// Update
				this.updating = true;
				if (this.callback != null)
				{
					this.callback();
				}
				this.updating = false;
			}
			// The coroutine is never cleared, so after finishing, only restartOnChange can start
			// typing again.
			this.done = true;

			// Update
			if (this.callback != null)
			{
				this.callback();
			}
		}

		/// <summary>
		/// Plays the sound.
		/// </summary>
		/// <param name="context">The map.</param>
		/// <param name="clip">The clip.</param>
		private void PlaySound(CATContext context, AudioClip clip)
		{
			// The clip is checked again because this method can be called without the caller
			// having tested for null.
			if (clip == null)
			{
				return;
			}

			var conductor = Conductor.GetConductor();
			if (conductor == null)
			{
				return;
			}
			var asvc = conductor.GetLocalServiceByInterface<IAudioService>();
			if (asvc == null)
			{
				return;
			}

            // Each resolved target gets its own positioned clip.
            this.soundTarget.WithTargets(context, (obj) =>
            {
                asvc.PlayClip(clip, obj, audioMixerGroup.GetValue(context), audioSourceOptions);
            });
            // With no target type, the clip plays without a position.
            if(this.soundTarget.type == CATargetType.None)
            {
                asvc.PlayClip(clip, audioMixerGroup.GetValue(context), audioSourceOptions);
            }
        }
	}
}
