/*
 * Sets the alignment of the UI Text on each target to one fixed TextAnchor, optionally saving the
 * old alignment to restore on Stop. Without revertOnStop the action is instant and Run stops it at
 * once; with it the action stays running until stopped.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

namespace EldeVia.CAT {
	[CATegory("Action/UI")]
	[CATDescription("Sets the allignment of a UI Text object.", new string[]{"target: The object(s) to set the text to.", "allignment: What the allignment should be set to.", "revertOnStop: When this action is stopped, should the original value of the target be reset to the target?"})]
	public class SetUITextAllignment : CATAction {
		[Tooltip("The object(s) to set the text to.")]
		public CATarget target;
		[Tooltip("What the allignment should be set to.")]
		public TextAnchor allignment;
		[Tooltip("When this action is stopped, should the origonal value of the target be reset to the target?")]
		public bool revertOnStop;

		private List<EventSubscription> subscriptions;
		private Dictionary<object, TextAnchor> originalValues;

		public override bool IsContinuous {
			get {
				return revertOnStop;
			}
		}
		
		public override bool IsInstant {
			get {
				return !revertOnStop;
			}
		}
		
		public override Deferred Run(CATContext context) {
			if(IsRunning) {
				return base.Run(context);
			}
			Deferred deferred = base.Run(context);
			subscriptions = new List<EventSubscription>();
			originalValues = new Dictionary<object, TextAnchor>();
			
			target.WithTargets(context, delegate(GameObject obj) {
				// Only UI Text is handled; objects without it are passed over.
				Text text = obj.GetComponent<Text>();

				if(text != null){
					if(revertOnStop){
						// The old alignment is saved before it is changed, so Stop can put it
						// back.
						originalValues[text] = text.alignment;
					}
					text.alignment = allignment;
				}
			});
			if(!IsContinuous) {
				Stop();
			}
			return deferred;
		}
		
		public override bool Stop() {
			if(!IsRunning) {
				return false;
			}
			
			for(int i = 0; i < subscriptions.Count; i++) {
				if(subscriptions[i] == null) {
					continue;
				}
				subscriptions[i].Unsubscribe();
			}
			subscriptions = null;
			
			if(revertOnStop){
				// Keys that are not a Text are passed over.
				foreach(object target in originalValues.Keys){
					Text text = target as Text;
					if(text != null){
						text.alignment = originalValues[target];
					}
				}
			}
			return base.Stop();
		}
		
		public override List<ValidationResult> Validate() {
			List<ValidationResult> errs = base.Validate();
			errs.AddRange(ValidateField("target"));
			
			// A target of type None adds a warning only.
			if(target.type == CATargetType.None) {
				errs.Add(ValidationResult.Warning(this, "target", "No target is specified, nothing will happen."));
			}
			return errs;
		}
	}
}
