using System.Collections.Generic;
using UnityEngine;
using System;
using EldeVia.CAT;
using EldeVia.RPG.Inventory;
using EldeVia.RPG.Combat;
using Values = EldeVia.CAT.Values;

namespace EldeVia.RPG.InteractiveObjects
{
    /// <summary>
    /// A collection of Spawners that work as a group.
    /// </summary>
    [CATegory("Action/RPG/Interactive Objects")]
    [CATAllowSubObjects(typeof(CATAction), typeof(CATrigger))]
    [CATAllowChildActionTypes(CATActionType.Stop)]
    [CATDescription("A collection of Spawners that work as a group.",
        "target: The object to make into a Spawn Camp.",
        "evaluationRequirement: How many triggers must be active to unpause the camp.",
        "paused: When true, the camp is paused and nothing will spawn.",
        "destroyAllOnStop: If checked, the camp will destroy everything it spawned when this action stops.")]
    public class SpawnCampBehavior : CATAction
    {
        /// <summary>
        /// The object to make into a Spawn Camp.
        /// </summary>
        [Tooltip("The object to make into a Spawn Camp.")]
        public CATarget target;

        /// <summary>
        /// How many triggers must be active to unpause the camp.
        /// </summary>
        [Tooltip("How many triggers must be active to unpause the camp.")]
        public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

        /// <summary>
        /// When true, the camp is paused and nothing will spawn.
        /// </summary>
        [Tooltip("When true, the camp is paused and nothing will spawn.")]
        public Values.BoolValue paused;

        /// <summary>
        /// If checked, the camp will destroy everything it spawned when this action stops.
        /// </summary>
        [Tooltip("If checked, the camp will destroy everything it spawned when this action stops.")]
        public Values.BoolValue destroyAllOnStop;

        /// <summary>
        /// Child spawners.
        /// </summary>
        public List<SpawnerBehavior> Spawners { get { return FilterChildren<SpawnerBehavior>(); } }

        /// <summary>
        /// Child triggers.
        /// </summary>
        public List<CATrigger> Triggers { get { return FilterChildren<CATrigger>(); } }

        /// <summary>
        /// Child spawners as CATActions.
        /// </summary>
        public List<CATAction> SpawnersAsActions { get { return FilterChildren<CATAction>(act => act is SpawnerBehavior); } }

        /// <summary>
        /// Child actions on the camp other than spawners.
        /// </summary>
        public List<CATAction> Actions { get { return FilterChildren<CATAction>(act => !act.HasActionType(CATActionType.Stop) && !(act is SpawnerBehavior)); } }

        /// <summary>
        /// Child stop actions on the camp other than spawners.
        /// </summary>
        public List<CATAction> StopActions { get { return FilterChildren<CATAction>(act => act.HasActionType(CATActionType.Stop) && !(act is SpawnerBehavior)); } }


        /// <summary>
        /// List of subscriptions to events.
        /// 
        /// Unsubscribe these to stop.
        /// </summary>
        List<EventSubscription> subs;

        /// <summary>
        /// Cached on run so we can destroy our spawns on stop.
        /// </summary>
        private CATContext cachedContext;

        /// <summary>
        /// Set while Pause and Unpause write paused, so the paused handler ignores their writes.
        /// </summary>
        private bool pausing = false;

        /// <summary>
        /// Run the actions on the spawner to start it going.
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public override Deferred Run(CATContext context)
        {
            // A second Run while running only goes through the base call, so triggers, actions and
            // the subscription are not registered twice.
            if (IsRunning)
                return base.Run(context);
            Deferred ret = base.Run(context);
            // Kept for Stop and for trigger callbacks, which receive no context of their own.
            cachedContext = context;

            // Force triggers to start listening.
            List<CATrigger> trig = Triggers;
            // Triggers call Check on each change, which pauses or unpauses the whole camp.
            for (int i = 0; i < trig.Count; i++)
                trig[i].StartListening(context, Check);

            // Line everything up.
            if (paused.GetValue(context))
                Pause(context);
            else
                RunActions(Actions, context);

            // Start up all the spawners.
            RunActions(SpawnersAsActions, context);

            // Subscribe to the paused value for pausing the whole camp.
            subs = new List<EventSubscription>();
            subs.Add(paused.Subscribe(context, (CATEvent evt) =>
            {
                // The handler runs Pause when the event data is true and Unpause when it is false.
                if (pausing)
                    return;
                if ((bool)evt.data)
                    Pause(context);
                else
                    Unpause(context);
            }));

            return ret;
        }

