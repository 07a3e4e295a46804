/*
 * For each target, it gets or adds an AudioSource, applies the clip and settings read from the
 * context, plays it, and fires "OnMakeSound" on the object's CATEventManager components. The
 * coroutine then waits. If looping, it waits until the action stops. If not looping and
 * keepPlayingAfterStop is off, it waits for the longest clip. Stop halts only the sources recorded
 * in the sources list.
 */
using UnityEngine;
using EldeVia.CAT.Values;
using System.Collections;
using System.Collections.Generic;

namespace EldeVia.CAT
{
    [CATegory("Action/Sound")]
    [CATDescription("Plays a specified AudioClip.",
        "target: Target to play the clip from. Target requires an AudioSource component.",
        "clip: The sound to play. If not specified, whatever sound is attached to the target will play.",
        "loop: When ticked the clip loops until the action is stopped.",
        "keepPlayingAfterStop: If ticked and the action is stopped, the clip continues playing until done.",
        "volume: Clip volume.",
        "pitch: Clip pitch.",
        "reverb: Clip reverb.",
        "steroPan: Clip stero pan.")]
    public class PlaySoundAction : CATYieldAction
    {
        [Tooltip("Target to play sound from.")] public CATarget target;
        [Tooltip("The sound to play. If not specified, whatever sound is attached to the AudioSource will play")] public AudioClipValue clip;
        [Tooltip("Clip volume.")] public FloatValue volume = new FloatValue(1.0f);
        [Tooltip("Clip pitch.")] public FloatValue pitch = new FloatValue(1.0f);
        [Tooltip("When ticked the clip loops until the action is stopped.")] public BoolValue loop;
        [Tooltip("Clip reverb.")] public FloatValue reverb = new FloatValue(1.0f);
        [Tooltip("Clip stero pan.")] public FloatValue stereoPan;
        [Tooltip("If ticked and the action is stopped, the clip continues playing until done.")] public BoolValue keepPlayingAfterStop;

        /// <summary>
        /// Sources that Stop must halt, rebuilt on each run. A source played with
        /// keepPlayingAfterStop set is left out, so stopping the action does not cut its clip.
        /// </summary>
        List<AudioSource> sources;

        protected override IEnumerator DoAction(CATContext context)
        {
            // Longest clip among all targets; with clips of 1.5 s and 3 s, the action waits 3 s.
            float maxLength = 0f;

            sources = new List<AudioSource>();

            target.WithTargets(context, (obj) =>
            {
                var source = obj.GetOrAddComponent<AudioSource>();
                if (source == null)
                    return;

                // A null clip leaves whatever clip the source already has.
                var clipToPlay = clip.GetValue(context);
                if (clipToPlay != null)
                    source.clip = clipToPlay;
                source.loop = loop.GetValue(context);
                source.volume = volume.GetValue(context);
                source.pitch = pitch.GetValue(context);
                source.reverbZoneMix = reverb.GetValue(context);
                source.panStereo = stereoPan.GetValue(context);
                source.Play();

                if (!keepPlayingAfterStop.GetValue(context))
                    sources.Add(source);

                // Reads the clip on the source; a source with neither a given clip nor its own
                // clip adds no length.
                if (source.clip != null && source.clip.length > maxLength)
                    maxLength = source.clip.length;

                var events = obj.GetComponents<CATEventManager>();
                for (int i = 0; i < events.Length; i++)
                {
                    events[i].FireEvent("OnMakeSound", this);
                }
            });

            // A looping clip has no natural end, so the loop polls every half second until the
            // action is stopped. Without a loop and with keepPlayingAfterStop set, the coroutine
            // ends at once while the clips play on.
            if (loop.GetValue(context))
            {
                while (IsRunning)
                    yield return new WaitForSeconds(0.5f);
            } else if (!keepPlayingAfterStop.GetValue(context))
            {
                yield return new WaitForSeconds(maxLength);
            }
        }

        public override bool Stop()
        {
            // Not running, so no source from a run needs stopping; only the base bookkeeping runs.
            if (!IsRunning)
                return base.Stop();

            if (sources != null)
            {
                for (int i = 0; i < sources.Count; i++)
                {
                    sources[i].Stop();
                }
            }

            return base.Stop();
        }

        public override List<ValidationResult> Validate()
        {
            var results = base.Validate();
            results.AddRange(ValidateField("target"));
            results.AddRange(ValidateField("loop"));
            results.AddRange(ValidateField("keepPlayingAfterStop"));
            results.AddRange(ValidateField("volume"));
            results.AddRange(ValidateField("clip"));
            results.AddRange(ValidateField("pitch"));
            results.AddRange(ValidateField("reverb"));
            results.AddRange(ValidateField("stereoPan"));
            // Only a literal empty clip can be detected here; a referenced clip is known only at
            // run time.
            if (!clip.IsReference && clip.value == null)
                results.Add(ValidationResult.Warning(this, "clip", "No clip is specified, so the clip attatched to the Audio Source on the target will play instead."));
            return results;
        }
    }
}
