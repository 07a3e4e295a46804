using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using EldeVia.CAT;
using EldeVia.RPG.Inventory;
using EldeVia.RPG.Combat;
using Values = EldeVia.CAT.Values;

namespace EldeVia.RPG.InteractiveObjects
{
    [CATegory("Action/RPG/Interactive Objects")]
    [CATDescription("Spawns objects or Characters over time.",
        "paused: When set, the spawner will not spawn anything.",
        "minInterval: The minimum number of seconds between spawns.",
        "maxInterval: The maximum number of seconds between spawns.",
        "spawnCount: Maximum number of spawns to do over the duration of the spawner.",
        "maxSpawned: The maximum number of spawned things at one time.",
        "spawnImmediately: Set to spawn the first thing immeditely.",
        "entries: List of things to spawn.",
        "evaluationRequirement: Number of childed triggers that must pass before spawnining is active.")]
    [CATAllowSubObjects(typeof(CATAction), typeof(CATrigger))]
    public class SpawnerBehavior : CATYieldAction
    {
        /// <summary>
        /// Number of childed triggers that must pass before spawnining is active.
        /// </summary>
        [Tooltip("Number of childed triggers that must pass before spawnining is active.")]
        public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

        /// <summary>
        /// When set, the spawner will not spawn anything.
        /// </summary>
        [Tooltip("When set, the spawner will not spawn anything.")]
        public Values.BoolValue paused;

        /// <summary>
        /// The minimum number of seconds between spawns.
        /// </summary>
        [Tooltip("The minimum number of seconds between spawns.")]
        public Values.FloatValue minInterval;

        /// <summary>
        /// The maximum number of seconds between spawns.
        /// </summary>
        [Tooltip("The maximum number of seconds between spawns.")]
        public Values.FloatValue maxInterval;

        /// <summary>
        /// Maximum number of spawns to do over the duration of the spawner.
        /// </summary>
        [Tooltip("Maximum number of spawns to do over the duration of the spawner.")]
        public Values.IntegerValue spawnCount;

        /// <summary>
        /// The maximum number of spawned things at one time.
        /// </summary>
        [Tooltip("The maximum number of spawned things at one time.")]
        public Values.IntegerValue maxSpawned;

        /// <summary>
        /// Set to spawn the first thing immeditely.
        /// </summary>
        [Tooltip("Set to spawn the first thing immeditely.")]
        public Values.BoolValue spawnImmediately;

        /// <summary>
        /// List of things to spawn.
        /// </summary>
        [Tooltip("List of things to spawn.")]
        public List<SpawnEntry> entries;

        bool triggersActive = false;
        List<GameObject> spawns;
        int totalSpawned;

        public List<CATrigger> Triggers { get { return FilterChildren<CATrigger>(); } }
        public List<CATAction> Actions { get { return FilterChildren<CATAction>(act => !act.HasActionType(CATActionType.Stop) && !(act is SpawnerBehavior)); } }
        public List<CATAction> StopActions { get { return FilterChildren<CATAction>(act => act.HasActionType(CATActionType.Stop) && !(act is SpawnerBehavior)); } }

        /// <summary>
        /// Coroutine that spawns repeatedly until stopped, the spawnCount limit is reached, or the
        /// coroutine ends.
        /// </summary>
        protected override IEnumerator DoAction(CATContext context)
        {
            spawns = new List<GameObject>();

            // Force triggers to start listening.
            List<CATrigger> trig = Triggers;
            for (int i = 0; i < trig.Count; i++)
                trig[i].StartListening(context, Check);

            // Runs once up front so a spawner with no triggers starts active without waiting for
            // an event.
            Check(null, false, null);

            if (!spawnImmediately.GetValue(context))
            {
                // Wait initial spawn.
                float delay = UnityEngine.Random.Range(minInterval.GetValue(context), maxInterval.GetValue(context));
                // Without spawnImmediately, the first spawn waits a random delay between
                // minInterval and maxInterval.
                yield return new WaitForSeconds(delay);
            }
            
            if (!paused.GetValue(context))
                RunActions(Actions, context);

            int spc = 0;

            bool waitingForSlot = false;

            while (IsRunning)
            {
                // If we are paused, do nothing.
                if (paused.GetValue(context) || !triggersActive)
                {
                    // While paused or gated by triggers, the state is rechecked every half second.
                    yield return new WaitForSeconds(0.5f);
                    continue;
                }

                // Remove things that have been destroyed.
                for (int i = spawns.Count-1; i >= 0; i--)
                {
                    // Destroyed Unity objects compare equal to null, so objects removed by other
                    // means also free their slots.
                    if (spawns[i] == null)
                        spawns.RemoveAt(i);
                }

                // Check if we've spawned the max.
                int maxSp = maxSpawned.GetValue(context);
                // A maxSpawned of 0 or less means no limit on how many spawned objects can exist
                // at once.
                if (maxSp > 0 && spawns.Count >= maxSp)
                {
                    yield return new WaitForSeconds(0.5f);
                    waitingForSlot = true;
                    continue;
                }

                // After a slot frees up, one normal interval passes before it is refilled, rather
                // than refilling at once.
                if (waitingForSlot)
                {
                    waitingForSlot = false;

                    // Wait a spawn delay before filling the freed slot.
                    float delay2 = UnityEngine.Random.Range(minInterval.GetValue(context), maxInterval.GetValue(context));
                    yield return new WaitForSeconds(delay2);
                }

                // Spawn the stuff.
                List<GameObject> newSpawns = Spawn(context);

                // Counts objects, not spawn calls. An All entry with 3 items adds 3, so spawnCount
                // can be exceeded within one call.
                spc += newSpawns.Count;
                int mspc = spawnCount.GetValue(context);
                // A spawnCount of 0 or less means no limit on total spawns.
                if (mspc > 0 && spc >= mspc)
                {
                    Stop(); // Spawned the max, so stop.
                    break;
                }

                // Add in some delegates so that when said objects get destroyed we can delete them from our list.
                for (int i = 0; i < newSpawns.Count; i++)
                {
                    bool subscribed = false;

                    CombatManager cm = newSpawns[i].GetComponent<CombatManager>();
                    if (cm != null)
                    {
                        // Removing the object on death or pickup frees its maxSpawned slot before
                        // it is actually destroyed.
                        cm.Subscribe("OnDeath",
                            (CATEvent evt) =>
                            {
                                spawns.Remove(evt.source);
                            });
                        subscribed = true;
                    }

                    PlacedItem pi = newSpawns[i].GetComponent<PlacedItem>();
                    if (pi != null)
                    {
                        pi.Subscribe("OnPickedUp",
                            (CATEvent evt) =>
                            {
                                spawns.Remove(evt.source);
                            });
                        subscribed = true;
                    }

                    if (!subscribed)
                    {
                        StateMachine sm = newSpawns[i].GetComponent<StateMachine>();
                        if (sm != null && pi != null)
                            pi.Subscribe("Destroyed",
                                (CATEvent evt) =>
                                {
                                    spawns.Remove(evt.source);
                                });
                    }
                }

                // Wait delay seconds and do it all over again.
                float delay = UnityEngine.Random.Range(minInterval.GetValue(context), maxInterval.GetValue(context));
                yield return new WaitForSeconds(delay);
            }

            for (int i = 0; i < trig.Count; i++)
                trig[i].StopListening();
        }

