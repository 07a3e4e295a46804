using System;
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.RPG.Interactions
{
    /// <summary>
    /// A service that helps to manage interactions.
    /// </summary>
    [CATegory("Services")]
    [CATAllowSubObjects(typeof(InteractionType))]
    public class InteractionService : ServiceBehaviour, IInteractionService
    {
        #region Public Properties

        /// <summary>
        /// Gets all of the children of this object.
        /// </summary>
        public List<InteractionType> InteractionTypes
        {
            get
            {
                return FilterChildren<InteractionType>();
            }
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Initializes the service.
        /// </summary>
        /// <param name="conductor">The conductor that this service belongs to.</param>
        public void Initialize(Conductor conductor)
        {
            // Listening is deferred until the conductor is initialized, so InteractionType
            // triggers don't fire before services exist.
            conductor.CallOnInitialized(delegate (Conductor con) {

                var children = InteractionTypes;
                var context = new CATContext(gameObject);

                for (int i = 0; i < children.Count; i++)
                {
                    // Each type fires on its button or input; the target is then chosen by
                    // GetTarget, not taken from the fired targets.
                    children[i].StartListening(context, delegate (CATrigger trig, bool state, List<GameObject> targets) {
                        (trig as InteractionType).GetTarget(context).AddCallback(delegate (object res, object[] p) {

                            // Null means no manager in range could interact, so the input is
                            // ignored.
                            if (res == null)
                            {
                                return res;
                            }

                            var manager = res as InteractionManager;
                            // Context built from the target's object with the player as its
                            // target, as a click hands on the one who clicked.
                            var context2 = new CATContext(manager.gameObject, (trig as InteractionType).player.GetTargets(context));

                            // Passing the type makes Interact pick the matching interaction by
                            // name rather than showing the menu.
                            manager.Interact(context2, trig as InteractionType);

                            return res;
                        });
                    });
                }
            });
        }

        /// <summary>
        /// Called when the service is stopped
        /// </summary>
        public Deferred Stop()
        {
            var children = InteractionTypes;

            for (int i = 0; i < children.Count; i++)
            {
                children[i].StopListening();
            }

            return Deferred.Succeed(true);
        }

        /// <summary>
        /// Gets the prefab to use for an interaction selection.
        /// </summary>
        public GameObject GetInteractionSelectionPrefab()
        {
            return defaultInteractionSelectionPrefab;
        }
        #endregion

        #region Public Variables

        /// <summary>
        /// The default interaction selection prefab to use.
        /// </summary>
        public GameObject defaultInteractionSelectionPrefab;

        #endregion
    }

    /// <summary>
    /// Serializable wrapper so an InteractionType reference can be set as a CATValue field in the
    /// inspector.
    /// </summary>
    [Serializable]
    public class InteractionTypeValue : CATValue<InteractionType> { }
}
