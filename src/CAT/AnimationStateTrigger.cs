/*
 * Polls, on every frame while listening, which clips the Animators under the targets are playing
 * on layer 0. It fires true or false when the number of matches crosses the chosen requirement.
 * StartListening caches the context and the resolved state name, and Check reads both on each
 * Update; StopListening clears them. The counters are reset at the start of each Check, so only
 * the latest frame's counts decide the outcome.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	[CATegory("Trigger/Animation")]
	[CATDescription("Trigger that fires when one or more an Animators are in a certain state.", 
		"target: The object where the Animator components can be found.", 
		"requirement: How many of the animators must be in the specified state to trigger.", 
		"stateName: The name of the animation state to look for.")]
	public class AnimationStateTrigger : CATrigger
	{
		[Tooltip("The object where the Animator components can be found.")]
		public CATarget target;

		[Tooltip("How many of the animators must be in the specified state to trigger.")]
		public EvaluationRequirement requirement = EvaluationRequirement.Any;

		[Tooltip("The name of the animation state to look for.")]
		public StringValue stateName;

		private CATContext cachedContext;
		private string cachedStateName;
		/// <summary>
		/// animatorCount counts every Animator found, inactive children included; validClipCount
		/// counts layer-0 clip entries whose clip name equals the cached name.
		/// </summary>
		private int animatorCount;
		private int validClipCount;
		private Animator[] animators;
		private AnimatorClipInfo[] clipInfo; 

		public override CATriggerType TriggerType {
			get {				
				return CATriggerType.FiresOnOnly;
			}
		}

		public override Deferred StartListening (CATContext context, CATrigger.TriggerCallback callback)
		{
			this.cachedContext = context;
			// Resolved once here, so Check compares against the value from when listening began.
			this.cachedStateName = stateName.GetValue (context);
			return base.StartListening (context, callback);
		}

		public override void StopListening ()
		{
			if (!this.IsListening) {
				return;
			}
			base.StopListening ();
			cachedContext = null;
			cachedStateName = null;
		}

		public override List<ValidationResult> Validate ()
		{
			var results = base.Validate ();
			results.AddRange (ValidateField ("target", target));
			results.AddRange (ValidateField ("stateName", stateName));
			if (target.type == CATargetType.None) {
				results.Add (ValidationResult.Warning (this, "target", "Target is set to None, which will cause this trigger to have no effect."));
			}
			if (string.IsNullOrEmpty (stateName.value)) {
				results.Add (ValidationResult.Warning (this, "stateName", "No animation state name is set, the trigger will have no effect."));
			}
			return results;
		}

		private void Update ()
		{
			if (!this.IsListening) {
				return;
			}
			Check ();
		}

		void Check ()
		{
			animatorCount = 0;
			validClipCount = 0;
			// Targets are fetched again on each pass, so objects that appear or disappear are
			// reflected in the next frame's counts.
			var targetList = target.GetTargets (cachedContext);
			for (int i = 0; i < targetList.Count; i++) {
				// Passing true includes Animators on inactive children, and they still add to the
				// total that the All case must match.
				animators = targetList [i].GetComponentsInChildren<Animator> (true);
				if (animators == null || animators.Length == 0) {
					continue;
				}
				animatorCount += animators.Length;
				foreach (Animator animator in animators) {
					// Only layer 0 is read, and the clip name is compared, not the Animator state
					// name. When a layer is blending, each returned clip entry is checked on its
					// own.
					clipInfo = animator.GetCurrentAnimatorClipInfo (0);
					for (int j = 0; j < clipInfo.Length; j++) {
						if (clipInfo [j].clip.name == cachedStateName) {
							validClipCount++;
						}
					}
				}
			}
			// Each case fires true only while not triggered and false only while triggered, so
			// firing happens on crossings. For All with 3 Animators: 3 matches fires true, and if
			// one then leaves the clip, 2 != 3 fires false. With no Animators found, 0 == 0 counts
			// as All met.
			switch (requirement)
            {
                case EvaluationRequirement.All:
                    if (!this.triggered && animatorCount == validClipCount)
                    {
                        Fire(true, new List<GameObject>());
                    }
                    else if (this.triggered && animatorCount != validClipCount)
                    {
                        Fire(false, new List<GameObject>());
                    }
                    break;
                case EvaluationRequirement.Any:
                    if (!this.triggered && validClipCount > 0)
                    {
                        Fire(true, new List<GameObject>());
                    }
                    else if (this.triggered && validClipCount == 0)
                    {
                        Fire(false, new List<GameObject>());
                    }
                    break;
                // None is met while no clip matches; for example, 0 matches fires true, and a
                // single match later fires false.
                case EvaluationRequirement.None:
                    if (!this.triggered && validClipCount == 0)
                    {
                        Fire(true, new List<GameObject>());
                    }
                    else if (this.triggered && validClipCount > 0)
                    {
                        Fire(false, new List<GameObject>());
                    }
                    break;
                // One is met only with exactly one match; 0 or 2 matches both count as unmet.
                case EvaluationRequirement.One:
                    if (!this.triggered && validClipCount == 1)
                    {
                        Fire(true, new List<GameObject>());
                    }
                    else if (this.triggered && validClipCount != 1)
                    {
                        Fire(false, new List<GameObject>());
                    }
                    break;
			}
		}
	}
}
