/*
 * Keeps each target character at least a set distance from each flee target. Run starts one DoFlee
 * coroutine per (fleer, threat) pair, and each one polls every 0.2 seconds while the action runs.
 * When the fleer is too close, it is sent to the point on the line from the threat through the
 * fleer at exactly that distance, and the walk animation parameter follows its speed. The
 * coroutines are not tracked; each one ends at its first check after IsRunning turns false.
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
	[CATDescription("Cause the target to run away from other characters.", new string[] {
		"target: The Character to flee.",
		"fleeTarget: The Character(s) to run away from.",
		"distance: The safe distance away from the fleeTarget.",
		"animationTarget: The object to animate.",
		"walkParameterName: The name of the parameter to set when walking.",
	})]
	public class FleeBehavior : CATAction
	{
		[Tooltip("The Character to flee.")]
		public CATarget target;
		[Tooltip("The Character(s) to run away from.")]
		public CATarget fleeTarget;
		[Tooltip("The safe distance away from the fleeTarget.")]
		public FloatValue distance;
		[Header("Animation")]
		[Tooltip("The target for animations.")]
		public CATarget animationTarget = new CATarget(CATargetType.None);
		[Tooltip("The name of the parameter to set when walking.")]
		public StringValue walkParameterName;

		public FleeBehavior()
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
				fleeTarget.WithTargets(context, (GameObject tobj) => {
					// Example: two fleers and three threats start six coroutines, and each one
					// writes its fleer's PathingManager destination on its own.
					StartCoroutine(DoFlee(obj, tobj, context));
				});
			});
			return made;
		}

		private IEnumerator DoFlee(GameObject attacker, GameObject target, CATContext context)
		{
			var pman = attacker.GetOrAddPathingManager();
			while (IsRunning)
			{
				float delay = 0.2f;
				var dist = (attacker.transform.position - target.transform.position).magnitude;
				var direction = (attacker.transform.position - target.transform.position).normalized;
				// Example: 4 units from the threat with distance 10 gives a destination 10 units
				// from the threat in the same direction, 6 units farther away. At 10 units or
				// more, no destination is set and the animator gets speed 0.
				if (dist < distance.GetValue(context))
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
			made.AddRange(ValidateField("fleeTarget"));
			made.AddRange(ValidateField("distance"));
			made.AddRange(ValidateField("animationTarget"));
			made.AddRange(ValidateField("walkParameterName"));
			return made;
		}
	}
}
