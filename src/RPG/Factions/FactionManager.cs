/*
 * Keeps one character's faction and its own per-faction disposition entries, answers disposition
 * queries, and persists the entries through the storage service. Start waits for the conductor to
 * initialize, resolves the Faction asset by factionName, hooks combat events so attacks and kills
 * shift the attacker's disposition toward this faction, and then loads saved entries. Changes go
 * through ModifyDisposition or SetDisposition, which fire OnFactionChanged and queue a delayed
 * save. Lookups try the explicit entries first, then fall back to the Faction asset's table or to
 * a weighted blend.
 */
using System;
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.RPG.Combat;
using EldeVia.Storage;
using UnityEngine;

namespace EldeVia.RPG.Factions
{
    public class FactionManager : CATEventManager, IStorable
    {
        // The faction for this Manager.
        public string factionName;
        // The percentage of the dispositions from multiple factions.
        public List<FactionDisposition> factionDispositions;
        // The Storage Level of the statistics.
        public StorageLevel storageLevel;
        // An inserted key for the storage.
        public string storageKey;

        /// <summary>
        /// Pending delayed save, or null; while set, QueueSave schedules nothing more until Save
        /// clears it.
        /// </summary>
        private DelayedCall queuedSaveCall;
        private List<EventSubscription> subs;

        /// <summary>
        /// Resolved from factionName once the conductor initializes; null before then, when
        /// factionName is empty, or when the service has no such faction.
        /// </summary>
        public Faction faction { get; set; }

