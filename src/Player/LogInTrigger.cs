/*
 * A trigger that fires whenever the global OnLoggedIn event is raised, such as the one
 * PlayerService raises after the conductor initializes. With checkOnStart, it also fires once at
 * start if an account is already logged in.
 */
using EldeVia.CAT;
using UnityEngine;

namespace EldeVia.Player
{
    [CATegory("Trigger/Player")]
    [CATDescription("Fires when the player is logged in.")]
    public class LogInTrigger : CATrigger
    {
        EventSubscription subscription;

        /// <summary>
        /// A repeat call while already listening only forwards to the base, so no second
        /// subscription is made. If there is no conductor or no player service, the trigger counts
        /// as listening but never subscribes, so it never fires.
        /// </summary>
        public override Deferred StartListening(CATContext context, TriggerCallback callback)
        {
            if (this.IsListening)
            {
                return base.StartListening(context, callback);
            }
            Deferred returnVal = base.StartListening(context, callback);

            Conductor conductor = Conductor.GetConductor();
            if (conductor == null)
            {
                return returnVal;
            }

            IPlayerService playerService = conductor.GetLocalServiceByInterface<IPlayerService>();
            if (playerService == null)
            {
                return returnVal;
            }

            // A non-empty account ID at start counts as logged in, so a login that happened before
            // listening began still fires the trigger once.
            if (this.checkOnStart && !string.IsNullOrEmpty(playerService.GetAccountID()))
            {
                Fire();
            }

            subscription = CATEventManager.SubscribeGlobal("OnLoggedIn", delegate (CATEvent evt)
            {
                Fire();
            });
            return returnVal;
        }

        /// <summary>
        /// Unsubscribes before the base stops listening. A trigger that never subscribed skips that
        /// step.
        /// </summary>
        public override void StopListening()
        {
            if (subscription != null)
            {
                subscription.Unsubscribe();
            }
            base.StopListening();
        }
    }
}
