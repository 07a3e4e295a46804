using System;
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;

using EldeVia.RPG.ThreatLists;

using UnityEngine;


namespace EldeVia.RPG.ThreatLists {
	/// <summary>Fires depending on how threatened a target is by a source.</summary>
	/// <remarks>target: The character to check.</remarks>
	/// <remarks>source: The source of threat to check against.</remarks>
	/// <remarks>threat: The amount of threat to check against.</remarks>
	/// <remarks>comparison: What comparision to do.</remarks>
	/// <remarks>range: If the comparison is set to range, this is the range to use.</remarks>
	/// <remarks>evaluationRequirement: How many checks must pass to succeed.</remarks>
	
	[CAT.CATDescription("Fires depending on how threatened a target is by a source.", 
	                    "target: The character to check.",
	                    "source: The source of threat to check against.",
	                    "threat: The amount of threat to check against.",
	                    "comparison: What comparision to do.", 
	                    "range: If the comparison is set to range, this is the range to use.",
	                    "evaluationRequirement: How many checks must pass to succeed.")]
	[CAT.CATegory("Trigger/RPG/ThreatList")]
	public class IsThreatenedTrigger : CAT.CATrigger {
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
		
		private List<EventSubscription> subs;
		
		/// <summary>
		/// A second call while already listening only forwards to the base, so subscriptions are
		/// not doubled.
		/// </summary>
		public override Deferred StartListening(CATContext context, TriggerCallback callback) {
			if(this.IsListening) {
				return base.StartListening(context, callback);
			}
			
			Deferred retVal = base.StartListening(context,callback);
			
			this.subs = new List<EventSubscription>();
			
			// The first check runs before any subscription exists, so a state already met can fire
			// at once.
			if(this.checkOnStart) {
				this.DoCheck(context);
			}
			
			// Targets are resolved only once, here; characters that appear later are not watched
			// until listening restarts.
			this.target.WithTargets(context,(obj) => {
				ThreatManager mgr = obj.GetComponent<ThreatManager>();
				if(mgr == null) {
					return ;
				}
				
				this.subs.Add(mgr.Subscribe("OnThreatChanged", (evt) => {
					this.DoCheck(context);
				}));
			});
			
			return retVal;
		}
		
		/// <summary>
		/// Subscriptions are cleared before the base stop, so no OnThreatChanged can call DoCheck
		/// after this.
		/// </summary>
		public override void StopListening() {
			if(!this.IsListening) {
				return ;
			}
			
			for(int i = 0; i < this.subs.Count; i++) {
				this.subs[i].Unsubscribe();
			}
			
			this.subs = null;
			
			base.StopListening();
		}
		
		/// <summary>
		/// Counts the same way as IsThreatenedCondition: one check per target that has a
		/// ThreatManager, which adds to match once when any source matches.
		/// </summary>
		protected void DoCheck(CATContext context) {
			CATContext oldContext = new CATContext(context);
			oldContext.targets = new List<GameObject>();
			
			int total = 0;
			int match = 0;
			
			List<GameObject> targets = new List<GameObject>();
			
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
					bool matched = false;
					this.source.WithTargets(context, (sobj) => {
						if(ComparisonUtilities.Compare(this.comparison,mgr.GetThreat(sobj),this.threat.GetValue(context),this.range.GetValue(context))) {
							targets.Add(sobj);
							matched = true;
						}
					});
					
					if(matched) {
						match++;
					}
						
					total++;
				}
			});
			
			bool result = EvaluationUtilities.Evaluate(this.evaluationRequirement,match,total);
			
			// Fires only on a change of state. A repeated pass while already triggered stays
			// silent, and so does a repeated fail while not triggered.
			if(result && !this.triggered) {
				this.Fire(true,targets);
			} else if(!result && this.triggered) {
				this.Fire(false,targets);
			}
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
