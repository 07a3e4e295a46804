/*
 * An instant action that passes a prefab to the quest service's LoadQuests. Validate requires a
 * prefab unless the field is a reference.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.Quests
{
    [CATegory("Action/Quest")]
    [CATDescription("Add a quest (or quests) to the list of loaded quests based on a prefab.", "questPrefab: the prefahb of the quest(s) to load.")]
    public class LoadQuestAction : CATInstantAction
    {
        [Tooltip("The prefab of the quest(s) to load.")]
        public GameObjectValue questPrefab;

        protected override void DoAction(CATContext context)
        {
            IQuestService service = Conductor.GetConductor().GetLocalServiceByInterface<IQuestService>();
            if(service == null)
            {
                return;
            }

            // The prefab is resolved against the context at run time and passed on as it is, even
            // when a reference resolves to null.
            service.LoadQuests(questPrefab.GetValue(context));
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> returnVal = base.Validate();

            returnVal.AddRange(ValidateField("questPrefab"));
            // This check uses IsReference as its reference test. A null prefab is an error only
            // when the field is not a reference.
            if (!questPrefab.IsReference &&
                questPrefab.value == null)
            {
                returnVal.Add(ValidationResult.Error(this, "questPrefab", "Quest Prefab must not be empty."));
            }

            return returnVal;
        }
    }
}
