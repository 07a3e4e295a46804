/*
 * Binds an Animator parameter on a target object to input events raised through the owner's
 * StateMachine. Run resolves the Animator and the named parameter once, then subscribes SetValue
 * to the event named by controllerEventType, and each event's float payload is written to the
 * parameter according to the parameter's type. Stop removes the subscription, restores the
 * parameter's default if asked to, and clears the cached Animator and parameter, so SetValue
 * relies on state that exists only between Run and Stop.
 */
using UnityEngine;
using System.Collections.Generic;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	[CATDescription("Connects an animation parameter to a controller event.", "controllerEventType: Event to listen for on the controller.", "animationTarget: The object which will be animating.", "parameterName: The animation parameter name.", "revertOnStop: If true, the parameter will be set back to its initial value when this action is stopped.")]
	[CATegory("Action/Player")]
	public class ControllerAnimationAction : CATAction 
	{
		[Tooltip("Event to listen for on the controller.")]
		public InputEventType controllerEventType;
		[Tooltip("The object which will be animating.")]
		public CATarget animationTarget;
		[Tooltip("The animation parameter name.")]
		public StringValue parameterName;
		[Tooltip("If true, the parameter will be set back to its initial value when this action is stopped.")]
		public bool revertOnStop;

		private Animator anim;
		private AnimatorControllerParameter param;
		private List<EventSubscription> subscriptions = new List<EventSubscription>();

		/// <summary>
		/// revertOnStop alone decides the action's kind, and these two properties always return
		/// opposite values.
		/// </summary>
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

		public override Deferred Run(CATContext context)
		{
			// A repeated Run while running only defers to the base, so no second subscription is
			// added.
			if (IsRunning) {
				return base.Run(context);
			}

			Deferred retVal = base.Run(context);

			GameObject targetObject = animationTarget.First(context);
			if (targetObject != null) {
				anim = targetObject.GetComponent<Animator>();
			}

			// The assignment inside the condition caches the parameter; with no Animator on the
			// target or no parameter of that name, the action stops at once and subscribes
			// nothing.
			if (anim == null || (param = GetParameter(parameterName.GetValue(context), anim)) == null) {
				Stop();
				return retVal;
			}

			StateMachine stateMachine = context.owner.GetComponent<StateMachine>();
			subscriptions = new List<EventSubscription>();
			// The event name is the enum member's name string, the same form ControllerEventAction
			// fires.
			subscriptions.Add(stateMachine.Subscribe(controllerEventType.ToString(), SetValue));

			return retVal;
		}

		/// <summary>
		/// The payload is cast to float for every type, so a payload that is not a boxed float
		/// throws. For Bool any nonzero value is true (0.5 gives true, 0 gives false); Int
		/// truncates toward zero (-1.7 gives -1); Trigger ignores the value.
		/// </summary>
		public void SetValue(CATEvent evt)
		{
			switch (param.type) {
				case AnimatorControllerParameterType.Bool:
					anim.SetBool(param.name, ((float)evt.data == 0) ? false : true);
					break;	
				case AnimatorControllerParameterType.Float:
					anim.SetFloat(param.name, (float)evt.data);
					break;	
				case AnimatorControllerParameterType.Int:
					anim.SetInteger(param.name, (int)(float)evt.data);
					break;	
				case AnimatorControllerParameterType.Trigger:
					anim.SetTrigger(param.name);
					break;	
			}
		}

		/// <summary>
		/// Linear search by exact, case-sensitive name; the first match wins, and null means no
		/// such parameter.
		/// </summary>
		private AnimatorControllerParameter GetParameter(string paramName, Animator animator)
		{
			foreach(AnimatorControllerParameter animParam in animator.parameters) {
				if (animParam.name == paramName) {
					return animParam;
				}
			}

			return null;
		}

		public override bool Stop()
		{
			// Always unsubscribe!
			if (subscriptions != null) {
				foreach (EventSubscription sub in subscriptions) {
					sub.Unsubscribe();
				}
				subscriptions.Clear();
			}

			// Only change back if revertOnStop is true.
			if (revertOnStop && anim != null && param != null) {
				// Triggers have no case here, so a fired trigger is left as is.
				switch (param.type) {
				case AnimatorControllerParameterType.Bool:
					anim.SetBool(param.name, param.defaultBool);
					break;
				case AnimatorControllerParameterType.Float:
					anim.SetFloat(param.name, param.defaultFloat);
					break;
				case AnimatorControllerParameterType.Int:
					anim.SetInteger(param.name, param.defaultInt);
					break;
				}
			}

			// Clearing these makes a later Run look the Animator and parameter up again.
			anim = null;
			param = null;

			return base.Stop();
		}

		/// <summary>
		/// Only the target and the parameter name are checked; the event type and revertOnStop need
		/// no validation.
		/// </summary>
		public override List<ValidationResult> Validate() 
		{
			List<ValidationResult> results = base.Validate();
			results.AddRange(ValidateField("animationTarget"));
			results.AddRange(ValidateField("parameterName"));
			return results;
		}
	}
}
