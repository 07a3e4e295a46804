using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;

using UnityEngine;

namespace EldeVia.RPG.ThreatLists {
	/// <summary>Checks how threatened a target is by a source.</summary>
	/// <remarks>target: The character to check.</remarks>
	/// <remarks>source: The source of threat to check against.</remarks>
	/// <remarks>threat: The amount of threat to check against.</remarks>
	/// <remarks>comparison: What comparision to do.</remarks>
	/// <remarks>range: If the comparison is set to range, this is the range to use.</remarks>
	/// <remarks>evaluationRequirement: How many checks must pass to succeed.</remarks>
	
	[CAT.CATDescription("Checks how threatened a target is by a source.", 
	                    "target: The character to check.",
	                    "source: The source of threat to check against.",
	                    "threat: The amount of threat to check against.",
	                    "comparison: What comparision to do.", 
	                    "range: If the comparison is set to range, this is the range to use.",
	                    "evaluationRequirement: How many checks must pass to succeed.")]
	[CAT.CATegory("Condition/RPG/ThreatList")]
	public class IsThreatenedCondition : CAT.CATCondition {
		/// <summary>The character to check.</summary>
		[Tooltip("The character to check.")]
		public CAT.CATarget target;
		
		/// <summary>The source of threat to check against.</summary>
		[Tooltip("The source of threat to check against.")]
		public CAT.CATarget source;
		
		/// <summary>The amount of threat to check against.</summary>
		[Tooltip("The amount of threat to check against.")]
		public FloatValue threat;
		
		/// <summary>What comparision to do.</summary>
		[Tooltip("What comparision to do.")]
		public ComparisonType comparison = ComparisonType.GreaterThan;
		
		/// <summary>If the comparison is set to range, this is the range to use.</summary>
		[Tooltip("If the comparison is set to range, this is the range to use.")]
		public FloatValue range;
		
		/// <summary>How many checks must pass to succeed.</summary>
		[Tooltip("How many checks must pass to succeed.")]
		public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;
		
		/// <summary>
		/// Counts one check per target that has a ThreatManager, whatever the number of sources.
		/// Targets without one are skipped and count toward neither total nor match.
		/// </summary>
		protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets) {
			CATContext oldContext = new CATContext(context);
			oldContext.targets = new List<GameObject>();
			
			int total = 0;
			int match = 0;
			
			List<GameObject> targets = new List<GameObject>();
			
			// With no source the matching character itself is collected; with a source, the
			// matching sources are collected instead.
			this.target.WithTargets(context, (obj) => {
				ThreatManager mgr = obj.GetComponent<ThreatManager>();
				
				if(mgr == null) {
					return ;
				}
				
				if(this.source.type == CATargetType.None) {					//if the source is none, then we'll ignore it, and just check the top threat
					if(ComparisonUtilities.Compare(this.comparison,mgr.TopThreatAmount,this.threat.GetValue(context),this.range.GetValue(context))) {
						targets.Add(obj);
						match++;
					}
					
					total++;
				} else {
					// All sources of one target count as a single check, and the target adds one
					// to match when any of its sources matches.
					bool sourceMatched = false;
					this.source.WithTargets(context, (sobj) => {
						if(ComparisonUtilities.Compare(this.comparison,mgr.GetThreat(sobj),this.threat.GetValue(context),this.range.GetValue(context))) {
							targets.Add(sobj);
							sourceMatched = true;
						}
					});
					
					if(sourceMatched) {
						match++;
					}
						
					total++;
				}
			});
			
			// The collected targets are passed on only when the requirement is met; on failure
			// newTargets is left untouched.
			bool result = EvaluationUtilities.Evaluate(this.evaluationRequirement,match,total);
			
			if(result) {
				newTargets.AddRange(targets);
			}
			
			return Deferred.Succeed(result);
		}
		
		public override List<ValidationResult> Validate() {
			List<ValidationResult> results = base.Validate();
			results.AddRange(this.ValidateField("target"));
			results.AddRange(this.ValidateField("source"));
			results.AddRange(this.ValidateField("threat"));
			results.AddRange(this.ValidateField("range"));
			return results;
		}
	}
}
