/*
 * Moves each target character toward each follow target until it is within a set approach
 * distance. Run starts one DoFollow coroutine per (follower, leader) pair, and each one polls
 * every 0.2 seconds while the action runs. When too far away, the follower is sent to the point on
 * the leader-to-follower line at exactly the approach distance from the leader, and the walk
 * animation parameter follows its speed. The coroutines are not tracked; each one ends at its
 * first check after IsRunning turns false.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.AI;
using EldeVia.RPG.Abilities;
using EldeVia.RPG.Combat;
using EldeVia.RPG.AttackSlot;

namespace EldeVia.RPG.NPCs
{
	[CATegory("Action/RPG/NPCs")]
	[CATDescription("Cause the target follor other characters.", new string[] {
		"target: The Character to move.",
		"followTarget: The Character(s) to follow.",
		"distance: The approach distance from the followTarget.",
		"animationTarget: The object to animate.",
		"walkParameterName: The name of the parameter to set when walking.",
	})]
	public class FollowBehavior : CATAction
	{
		[Tooltip("The Character to move.")]
		public CATarget target;
		[Tooltip("The Character(s) to follow.")]
		public CATarget followTarget;
		[Tooltip("The approach distance from the followTarget.")]
		public FloatValue distance;
		[Header("Animation")]
		[Tooltip("The target for animations.")]
		public CATarget animationTarget = new CATarget(CATargetType.None);
		[Tooltip("The name of the parameter to set when walking.")]
		public StringValue walkParameterName;

		public FollowBehavior()
		{

		}

		public override Deferred Run(CATContext context)
		{
			// A repeated Run while already running starts no new coroutines.
			if (IsRunning)
			{
				return base.Run(context);
			}
			var made = base.Run(context);
			target.WithTargets(context, (GameObject obj) => {
				followTarget.WithTargets(context, (GameObject tobj) => {
					// Each follower and leader pair gets its own coroutine, so one follower with
					// two leaders has two loops writing its destination.
					StartCoroutine(DoFollow(obj, tobj, context));
				});
			});
			return made;
		}

		private IEnumerator DoFollow(GameObject attacker, GameObject target, CATContext context)
		{
			var pman = attacker.GetOrAddPathingManager();
			while (IsRunning)
			{
				float delay = 0.2f;
				var dist = (attacker.transform.position - target.transform.position).magnitude;
				var direction = (attacker.transform.position - target.transform.position).normalized;
				// Example: 12 units away with distance 3 gives a destination 3 units from the
				// leader on the follower's side, a walk of 9 units. At 3 units or less, nothing
				// moves and the animator gets speed 0.
				if (dist > distance.GetValue(context))
				{
					var dest = target.transform.position + direction * distance.GetValue(context);
					pman.Destination = dest;
					SetAnimationParameter(context, pman.Velocity.magnitude);
				}
				else
				{
					SetAnimationParameter(context, 0);
				}
				yield return new WaitForSeconds(delay);
			}
		}

		// Writes the speed to the Animator parameter named by walkParameterName: a Bool gets speed
		// > 0, a Float gets the speed, and an Int gets the rounded speed. The first name match
		// wins, and other types are left unchanged.
		public void SetAnimationParameter(CATContext context, float vel)
		{
			var pname = walkParameterName.GetValue(context);
			animationTarget.WithTargets(context, (GameObject obj) => {
				var am = obj.GetComponent<Animator>();
				if (am == null)
				{
					return;
				}
				for (int x = 0; x < am.parameterCount; x++)
				{
					var p = am.GetParameter(x);
					if (p.name == pname)
					{
						switch (p.type)
						{
						case AnimatorControllerParameterType.Bool:am.SetBool(p.name, vel > 0);break;
						case AnimatorControllerParameterType.Float:am.SetFloat(p.name, vel);break;
						case AnimatorControllerParameterType.Int:am.SetInteger(p.name, (int)System.Math.Round(vel));break;
						}
						break;
					}
				}
			});
		}

		// Adds a field check for each configurable field to the base results.
		public override List<ValidationResult> Validate()
		{
			var made = base.Validate();
			made.AddRange(ValidateField("target"));
			made.AddRange(ValidateField("followTarget"));
			made.AddRange(ValidateField("distance"));
			made.AddRange(ValidateField("animationTarget"));
			made.AddRange(ValidateField("walkParameterName"));
			return made;
		}
	}
}
