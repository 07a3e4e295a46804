/*
 * Writes prefix, body and postfix into the Text or TextMesh on each target. With keepUpdated it
 * subscribes to all three values and rewrites the text whenever one changes; with revertOnStop it
 * saves the old text. Either flag makes the action continuous; otherwise Run stops it at once.
 * Stop unsubscribes first and then restores the saved text.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

namespace EldeVia.CAT {
	[CATegory("Action/UI")]
	[CATDescription("Sets a series of string values to a targeted Text.", new string[]{"target: The object(s) to set the text to.", "body: The body of the text.", "prefix: Any text to go before the body.", "postfix: Any text to go after the body.", "revertOnStop: When this action is stopped, should the original value of the target be reset to the target?", "keepUpdated: Should the Text on the target be continuously updated?" })]
	public class SetUITextAction : CATAction {
		[Tooltip("The object(s) to set the text to.")]
		public CATarget target;
		[Tooltip("The body of the text.")]
		public Values.StringValue body;
		[Tooltip("Any text to go before the body.")]
		public Values.StringValue prefix;
		[Tooltip("Any text to go after the body.")]
		public Values.StringValue postfix;
		[Tooltip("When this action is stopped, should the origonal value of the target be reset to the target?")]
		public bool revertOnStop;
		[Tooltip("Should the Text on the target be continuously updated?")]
		public bool keepUpdated;
		
		// Recreated on every run; holds three subscriptions per target when keepUpdated is set.
		private List<EventSubscription> subscriptions;
		// Keyed by the Text or TextMesh component itself; Stop tells them apart by casting.
		private Dictionary<object, string> originalValues;

		public override bool IsContinuous {
			get {
				return revertOnStop || keepUpdated;
			}
		}
		
		public override bool IsInstant {
			get {
				return !revertOnStop && !keepUpdated;
			}
		}

		public override Deferred Run(CATContext context) {
			if(IsRunning) {
				return base.Run(context);
			}
			Deferred deferred = base.Run(context);
			subscriptions = new List<EventSubscription>();
			originalValues = new Dictionary<object, string>();

			target.WithTargets(context, delegate(GameObject obj) {
				// When an object has both components, only the Text is written; the TextMesh is
				// used only when there is no Text.
				Text text = obj.GetComponent<Text>();
				TextMesh textm = obj.GetComponent<TextMesh>();
				if(text == null && textm == null){
					return;
				}

				if(text != null){
					if(revertOnStop){
						originalValues[text] = text.text;
					}

					text.text = prefix.GetValue(context) + body.GetValue(context) + postfix.GetValue(context);
				}
				else{
					if(revertOnStop){
						originalValues[textm] = textm.text;
					}
					
					textm.text = prefix.GetValue(context) + body.GetValue(context) + postfix.GetValue(context);
				}

				// Each handler captures the components of its own target, so a change to any one
				// value rewrites that target with all three values read fresh. Example: prefix
				// "HP: " and a body changing from "10" to "9" gives "HP: 9".
				if(keepUpdated) {
					subscriptions.Add(body.Subscribe(context, delegate (CATEvent evt) {
						if(text != null){
							text.text = prefix.GetValue(context) + body.GetValue(context) + postfix.GetValue(context);
						}
						else{
							textm.text = prefix.GetValue(context) + body.GetValue(context) + postfix.GetValue(context);
						}
					}, false));
					subscriptions.Add(prefix.Subscribe(context, delegate (CATEvent evt) {
						if(text != null){
							text.text = prefix.GetValue(context) + body.GetValue(context) + postfix.GetValue(context);
						}
						else{
							textm.text = prefix.GetValue(context) + body.GetValue(context) + postfix.GetValue(context);
						}
					}, false));
					subscriptions.Add(postfix.Subscribe(context, delegate (CATEvent evt) {
						if(text != null){
							text.text = prefix.GetValue(context) + body.GetValue(context) + postfix.GetValue(context);
						}
						else{
							textm.text = prefix.GetValue(context) + body.GetValue(context) + postfix.GetValue(context);
						}
					}, false));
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
			
			// Null entries in the list are skipped.
			for(int i = 0; i < subscriptions.Count; i++) {
				if(subscriptions[i] == null) {
					continue;
				}
				subscriptions[i].Unsubscribe();
			}
			subscriptions = null;

			if(revertOnStop){
				// Each key is either a Text or a TextMesh; the cast picks which component gets its
				// saved text back.
				foreach(object target in originalValues.Keys){
					Text text = target as Text;
					if(text != null){
						text.text = originalValues[target];
					}
					else{
						TextMesh textm = target as TextMesh;
						textm.text = originalValues[target];
					}
				}
			}
			return base.Stop();
		}
		
		public override List<ValidationResult> Validate() {
			List<ValidationResult> errs = base.Validate();
			errs.AddRange(ValidateField("target"));
			errs.AddRange(ValidateField("body"));
			errs.AddRange(ValidateField("prefix"));
			errs.AddRange(ValidateField("postfix"));

			// A target of type None adds a warning only.
			if(target.type == CATargetType.None) {
				errs.Add(ValidationResult.Warning(this, "target", "No target is specified, nothing will happen."));
			}
			return errs;
		}
	}
}
