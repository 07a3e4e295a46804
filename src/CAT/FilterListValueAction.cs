/*
 * Builds a filtered copy of a list. For each element it runs every child condition with that
 * element exposed as the local value, and combines their answers through the evaluation
 * requirement. The elements that pass are written into a new list of the source's list type, which
 * is stored in targetList; the source list is left unchanged. The answers arrive through Deferred
 * objects, so the action stays running until every condition for every element has answered, and
 * then stops itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{

    [CATDescription("Filters the list pointed to by sourceList based on child Conditions and saves the output in targetList.",
        "targetList: The list to be filtered (can be any type)")]
    [CATegory("Action/Values")]
    [CATAllowSubObjects(typeof(CATCondition))]
    public class FilterListValueAction : CATAction
    {
        [Header("Use Local / value to reference the value being tested in conditions.")]
        [Tooltip("The list to be filtered (can be any list type)")]
        public ValueReference sourceList;

        [Tooltip("The list to save the results in (must be same type as sourceList)")]
        public ValueReference targetList;

        [Tooltip("Determines how many conditions must be true to not filter each element in the list.")]
        public EvaluationRequirement evaluationRequirement;

        public override Deferred Run(CATContext context)
        {
            //Don't run if this action is already running.
            if(IsRunning)
            {
                return base.Run(context);
            }
            Deferred deferred = base.Run(context);
            // The source list is read once here and indexed again in the final callback, so each
            // keep flag matches its element only while this list keeps its order and length.
            IList list = sourceList.GetValue(context).GetGenericValue(context) as IList;
            // A single child context serves all elements; each element overwrites scope["value"]
            // in it just before its conditions are checked.
            CATContext conditionContext = new CATContext(context);
            // The child conditions are gathered once and reused for every element.
            List<CATCondition> conditions = FilterChildren<CATCondition>(null, false);
            List<Deferred> conditionCheckAllResults = new List<Deferred>();
            foreach (object item in list)
            {
                conditionContext.scope["value"] = new CATValue<object>(item);
                List<Deferred> results = new List<Deferred>();
                for(int i = 0; i < conditions.Count; i++)
                {
                    // Each condition gets an empty target list, so the element reaches it only
                    // through the scope value.
                    results.Add(conditions[i].Check(conditionContext,new List<GameObject>()));
                }
                
                //Evaluate each condition for the list item.
                conditionCheckAllResults.Add(Deferred.GatherResults(results).AddCallback(delegate (object result, object[] args)
                {
                    // GatherResults hands over the booleans of the conditions in order; e.g. three
                    // conditions that answer true, false, true give 2 trues out of 3, and the
                    // requirement turns that count into keep or drop.
                    IList resultList = result as IList;
                    int numberOfTrues = 0;
                    for (int i = 0; i < resultList.Count; i++)
                    {
                        if ((bool)resultList[i])
                        {
                            numberOfTrues++;
                        }
                    }

                    return EvaluationUtilities.Evaluate(evaluationRequirement, numberOfTrues, resultList.Count);
                }));
            }

            //Wait until all conditions are done evaluating to use the result.
            Deferred.GatherResults(conditionCheckAllResults).AddCallback(delegate (object result, object[] args)
            {
                //Retrieve the results of all the conditions.
                IList resultList = result as IList;

                //Get a new list to save the results.
                ICATValue fromList = sourceList.GetValue(context);
                // When the source value is not a list value, no new list is made and targetList
                // stays as it was, but the action still stops below.
                ICATListValue cnew = fromList as ICATListValue;
                if(cnew != null)
                {
                    //Add all the elements that did not fail inspection to the new list.
                    IList nl = cnew.CreateNewList();
                    // resultList holds one keep flag per source element, in element order, so
                    // index i maps straight back to list[i].
                    for (int i = 0; i < resultList.Count; i++)
                    {
                        if ((bool)resultList[i])
                        {
                            nl.Add(list[i]);
                        }
                    }

                    //Save the results.
                    targetList.SetValue(context, nl);
                }
                

                // Stopping only happens here, after every element has been judged and the result
                // saved.
                Stop();
                return null;
            });

            return deferred;
        }


        /// <summary>
        /// Check for fatal errors and warnings in this action.
        /// </summary>
        /// <returns>The outcome of the validation for this action.</returns>
        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            results.AddRange(ValidateField("targetList"));
            return results;
        }
    }
}
