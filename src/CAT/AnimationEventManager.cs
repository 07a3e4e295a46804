/*
 * Relays Unity animation events to listeners. Each of the three receivers fires "OnAnimationEvent"
 * with its payload, first on this manager and then as a global event with this game object as the
 * sender.
 */
using UnityEngine;

namespace EldeVia.CAT
{
    public class AnimationEventManager : CATEventManager
    {
        /// <summary>
        /// This override has an empty body, so the base Start code does not run for this component.
        /// </summary>
        protected override void Start()
        {
            // Do nothing
        }

        void OnAnimationEventString(string eventName)
        {
            FireEvent("OnAnimationEvent", eventName);
            FireGlobalEvent(gameObject, "OnAnimationEvent", eventName);
        }

        void OnAnimationEventInt(int eventValue)
        {
            FireEvent("OnAnimationEvent", eventValue);
            FireGlobalEvent(gameObject, "OnAnimationEvent", eventValue);
        }

        void OnAnimationEventFloat(float eventValue)
        {
            FireEvent("OnAnimationEvent", eventValue);
            FireGlobalEvent(gameObject, "OnAnimationEvent", eventValue);
        }
    }
}