        /// <summary>
        /// Pause the spawner.
        /// </summary>
        /// <param name="context">The context for the Paused value.</param>
        public void Pause(CATContext context)
        {
            // Stop actions run while paused, mirroring the camp's swap.
            paused.SetValue(context, true);
            StopTheseActions(Actions);
            RunActions(StopActions, context);
        }

        /// <summary>
        /// Unpause the spawner.
        /// </summary>
        /// <param name="context">The context for the paused value.</param>
        public void Unpause(CATContext context)
        {
            paused.SetValue(context, false);
            RunActions(Actions, context);
        }

        /// <summary>
        /// Destroy all the objects spawned by this group.
        /// </summary>
        public void DestroyAll()
        {
            for (int i = 0; i < spawns.Count; i++)
                GameObject.Destroy(spawns[i]);
            spawns.Clear();
        }

        /// <summary>
        /// Spawn a random SpawnEntry.
        /// </summary>
        /// <param name="context">The context to look up spawn values with.</param>
        /// <returns></returns>
        public List<GameObject> Spawn(CATContext context)
        {
            List<GameObject> ret = new List<GameObject>();

            // Sum up all the weights first so we can choice one randomly.
            float total = 0;
            // Weighted pick. With weights 1, 3 and a random value of 2.5, the first entry is
            // skipped (2.5 > 1), leaving 1.5, which falls within the second entry's 3.
            for (int i = 0; i < entries.Count; i++)
                total += entries[i].weight.GetValue(context);

            // Select a random point in the weights
            float idx = UnityEngine.Random.Range(0, total);

            // Walk until we hit it.
            for (int i = 0; i < entries.Count; i++)
            {
                // Using <= means a value that lands exactly on a boundary goes to the earlier
                // entry.
                if (idx <= entries[i].weight.GetValue(context))
                {
                    // Within this entry's weight, so we pick this one.
                    ret = entries[i].Spawn(context);
                    for (int j = 0; j < ret.Count; j++)
                    {
                        // The running counter makes spawned names unique across this spawner's
                        // lifetime, e.g. "Goblin-0", "Goblin-1".
                        ret[j].name = ret[j].name + "-" + totalSpawned;
                        totalSpawned++;
                    }
                    break;
                }

                idx -= entries[i].weight.GetValue(context);
            }
            spawns.AddRange(ret);

            // Do any spawn actions on spawn campbehavior.
            StateMachine camp = context.owner.GetComponent<StateMachine>();
            if (camp != null)
                camp.FireEvent("OnSpawned", ret);

            return ret;
        }

        private void Check(CATrigger trigger, bool state, List<GameObject> targets)
        {
            List<CATrigger> trig = Triggers;
            int total = trig.Count;

            // With no child triggers, spawning is always allowed.
            if (total == 0)
            {
                triggersActive = true;
                return;
            }

            int count = 0;
            for (int i = 0; i < trig.Count; i++)
                if (trig[i].Triggered)
                    count++;

            triggersActive = EvaluationUtilities.Evaluate(evaluationRequirement, count, total);
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();

            results.AddRange(ValidateField("paused"));
            results.AddRange(ValidateField("minInterval"));
            results.AddRange(ValidateField("maxInterval"));
            results.AddRange(ValidateField("spawnCount"));
            results.AddRange(ValidateField("maxSpawned"));
            results.AddRange(ValidateField("spawnImmediately"));

            for (int i = 0; i < entries.Count; i++)
                results.AddRange(entries[i].Validate());

            return results;
        }
    }
}
