/*
 * A condition that resolves to true only when the named quest is loaded in the quest service and
 * its status is Active.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.Quests
{
    [CATegory("Condition/Quest")]
    [CATDescription("Checks if a specified Quest is currently Active.", "questName: The name of the quest to check.")]
    public class IsQuestActiveCondition : CATCondition
    {
        [Tooltip("The name of the quest to check.")]
        public StringValue questName;

        /// <summary>
        /// Every failure path resolves the deferred with false instead of failing it: no conductor,
        /// no quest service, or no quest with that name. newTargets is never touched.
        /// </summary>
        protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
        {
            Conductor conductor = Conductor.GetConductor();
            if (conductor == null)
            {
                return Deferred.Succeed(false);
            }

            IQuestService service = conductor.GetLocalServiceByInterface<IQuestService>();
            if(service == null)
            {
                return Deferred.Succeed(false);
            }

            Quest quest = service.GetQuest(questName.GetValue(context));
            if(quest == null)
            {
                return Deferred.Succeed(false);
            }

            // Any status other than Active gives false.
            return Deferred.Succeed((quest.Status == QuestStatus.Active));
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> returnVal = base.Validate();

            returnVal.AddRange(ValidateField("questName"));
            // Only an empty literal name is flagged. A name bound to a reference target passes
            // this check.
            if (questName.referenceTarget.type == CATargetType.None &&
                string.IsNullOrEmpty(questName.value))
            {
                returnVal.Add(ValidationResult.Error(this, "questName", "Quest Name must not be empty."));
            }

            return returnVal;
        }
    }
}
