/*
 * Sets the sprite of the Image on each target, optionally remembering the old sprites to restore
 * on Stop. Without revertOnStop the action is instant and Run stops it at once; with revertOnStop
 * it stays running until stopped, and Stop puts the saved sprites back.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

namespace EldeVia.CAT {
	[CATegory("Action/UI")]
	[CATDescription("Sets the sprite of a UI Image.", new string[]{ "target: The object where the Image component can be found.", "spriteValue: The new Sprite for the Image.", "revertOnStop: If true, the original Sprite will be restored when the action is stopped." })]
	public class SetUIImageAction : CATAction {
		[Tooltip("The object where the Image component can be found.")]
		public CATarget target;
		[Tooltip("The new Sprite for the Image.")]
		public Values.SpriteValue spriteValue;
		[Tooltip("If true, the original Sprite will be restored when the action is stopped.")]
		public bool revertOnStop;

		// Recreated on every run and filled only when revertOnStop is set.
		private Dictionary<Image,Sprite> originalValues;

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
			originalValues = new Dictionary<Image, Sprite>();

			target.WithTargets(context, delegate(GameObject obj) {
				Image image = obj.GetComponent<Image>();
				// Targets without an Image are skipped.
				if(image == null) {
					return;
				}
				if(revertOnStop) {
					originalValues[image] = image.sprite;
				}
				// The sprite value is read again for each target from the run's context.
				image.sprite = spriteValue.GetValue(context);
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
			if(revertOnStop) {
				foreach(Image image in originalValues.Keys) {
					// Images destroyed since the run began compare equal to null in Unity and are
					// skipped.
					if(image != null) {
						image.sprite = originalValues[image];
					}
				}
			}
			return base.Stop();
		}

		public override List<ValidationResult> Validate() {
			List<ValidationResult> errs = base.Validate();
			errs.AddRange(ValidateField("target", target));
			errs.AddRange(ValidateField("spriteValue", spriteValue));

			// A target of type None adds a warning only.
			if(target.type == CATargetType.None) {
				errs.Add(ValidationResult.Warning(this, "target", "No target is specified, so nothing will happen."));
			}
			return errs;
		}
	}
}
