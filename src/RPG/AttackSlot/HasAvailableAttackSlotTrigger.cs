using System.Collections.Generic;
using EldeVia.CAT;
using UnityEngine;

namespace EldeVia.RPG.AttackSlot
{
    // This trigger fires when some target has an available attack slot.  This is useful, for instance,  if you want
    //  to start an attack only when one is available.
    [CATegory("Trigger/RPG/Attack Slot"),
     CATDescription("Trigger that fires when the target(s) have an open attack slot.",new string[]{
                         "target: the target(s) to check.",
                         "evaluationRequirement: how many target(s) must have a slot for this to succeed."})]
    public class HasAvailableAttackSlotTrigger : CATrigger
    {
        [Tooltip("the target(s) to check.")]
        public CATarget target;
        [Tooltip("how many target(s) must have a slot for this to succeed.")]
        public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;
        
        // The list of event subscriptions
        private List<EventSubscription> subs;
        
        public override Deferred StartListening(CATContext context, TriggerCallback callback)
        {
            // A repeat call while already listening goes straight to the base, so the slot events
            // are never subscribed twice.
            if (IsListening) return base.StartListening(context, callback);
            Deferred def = base.StartListening(context, callback);

            subs = new List<EventSubscription>();

            // If we want to check on start...
            if (checkOnStart)
            {
                // This initial check lets a slot that is already free fire the trigger without
                // waiting for a change event.
                DoCheck(context);
            }

            // The target set is resolved once, here. Objects that become targets later are not
            // subscribed, but every change event re-evaluates the current target list through
            // DoCheck.
            target.WithTargets(context, (obj) =>
            {
                // find the component
                var manager = obj.GetComponent<AttackSlotManager>();
                // if the component doesn't exist on the object, skip it
                if (manager == null) return;
                // subscribe to the event
                subs.Add(manager.Subscribe("OnAttackSlotsChanged", (evt) =>
                {
                    DoCheck(context);
                }, false));
            }); 
            
            return def;
        }

        // Clean up our subscriptions to the listening events.
        public override void StopListening()
        {
            if (!IsListening) return;
            
            // unsubscribe from all the listeners
            for (int i = 0; i < subs.Count; i++)
            {
                subs[i].Unsubscribe();
            }
            // subs stays null until the next StartListening creates it again.
            subs = null;
            
            base.StopListening();
        }

        // This performs the state evaluation and will fire the trigger action if we leave/enter the triggered state.
        protected void DoCheck(CATContext context)
        {
            // Fires only on transitions: true on entering and false on leaving. An event that
            // leaves the outcome unchanged fires nothing. When leaving, targets holds only those
            // still with a slot, and it may be empty.
            List<GameObject> targets = new List<GameObject>();
            int total = 0;
            int match = 0;
            target.WithTargets(context, (tobj) =>
            {
                AttackSlotManager asm = tobj.GetComponent<AttackSlotManager>();
                if (asm == null) return;

                ++total;
                if (asm.HasAvailableSlot())
                {
                    match++;
                    targets.Add(tobj);
                }

            });
            
            // evaluate our result
            bool result = EvaluationUtilities.Evaluate(evaluationRequirement, match, total);
            // go into our "triggered" state when the tests pass
            if (result && !triggered)
            {
                Fire(true,targets);
            }
            // leave our "triggered" state when the tests fail
            else if (!result && triggered)
            {
                Fire(false,targets);
            }
        }
        
        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            results.AddRange(ValidateField("target"));
            return results;
        }
    }
}
