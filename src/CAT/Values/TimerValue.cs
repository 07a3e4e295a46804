using System;
using System.Collections;
using System.Collections.Generic;
using Random = UnityEngine.Random;
using UnityEngine;

namespace EldeVia.CAT.Values 
{
	/** Timer Value: A value that measures time as it passes. **/
    [CATegory("Custom")]
	public class TimerValue : CATCustomValueComponent<float>
	{
		/** Start value: the time value to be considered at the start **/
		public FloatValue startValue;
		
		/** End value: the time value to automatically stop after passing **/
		public FloatValue endValue;
		
		/** Start immediately?: should the timer automatically start timing **/
		public bool startImmediately;

		/** Update frequency: how often the timer should update its listeners (set to 0 to not send updates) **/
		public FloatValue updateFrequency;

		/** Operations: operations to optionally embelish the timer level **/
		public List<EldeVia.CAT.Values.FloatOperation> operations;

		/** Start time: the time at which this timer started measuring **/
		private float startTime;

		/** Last value: the last time value this timer has measured before stopping **/
		private float lastValue;

		/** Timing; indicates whether or not the timer is measuring time **/
		private bool timing = false;

		/** Timing run: counts calls to StartTiming so a pending stop can tell a restart apart **/
		private int timingRun;

		/** Get the value for the timer; if the timer is not measuring, this method returns what the timer previously measured **/
        public override float GetValue(CATContext context)
        {
			// When stopped, the operations apply to lastValue, which already holds startValue.
			if (!timing)
			{
				return applyOperators(context, lastValue);
			} else { // << if the timer is currently measuring, the value we want should be the accumulation of changes

				// Operations act only on the elapsed seconds; startValue is added afterwards and
				// is not scaled by them.
				float val = Time.time - startTime;
				val = applyOperators(context, val);
				val += startValue.GetValue(context);
				return val;
			}
        }

		/** Apply operators on a given value (convenience method) **/
		private float applyOperators(CATContext context, float val)
		{
			for (int i = 0; i < operations.Count; i++)
			{
				val = operations[i].Apply(context, val);
			}
			return val;
		}

		/** Remove operators on a given value (convenience method) **/
		private float removeOperators(CATContext context, float val)
		{
			for (int i = operations.Count - 1; i >= 0; i--)
			{
				val = operations[i].Remove(context, val);
			}
			return val;
		}

		/** Set the value in seconds for the timer **/
        public override void SetValue(CATContext context, float val)
        {
			// Operations are undone in reverse before subtracting startValue, mirroring the timing
			// branch of GetValue.
			for (int i = operations.Count - 1; i >= 0; i--)
			{
				val = operations[i].Remove(context, val);
			}
			val -= startValue.GetValue(context);
			// Moving startTime back by val makes the elapsed time equal val; lastValue is
			// untouched, so this shows only while timing.
			startTime = Time.time - val;
        }

		/** Start the timer, wether or not we are currently timing (note, a new startTime is given) **/
		public void StartTiming(CATContext context)
		{
			// Restarting always resets startTime and advances timingRun, which makes any pending
			// stopAfter from an earlier start ignore itself.
			startTime = Time.time;
			timingRun++;
			timing = true;

			if (updateFrequency.GetValue(context) > 0) StartCoroutine(updateLoop(context));

			// endValue is measured in seconds of elapsed time from this start; 0 or less means the
			// timer runs until stopped.
			if (endValue.GetValue(context) > 0) StartCoroutine(stopAfter(context, endValue.GetValue(context)) );
		}

		/** Stop timing, and set the amount elapsed since we started **/
		public void StopTiming(CATContext context)
		{
			timing = false;
			// Stores the elapsed seconds from startValue, as Reset does; operations are applied
			// only when the value is read or fired.
			lastValue = Time.time - startTime + startValue.GetValue(context);

			if (valueHolder != null) valueHolder.FireEvent(nameSpaceName, applyOperators(context, lastValue));
		}

		/** Reset the timer; set the last value to the start value **/
		public void Reset(CATContext context)
		{
			// Only lastValue changes, so this is visible while stopped; startTime and the timing
			// flag are left alone.
			lastValue = startValue.GetValue(context);
		}

		/** Coroutine to update time value to listeners at a rate of seconds **/
		IEnumerator updateLoop(CATContext context)
		{
			while (timing)
			{
				// The frequency is re-read each pass, so changing it alters the interval from the
				// next wait on.
				yield return new WaitForSeconds(updateFrequency.GetValue(context));
				if (!timing) break;

				if (valueHolder != null)
				{
					valueHolder.FireEvent(nameSpaceName, GetValue(context));
				} else if (!string.IsNullOrEmpty(nameSpaceName)) {
					CATEventManager.FireGlobalEvent(context.owner, nameSpaceName, GetValue(context));
				}
			}
		}

		/** Coroutine to stop the timer after a specific amount of elapsed time; only if the timer was not restarted **/
		IEnumerator stopAfter(CATContext context, float seconds)
		{
			var originalRun = timingRun; //<- cache the original timing run
			float remaining = seconds;
			while (remaining > 0)
			{
				yield return new WaitForSeconds(remaining);
				// The comparison makes a stop scheduled by an earlier StartTiming do nothing after a
				// restart.
				if (!timing || originalRun != timingRun) yield break; //<- start of a new timing will have a new run
				remaining = seconds - (Time.time - startTime);
			}
			StopTiming(context);
		}

		private void Start()
		{
			// The context is built from this object's own GameObject, since no caller supplies one
			// at startup.
			if (startImmediately) StartTiming(new CATContext(gameObject));
		}
	}
}
