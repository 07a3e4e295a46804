/*
 * Wraps Time.timeScale so that every write is clamped to zero or above and announced as a global
 * "TimeScaleChanged" event before it takes effect.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace EldeVia.CAT
{
    public static class CATime
    {
        const string TIMESCALE_EVENT_NAME = "TimeScaleChanged";

        /// <summary>
        /// Get or set the timescale of Unity.
        /// </summary>
        public static float timeScale
        {
            get { return Time.timeScale; }
            set
            {
                value = Mathf.Clamp(value, 0, float.MaxValue);
                // This fires before the assignment, so a listener that reads Time.timeScale still
                // sees the old scale, while the payload holds the new one.
                CATEventManager.FireGlobalEvent(null, TIMESCALE_EVENT_NAME, value);
                Time.timeScale = value;
            }
        }
    }
}
