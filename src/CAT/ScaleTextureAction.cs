using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	/// <summary>
	/// Same timing modes as the offset action, but applied to the texture scale, restoring
	/// originalScale on revert.
	/// </summary>
	[CATegory("Action/Rendering")]
	[CATDescription("Scales the texture towards the desired offset value.",
		"target: The object to change the texture offset of.",
		"revert on stop: revert to original offset once the transition is over",
		"offset: desired scale",
		"duration: How long the offset change should take. 0 is instant.",
		"movement type: duration, speed or constant movement.",
		"curve: Used to modify how the offset is evaluated.")]
	public class ScaleTextureAction : MoveTextureAction
	{
		/// <summary>If this action is stopped from ending itself, this will stop and revert the coroutines and begin again the next time it will run.</summary>
		public override bool Stop()
		{
			if (!IsRunning) return false;
			StopCoroutine(updateRoutine);
			// Unlike the base Stop there is no null check on the list here, so it must still be
			// set when this runs.
			if (revertOnStop)
			{
				for (int i = 0; i < originalValues.Count; i++)
					originalValues[i].rend.material.mainTextureScale = originalValues[i].originalScale;
			}
			originalValues = null;
			timeElapsed = 0f;
			return base.Stop();
		}

		/// <summary>The update for the action when the movement type is speed</summary>
		protected override void Speed(float time)
		{
			int completeObjects = 0;

			for (int i = 0; i < originalValues.Count; i++)
			{
				var value = originalValues[i];
				// Speed mode: curve input is time times rate, as in the offset version.
				value.rend.material.mainTextureScale = Vector2.Lerp(value.originalScale, cachedOffsetScale, curve.Evaluate(time * cachedDuration));

				// Exact float equality decides completion for each renderer.
				if (value.rend.material.mainTextureScale == cachedOffsetScale)
					completeObjects++;
			}

			if (completeObjects.Equals(originalValues.Count))
				Stop();
		}

		/// <summary>The update for the action when the movement type is duration</summary>
		protected override void Duration(float time)
		{
			for (int i = 0; i < originalValues.Count; i++)
			{
				var value = originalValues[i];
				value.rend.material.mainTextureScale = Vector2.Lerp(value.originalScale, cachedOffsetScale, curve.Evaluate(time / cachedDuration));
			}

			if (time >= cachedDuration)
				Stop();
		}

		/// <summary>The update for the action when the movement type is continuous</summary>
		protected override void Continuous(float time)
		{
			// Unlike the offset version, this adds to the current scale each frame, so the growth
			// builds on itself.
			float xScale = 0f;
			float yScale = 0f;

			for (int i = 0; i < originalValues.Count; i++)
			{
				xScale = originalValues[i].rend.material.mainTextureScale.x;
				yScale = originalValues[i].rend.material.mainTextureScale.y;

				if (!cachedOffsetScale.x.Equals(0f))
					xScale += (time * cachedDuration) * (cachedOffsetScale.x > 0 ? 1 : -1);
				if (!cachedOffsetScale.y.Equals(0f))
					yScale += (time * cachedDuration) * (cachedOffsetScale.y > 0 ? 1 : -1);


				originalValues[i].rend.material.mainTextureScale = new Vector2(xScale, yScale);
			}
		}
	}
}
