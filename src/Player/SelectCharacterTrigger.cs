/*
 * A trigger that fires on every global OnSelectCharacter event. PlayerService raises that event
 * when a character is selected, and also after conductor initialization when a character is
 * preset.
 */
using EldeVia.CAT;
using UnityEngine;

namespace EldeVia.Player
{
    [CATegory("Trigger/Player")]
    [CATDescription("Fires when the player selects a character.")]
    public class SelectCharacterTrigger : CATrigger
    {
        EventSubscription subscription;

        /// <summary>
        /// A repeat call while already listening only forwards to the base. If there is no
        /// conductor or no player service, this returns the base result without subscribing, and
        /// the trigger never fires.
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

            // With checkOnStart, a character selected before listening began still fires once.
            if (this.checkOnStart && !string.IsNullOrEmpty(playerService.GetCharacterID()))
            {
                Fire();
            }

            // The trigger fires on every event, whatever character the event carries, including a
            // reselection of the same character.
            subscription = CATEventManager.SubscribeGlobal("OnSelectCharacter", delegate (CATEvent evt)
            {
                Fire();
            });
            return returnVal;
        }

        /// <summary>
        /// Unsubscribes before the base stops listening. This step is skipped when no subscription
        /// was made.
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
