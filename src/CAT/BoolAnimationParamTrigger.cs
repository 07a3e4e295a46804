/*
 * Watches a named bool parameter on the Animators of the targets and fires whenever one of them
 * changes value. StartListening records each qualifying Animator with its current value. Update
 * then polls on every frame, compares each Animator with its recorded value, stores the new value
 * and fires with that Animator's object. StopListening drops the recorded values.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Extensions;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	[CATegory("Trigger/Animation")]
	[CATDescription("Trigger that fires when a bool parameter on one or more Animator components changes.", 
		"target: The object(s) where the Animator component can be found.", 
		"parameterName: The name of the bool animation parameter to look for.", 
		"comparison: The value to compare the parameter value against. The result of the comparison is the state that is passed when this Trigger Fires.")]
	public class BoolAnimationParamTrigger : CATrigger
	{
		[Tooltip("The object(s) where the Animator components can be found.")]
		public CATarget target;

		[Tooltip("The name of the bool animation parameter to look for.")]
		public StringValue parameterName;

		[Tooltip("The value to compare the parameter value against. The result of the comparison is the state that is passed when this Trigger Fires.")]
		public BoolValue comparison;

		/// <summary>
		/// Last seen value per Animator. The set is fixed at StartListening, so Animators added
		/// later are not watched.
		/// </summary>
		private Dictionary<Animator, bool> animatorStates;
		private Animator[] animatorList;
		private string boolParamName;
		private CATContext context;

		public override Deferred StartListening (CATContext context, CATrigger.TriggerCallback callback)
		{
			animatorStates = new Dictionary<Animator, bool> ();
			boolParamName = this.parameterName.GetValue (context);
			this.context = context;
			target.WithTargets (context, delegate(GameObject obj) {
				// Only an Animator on the target object itself counts, not one on a child.
				Animator component = obj.GetComponent<Animator>();
				if(component == null) {
					return;
				}
				if(!component.HasParameter(this.parameterName.GetValue(context))) {
					return;
				}
				// Dictionary.Add throws if the same Animator is reached twice.
				animatorStates.Add(component, component.GetBool(boolParamName));
			});
			// Sized to the key count so that Check can copy the keys into it without allocating on
			// every frame.
			animatorList = new Animator[animatorStates.Count];
			return base.StartListening (context, callback);
		}

		public override void StopListening ()
		{
			if (!this.IsListening) {
				return;
			}
			base.StopListening ();
			this.boolParamName = string.Empty;
			this.animatorStates = null;
			this.animatorList = null;
			this.context = null;
		}

		public override List<ValidationResult> Validate ()
		{
			var results = base.Validate ();
			results.AddRange (ValidateField ("target", target));
			if (target != null && target.type == CATargetType.None) {
				results.Add (ValidationResult.Warning (this, "target", "Target is set to None, which will cause this trigger to have no effect."));
			}
			if (parameterName != null && string.IsNullOrEmpty (parameterName.value)) {
				results.Add (ValidationResult.Warning (this, "parameterName", "No parameter name is set, the trigger will have no effect."));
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

		private void Check ()
		{
			// Iterating a copy lets the loop write new values into the dictionary; writing while
			// enumerating its own Keys would invalidate that enumerator.
			animatorStates.Keys.CopyTo (animatorList, 0);
			foreach (Animator animator in animatorList) {
				bool newVal = animator.GetBool (boolParamName);
				if (newVal != animatorStates [animator]) {
					animatorStates [animator] = newVal;
					List<GameObject> param = new List<GameObject> ();
					param.Add (animator.gameObject);
					// The fired state is whether the new value equals the comparison. With
					// comparison true, false to true fires true and true to false fires false.
					Fire (newVal == comparison.GetValue(this.context), param);
					// If listening ended during Fire, StopListening has set the dictionary to
					// null, so the loop stops before the next lookup.
					if (!this.IsListening) {
						return;
					}
				}
			}
		}
	}
}