        protected override void Start()
        {
            base.Start();
            subs = new List<EventSubscription>();

            // Set dispositions for factions.
            Conductor cond = Conductor.GetConductor();
            if (cond != null)
            {
                // The work waits until the conductor is initialized so the faction service can be
                // queried; without a conductor nothing is hooked and nothing is loaded.
                cond.CallOnInitialized(c =>
                {
                    // Load faction service.
                    IFactionService svc = cond.GetLocalServiceByInterface<IFactionService>();
                    if (svc != null)
                    {
                        if (!string.IsNullOrEmpty(this.factionName))
                        {
                            this.faction = svc.GetFaction(this.factionName);

                            CombatManager cman = this.GetComponent<CombatManager>();
                            // Combat hooks need both a CombatManager on the same object and a
                            // resolved faction, since the handlers read the faction's modifiers.
                            if (cman != null && faction != null)
                            {
                                cman.Subscribe("OnInCombat", evt =>
                                {
                                    // Load attacker object.
                                    GameObject attacker = evt.data as GameObject;
                                    if (attacker == null)
                                    {
                                        return;
                                    }

                                    // We need the manager in order to modify the faction.
                                    FactionManager mgr = attacker.GetComponent<FactionManager>();
                                    if (mgr == null)
                                    {
                                        return;
                                    }

                                    // The attacker's base disposition toward this faction is
                                    // compared with the attack modifier, and the modifier is added
                                    // only while the value is above it. With a modifier of -10, a
                                    // value of 5 becomes -5, while -20 stays unchanged.
                                    int dispo = mgr.GetBaseDisposition(this.factionName);
                                    CATContext context = new CATContext(this.gameObject, new List<GameObject>() { attacker });
                                    if (dispo > this.faction.onAttackModifier.GetValue(context))
                                    {
                                        mgr.ModifyDisposition(this.factionName, this.faction.onAttackModifier.GetValue(context));
                                    }
                                });

                                cman.Subscribe("OnDeath", evt =>
                                {
                                    // Load killer object.
                                    GameObject victim = cman.LastAttacker;
                                    if (victim == null)
                                    {
                                        return;
                                    }

                                    // We need the manager in order to modify the faction.
                                    FactionManager mgr = victim.GetComponent<FactionManager>();
                                    if (mgr == null)
                                    {
                                        return;
                                    }

                                    int dispo = mgr.GetBaseDisposition(this.factionName);
                                    CATContext context = new CATContext(this.gameObject, new List<GameObject>() { victim });
                                    if (dispo > this.faction.onKillModifier.GetValue(context))
                                    {
                                        mgr.ModifyDisposition(this.factionName, this.faction.onKillModifier.GetValue(context));
                                    }
                                });
                            }
                        }
                    }
                    // Load puts each saved entry in place of the entry of the same name.
                    Load();
                });
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            for (int i = 0; i < this.subs.Count; i++)
            {
                this.subs[i].Unsubscribe();
            }
        }

        /// <summary>
        /// Returns the explicit entry if present, else the Faction asset's value toward that name,
        /// else 0 when no faction is resolved. Unlike GetDisposition it never blends other
        /// factions.
        /// </summary>
        public int GetBaseDisposition(string otherFactionName)
        {
            for (int i = 0; i < this.factionDispositions.Count; i++)
            {
                if (this.factionDispositions[i].name == otherFactionName)
                {
                    return this.factionDispositions[i].disposition;
                }
            }

            if (this.faction == null)
            {
                return 0;
            }

            return this.faction.GetDisposition(otherFactionName);
        }

        /// <summary>
        /// An explicit entry wins. Otherwise each nonzero entry weights its Faction asset's opinion
        /// by the entry divided by the largest absolute entry, and the weighted opinions are
        /// averaged.
        /// </summary>
        public int GetDisposition(string otherFactionName)
        {
            for (int i = 0; i < this.factionDispositions.Count; i++)
            {
                if (this.factionDispositions[i].name == otherFactionName)
                {
                    return this.factionDispositions[i].disposition;
                }
            }

            // An empty list gives int.MinValue here, not 0, so it passes this check and ends in
            // the base lookup below; 0 comes only when every entry is zero.
            int maxPoints = this.GetMaxPoints();
            if (maxPoints == 0)
            {
                return 0;
            }

            Conductor conductor = Conductor.GetConductor();
            if (conductor == null)
            {
                return 0;
            }

            IFactionService svc = conductor.GetLocalServiceByInterface<IFactionService>();
            if (svc == null)
            {
                return 0;
            }

            float sum = 0;
            int count = 0;
            for (int i = 0; i < this.factionDispositions.Count; i++)
            {
                FactionDisposition dispo = this.factionDispositions[i];
                Faction f = svc.GetFaction(dispo.name);
                if (dispo.disposition == 0)
                {
                    continue;
                }
                // Example with entries A=50 and B=-100, where asset A rates the other faction 20
                // and asset B rates it 40: maxPoints is 100, sum is 20*0.5 + 40*(-1) = -30, count
                // is 2, and the result is -15. A negative entry thus inverts that faction's
                // opinion.
                sum += f.GetDisposition(otherFactionName) * (Convert.ToSingle(dispo.disposition) / maxPoints);
                count++;
            }

            // With no nonzero entries nothing was weighted, so the Faction asset's table decides.
            if (count == 0)
            {
                return this.GetBaseDisposition(otherFactionName);
            }

            // Math.Round rounds halves to the nearest even number, so -2.5 gives -2 and 3.5 gives
            // 4.
            return Convert.ToInt32(Math.Round(sum / count));
        }

        /// <summary>
        /// Largest absolute entry, used as the weighting divisor; an empty list returns
        /// int.MinValue.
        /// </summary>
        public int GetMaxPoints()
        {
            int max = int.MinValue;
            for (int i = 0; i < this.factionDispositions.Count; i++)
            {
                if (Math.Abs(this.factionDispositions[i].disposition) > max)
                {
                    max = Math.Abs(this.factionDispositions[i].disposition);
                }
            }
            return max;
        }

        /// <summary>
        /// Adds amount to the explicit entry and returns the new stored value. Without an entry, a
        /// new one starts from the Faction asset's value (0 if none) plus amount, and the call
        /// returns amount. Both paths fire OnFactionChanged and queue a save.
        /// </summary>
        public int ModifyDisposition(string factionName, int amount)
        {
            for (int i = 0; i < this.factionDispositions.Count; i++)
            {
                if (this.factionDispositions[i].name == factionName)
                {
                    this.factionDispositions[i].disposition += amount;
                    this.FireEvent("OnFactionChanged", factionName);
                    this.QueueSave();
                    return this.factionDispositions[i].disposition;
                }
            }

            int fDis = 0;
            if (this.faction != null)
            {
                fDis = this.faction.GetDisposition(factionName);
            }

            // Example: the asset rates the faction 30 and amount is -10, so the new entry stores
            // 20.
            this.factionDispositions.Add(new FactionDisposition()
            {
                name = factionName,
                disposition = amount + fDis,
            });
            this.FireEvent("OnFactionChanged", factionName);
            this.QueueSave();
            return amount;
        }

        /// <summary>
        /// Overwrites or appends the explicit entry with no fallback to the Faction asset, then
        /// fires OnFactionChanged and queues a save.
        /// </summary>
        public void SetDisposition(string factionName, int disposition)
        {
            for (int i = 0; i < this.factionDispositions.Count; i++)
            {
                if (this.factionDispositions[i].name == factionName)
                {
                    this.factionDispositions[i].disposition = disposition;
                    this.FireEvent("OnFactionChanged", factionName);
                    this.QueueSave();
                    return;
                }
            }

            this.factionDispositions.Add(new FactionDisposition()
            {
                name = factionName,
                disposition = disposition,
            });
            this.QueueSave();
            this.FireEvent("OnFactionChanged", factionName);
        }

        /* IStorable */
        public string GetTypeName(IStorageService service)
        {
            return this.GetType().Name;
        }

        public List<string> GetStorageKeys(IStorageService service)
        {
            List<string> keys = StorageUtilities.GetGenericStorageKeys(this.storageLevel);
            keys.Add("storageKey");
            return keys;
        }

        /// <summary>
        /// Writes the generic keys, the storageKey value and one dictionary per entry under
        /// factionDispositions, in list order.
        /// </summary>
        public Dictionary<string, object> GetState(IStorageService service)
        {
            Dictionary<string, object> state = new Dictionary<string, object>();

            StorageUtilities.AddGenericStorageKeys(this.storageLevel, state);
            state.Add("storageKey", this.storageKey);

            List<Dictionary<string, object>> dispos = new List<Dictionary<string, object>>();
            for (int i = 0; i < this.factionDispositions.Count; i++)
            {
                dispos.Add(this.factionDispositions[i].GetState(service));
            }
            state["factionDispositions"] = dispos;

            return state;
        }

        /// <summary>
        /// A loaded entry replaces the entry of the same name; throws if the state lacks the keys
        /// or the list is not an array, as the storage service reads it back.
        /// </summary>
        public void SetState(IStorageService service, Dictionary<string, object> state)
        {
            this.storageKey = (string)state["storageKey"];
            object[] facs = state["factionDispositions"] as object[];
            for (int i = 0; i < facs.Length; i++)
            {
                FactionDisposition disp = new FactionDisposition();
                disp.SetState(service, facs[i] as Dictionary<string, object>);
                // Removing by name before appending keeps names unique; loaded entries move to the
                // end of the list, and entries absent from the saved state stay as they were.
                this.factionDispositions.RemoveAll(d => d.name == disp.name);
                this.factionDispositions.Add(disp);
            }
        }

        /// <summary>
        /// Coalesces saves: nothing happens when storage is off or a save is already pending;
        /// otherwise Save is scheduled through the conductor after a 0.5 delay, so changes made
        /// meanwhile are saved together.
        /// </summary>
        public void QueueSave()
        {
            if (this.storageLevel == StorageLevel.None)
            {
                return;
            }

            if (this.queuedSaveCall != null)
            {
                return;
            }
            Conductor cond = Conductor.GetConductor();
            if (cond == null)
            {
                return;
            }

            this.queuedSaveCall = cond.CallLater(param =>
            {
                // A pending call that Save has already cancelled and cleared does nothing here.
                if (this.queuedSaveCall == null)
                {
                    return;
                }

                this.Save();
            }, 0.5f);
        }

        /// <summary>
        /// Saves at once and cancels any pending delayed save, clearing queuedSaveCall so the next
        /// change can queue again. Succeeds at once when storage is off and fails when the
        /// conductor or storage service is missing.
        /// </summary>
        public Deferred Save()
        {
            if (this.storageLevel == StorageLevel.None)
            {
                return Deferred.Succeed(true);
            }

            if (this.queuedSaveCall != null)
            {
                this.queuedSaveCall.Cancel();
                this.queuedSaveCall = null;
            }

            Conductor cond = Conductor.GetConductor();
            if (cond == null)
            {
                return Deferred.Fail(new Exception("No conductor."));
            }
            IStorageService svc = cond.GetLocalServiceByInterface<IStorageService>();
            if (svc == null)
            {
                return Deferred.Fail(new Exception("No storage service."));
            }

            Deferred def = svc.Save(this);
            return def;
        }

        public Deferred Load()
        {
            if (this.storageLevel == StorageLevel.None)
            {
                return Deferred.Succeed(true);
            }

            Conductor cond = Conductor.GetConductor();
            if (cond == null)
            {
                return Deferred.Fail(new Exception("No conductor."));
            }
            IStorageService svc = cond.GetLocalServiceByInterface<IStorageService>();
            if (svc == null)
            {
                return Deferred.Fail(new Exception("No storage service."));
            }

            // The lookup keys are the generic keys for storageLevel followed by the storageKey
            // value.
            List<string> keys = StorageUtilities.GenerateGenericStorageKeys(this.storageLevel);
            keys.Add(this.storageKey);
            return svc.Load<FactionManager>(keys, this.gameObject).AddCallback((res, o) =>
            {
                // OnFactionChanged fires with a null faction name after the load completes; the
                // result passes through unchanged.
                this.FireEvent("OnFactionChanged", null);
                return res;
            });
        }
    }
}