        /// <summary>
        /// Stop running the spawner.
        /// </summary>
        /// <returns></returns>
        public override bool Stop()
        {
            // Stopping twice returns false and leaves the cleared subscriptions alone.
            if (!IsRunning)
                return false;

            // If destroyAllOnStop is checked, we better destroy everything on our way out.
            if (destroyAllOnStop.GetValue(cachedContext))
                DestroyAll();

            for (int i = 0; i < subs.Count; i++)
                if (subs[i] != null)
                    subs[i].Unsubscribe();
            subs = null;

            cachedContext = null;

            // Spawners are stopped before the base stop so each one's loop sees IsRunning false
            // and exits.
            StopTheseActions(SpawnersAsActions);

            return base.Stop();
        }

        /// <summary>
        /// Tell all of the spawners to pause and stop any pause/stop actions.
        /// </summary>
        /// <param name="context">The context for the paused value.</param>
        public void Pause(CATContext context)
        {
            List<SpawnerBehavior> spawners = Spawners;

            // The flag is set before the spawners are told, so spawner loops read paused on their
            // next pass.
            pausing = true;
            paused.SetValue(context, true);
            pausing = false;

            for (int i = 0; i < spawners.Count; i++)
                spawners[i].Pause(context);

            // Normal actions and stop actions are mutually exclusive. Pause swaps to stop actions
            // and Unpause swaps back.
            StopTheseActions(Actions);

            RunActions(StopActions, context);
        }

        /// <summary>
        /// Tell all of the spawners to unpause and run their pause/stop actions.
        /// </summary>
        /// <param name="context">The context for the paused value.</param>
        public void Unpause(CATContext context)
        {
            List<SpawnerBehavior> spawners = Spawners;

            pausing = true;
            paused.SetValue(context, false);
            pausing = false;

            for (int i = 0; i < spawners.Count; i++)
                spawners[i].Unpause(context);

            StopTheseActions(StopActions);

            RunActions(Actions, context);
        }

        /// <summary>
        /// Destroy all of the things that have been spawned by any of our Spawners.
        /// </summary>
        public void DestroyAll()
        {
            List<SpawnerBehavior> spawners = Spawners;
            for (int i = 0; i < spawners.Count; i++)
                spawners[i].DestroyAll();
        }

        /// <summary>
        /// Spawn from each of our spawners.
        /// </summary>
        public void Spawn(CATContext context)
        {
            List<SpawnerBehavior> spawners = Spawners;
            for (int i = 0; i < spawners.Count; i++)
                spawners[i].Spawn(context);
        }

        /// <summary>
        /// Determines if the requirements to unpause the camp are met.
        /// </summary>
        /// <param name="trigger">Trigger that is changing the camps state.</param>
        /// <param name="state">New state of the given trigger.</param>
        /// <param name="targets">Targets included in the triggers evaluation.</param>
        private void Check(CATrigger trigger, bool state, List<GameObject> targets)
        {
            // Counts every child trigger fresh each time, so the arguments passed in are not used.
            List<CATrigger> trig = Triggers;
            int count = trig.Count;

            int activeCount = 0;
            for (int i = 0; i < trig.Count; i++)
                if (trig[i].Triggered)
                    activeCount++;

            // With no triggers, the result depends on how EvaluationUtilities treats a count of
            // zero.
            bool stateMet = EvaluationUtilities.Evaluate(evaluationRequirement, activeCount, count);

            // Only acts on a real state change, so repeated trigger events do not rerun the
            // actions.
            if (stateMet)
            {
                if (paused.GetValue(cachedContext))
                    Unpause(cachedContext);
            }
            else
            {
                if (!paused.GetValue(cachedContext))
                    Pause(cachedContext);
            }
        }

        /// <summary>
        /// Validates the values under the spawn camp.
        /// </summary>
        /// <returns></returns>
        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> result = base.Validate();

            result.AddRange(ValidateField("target"));
            result.AddRange(ValidateField("paused"));
            result.AddRange(ValidateField("destroyAllOnStop"));
            
            return result;
        }
    }
}
