using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace EldeVia.CAT
{
	/// <summary>
	/// Drives a texture offset on every Renderer of the target, by duration, by speed, or as
	/// endless scrolling, and remembers the starting offsets so they can be restored.
	/// </summary>
	[CATegory("Action/Rendering")]
	[CATDescription("Offsets the texture towards the desired offset value.",
		"target: The object to change the texture offset of.",
		"revert on stop: revert to original offset once the transition is over",
		"offset: desired offset",
		"duration: How long the offset change should take. 0 is instant.",
		"movement type: duration, speed or constant movement.",
		"curve: Used to modify how the offset is evaluated.")]
	public class MoveTextureAction : CATAction
	{
		/// <summary>The object to change the offset of.</summary>
		[Tooltip("The object to change the offset of.")] public CATarget target;
		/// <summary>Revert to original offset once the transition is over.</summary>
		[Tooltip("Revert to original offset once the transition is over.")] public bool revertOnStop;
		/// <summary>Used to modify how the offset is evaluated.</summary>
		[Tooltip("Used to modify how the offset is evaluated.")] public AnimationCurve curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
		/// <summary>Desired offset</summary>
		[Tooltip("Desired offset")] public Values.Vector2Value offset;
		/// <summary>How long the offset change should take. 0 is instant. Also used as transition speed when movement type is speed or continuous</summary>
		[Tooltip("How long the offset change should take. 0 is instant. Also used as transition speed when movement type is speed or continuous")] public Values.FloatValue durationOrSpeed;
		/// <summary>Duration, speed or constant movement.</summary>
		[Tooltip("Duration, speed or constant movement.")] public MovementType movementType;
		/// <summary>Original values of object</summary>
		protected List<RendererMaterial> originalValues;
		/// <summary>Cached value of durationOrSpeed so it doesn't change</summary>
		protected float cachedDuration;
		/// <summary>Time that has passed since this action started.</summary>
		protected float timeElapsed;
		/// <summary>Cached value of offset so it doesn't change</summary>
		protected Vector2 cachedOffsetScale;
		/// <summary>Cached WaitForEndOfFrame</summary>
		protected WaitForEndOfFrame waitForEndOfFrame;
		/// <summary>The DoUpdate that is running, so Stop ends that one</summary>
		protected IEnumerator updateRoutine;

		/// <summary>If this action is continuous.</summary>
		public override bool IsContinuous => movementType.Equals(MovementType.Continuous);
		/// <summary>If this action is instant.</summary>
		public override bool IsInstant => durationOrSpeed.IsReference == false && durationOrSpeed.value == 0f && movementType != MovementType.Continuous;

		/// <summary>
		/// A second Run while already running only forwards to the base and does not re-capture
		/// start values, so the transition carries on from where it is.
		/// </summary>
		public override Deferred Run(CATContext context)
		{
			if (IsRunning)
				return base.Run(context);

			var def = base.Run(context);

			// Built fresh on each start so renderers from an earlier run are never touched again.
			originalValues = new List<RendererMaterial>();

			// Both values are read once here, so later changes to a referenced value do not bend a
			// transition already under way.
			cachedDuration = durationOrSpeed.GetValue(context);
			cachedOffsetScale = offset.GetValue(context);
			timeElapsed = 0f;
			waitForEndOfFrame = new WaitForEndOfFrame();

			// Targets without a Renderer are skipped and never counted, so an empty list means
			// nothing moves.
			target.WithTargets(context, (obj) =>
			{
				var rend = obj.GetComponent<Renderer>();
				if (rend == null)
					return;
				originalValues.Add(new RendererMaterial(rend));
			});

			updateRoutine = DoUpdate();
			StartCoroutine(updateRoutine);
			return def;
		}

		public override bool Stop()
		{
			if (!IsRunning) return false;
			// Revert happens before the base stop, while the recorded renderers are still known;
			// the list is cleared afterwards so a new Run starts from scratch.
			StopCoroutine(updateRoutine);
			if (revertOnStop && originalValues != null)
			{
				for (int i = 0; i < originalValues.Count; i++)
					originalValues[i].rend.material.mainTextureOffset = originalValues[i].originalTiling;
			}
			originalValues = null;
			timeElapsed = 0f;
			return base.Stop();
		}

		protected IEnumerator DoUpdate()
		{
			while (IsRunning)
			{
				// Elapsed time grows by frame time; Continuous mode uses absolute Time.time
				// instead, so its scroll position does not restart at zero.
				timeElapsed += Time.deltaTime;

				switch (movementType)
				{
					case MovementType.Speed: Speed(timeElapsed); break;
					case MovementType.Duration: Duration(timeElapsed); break;
					case MovementType.Continuous: Continuous(Time.time); break;
				}

				yield return waitForEndOfFrame;
			}
		}

		/// <summary>The update for the action when the movement type is speed</summary>
		protected virtual void Speed(float time)
		{
			// The action stops itself only once every renderer reads exactly the target offset.
			int completeObjects = 0;

			for (int i = 0; i < originalValues.Count; i++)
			{
				var value = originalValues[i];
				// Here the duration field is a rate: with a speed of 2, the curve input reaches 1
				// after half a second.
				value.rend.material.mainTextureOffset = Vector2.Lerp(value.originalTiling, cachedOffsetScale, curve.Evaluate((float)time * cachedDuration));

				// Exact float comparison; finishing relies on the curve giving exactly 1 at the
				// input reached.
				if (value.rend.material.mainTextureOffset == cachedOffsetScale) completeObjects++;
			}

			// With no renderers the count is 0 on both sides, so the first frame stops the action.
			if (completeObjects.Equals(originalValues.Count))
				Stop();
		}

		/// <summary>The update for the action when the movement type is duration</summary>
		protected virtual void Duration(float time)
		{
			for (int i = 0; i < originalValues.Count; i++)
			{
				var value = originalValues[i];
				// Curve input is elapsed / duration, for example 0.5 s of a 2 s duration gives
				// 0.25.
				value.rend.material.mainTextureOffset = Vector2.Lerp(value.originalTiling, cachedOffsetScale, curve.Evaluate((float)time / cachedDuration));
			}

			// Stops on the first frame at or past the duration, after the last offset has been
			// written.
			if (time >= cachedDuration)
				Stop();
		}

		/// <summary>The update for the action when the movement type is continuous</summary>
		protected virtual void Continuous(float time)
		{
			// Only the sign of each offset component sets scroll direction; its size is ignored,
			// and a zero component stays at zero.
			float xOffset = cachedOffsetScale.x;
			float yOffset = cachedOffsetScale.y;


			if (!cachedOffsetScale.x.Equals(0f))
				xOffset = (time * cachedDuration) * (cachedOffsetScale.x > 0 ? 1 : -1);
			if (!cachedOffsetScale.y.Equals(0f))
				yOffset = (time * cachedDuration) * (cachedOffsetScale.y > 0 ? 1 : -1);

			for (int i = 0; i < originalValues.Count; i++)
			{
				var value = originalValues[i];
				value.rend.material.mainTextureOffset = new Vector2(xOffset, yOffset);
			}
		}

		public override List<ValidationResult> Validate()
		{
			var results = base.Validate();
			results.AddRange(ValidateField("target", target));
			results.AddRange(ValidateField("offset", offset));
			results.AddRange(ValidateField("durationOrSpeed", durationOrSpeed));
			// Warns in the editor when no target is set, since Run would then touch nothing.
			if (this.target.type == CATargetType.None)
				results.Add(ValidationResult.Warning(this, "target", "No target is specified so nothing will happen."));
			return results;
		}
	}
}
