/*
 * Shows one dialogue portrait at a time under this transform, keeping a pool of instantiated
 * copies matched by name so a repeated portrait is reactivated instead of created again. Awake
 * registers the component as the dialogue service's PortraitInsertSlot and, depending on
 * clearPoolEvent, subscribes to an area or realm change event that destroys the pool.
 */
using System;
using System.Collections.Generic;
using EldeVia.CAT;
using UnityEngine;

namespace EldeVia.RPG.Dialogues
{
    public class PortraitInsert : MonoBehaviour
    {
        public enum ClearPoolEvent
        {
            AreaChange,
            RealmChange,
            Never
        }

        public ClearPoolEvent clearPoolEvent;

        private EventSubscription clearPoolSubscription;

        private IDialogueService dsvc;

        private List<GameObject> pool = new List<GameObject>();
        /// <summary>
        /// Index into pool of the visible portrait, or -1 when none is shown.
        /// </summary>
        private int currentPortraitIndex = -1;

        void Awake()
        {
            Conductor cond = Conductor.GetConductor();
            // The conductor and dialogue service are expected to exist by Awake; no null check is
            // made.
            this.dsvc = cond.GetLocalServiceByInterface<IDialogueService>();
            this.dsvc.PortraitInsertSlot = this;

            // With Never, no subscription is made and the pool lives until ClearPool is called
            // directly.
            switch (clearPoolEvent)
            {
                case ClearPoolEvent.AreaChange:
                    clearPoolSubscription = CATEventManager.SubscribeGlobal("BeforeAreaChange", (evt) =>
                    {
                        ClearPool();
                    });
                    break;
                case ClearPoolEvent.RealmChange:
                    clearPoolSubscription = CATEventManager.SubscribeGlobal("BeforeRealmChange", (evt) =>
                    {
                        ClearPool();
                    });
                    break;
            }
        }

        public void InsertPortrait(GameObject portrait)
        {
            if(portrait == null)
            {
                return;
            }
            // The same name as the current portrait leaves it as is; any other name hides the
            // current one first.
            if(currentPortraitIndex != -1)
            {
                if (pool[currentPortraitIndex].name == portrait.name)
                {
                    return;
                }
                pool[currentPortraitIndex].SetActive(false);
            }
            // Matching is by name only, so two prefabs with the same name share one pooled
            // instance.
            currentPortraitIndex = pool.FindIndex((gobj) => gobj.name == portrait.name);
            if(currentPortraitIndex == -1)
            {
                GameObject newPortrait = Instantiate(portrait, transform);
                // Removes the "(Clone)" suffix so later name lookups match, e.g. "Guard(Clone)"
                // becomes "Guard".
                newPortrait.name = newPortrait.name.Replace("(Clone)", string.Empty);
                currentPortraitIndex = pool.Count;
                pool.Add(newPortrait);
                // The new copy keeps whatever active state it was instantiated with.
                return;
            }
            pool[currentPortraitIndex].SetActive(true);
        }

        public void ClearPool()
        {
            for (int i = 0; i < pool.Count; i++)
            {
                Destroy(pool[i]);
            }
            pool.Clear();
            // Resetting the index keeps InsertPortrait from reading a destroyed entry.
            currentPortraitIndex = -1;
        }

        void OnDestroy()
        {
            // Null when clearPoolEvent is Never.
            if(clearPoolSubscription != null)
            {
                clearPoolSubscription.Unsubscribe();
            }
        }
    }
}
