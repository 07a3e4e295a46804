/*
 * An instant action that asks the quest service to grant a named quest and, when setAsTopQuest is
 * on, makes that quest the top quest.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.Quests
{
    [CATegory("Action/Quest")]
    [CATDescription("Check the Grant Conditions of the specified Quest, and if successful, it will grant the Quest to the player.", "questName: the name of the quest to grant.", "setAsTopQuest: ")]
    public class GrantQuestAction : CATInstantAction
    {
        [Tooltip("The name of the quest to grant.")]
        public StringValue questName;
        /// <summary>
        /// Defaults to true, so a granted quest becomes the top quest unless this is turned off.
        /// </summary>
        public BoolValue setAsTopQuest = new BoolValue(true);

        protected override void DoAction(CATContext context)
        {
            Conductor conductor = Conductor.GetConductor();
            if(conductor == null)
            {
                return;
            }

            IQuestService service = conductor.GetLocalServiceByInterface<IQuestService>();
            if(service == null)
            {
                return;
            }

            // The name is resolved once and reused for the grant, the lookup and the top-quest
            // call.
            string name = questName.GetValue(context);
            service.GrantQuest(context, name);
            Quest quest = service.GetQuest(name);
            // The top quest changes only when the lookup finds a quest whose component is enabled
            // on an active GameObject. For example, if the quest's object is still inactive after
            // the grant, the previous top quest stays.
            if(setAsTopQuest.GetValue(context) && quest != null && quest.isActiveAndEnabled)
            {
                service.SetTopQuest(name);
            }
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> returnVal = base.Validate();

            returnVal.AddRange(ValidateField("questName"));
            // Only an empty literal name fails this check. A name bound to a reference target is
            // accepted here.
            if (questName.referenceTarget.type == CATargetType.None &&
                string.IsNullOrEmpty(questName.value))
            {
                returnVal.Add(ValidationResult.Error(this, "questName", "Quest Name must not be empty."));
            }

            return returnVal;
        }
    }
}
