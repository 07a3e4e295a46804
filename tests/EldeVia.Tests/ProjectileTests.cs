/*
 * Tests projectile actions fired from an archer at two wolves: one arrow aimed between the
 * targets, one arrow per target, and a MIRV that splits in flight. The child ChangeStateAction
 * moves the board to "Hit" only after every arrow has arrived. Arrows finds the spawned arrows by
 * their clone name.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.RPG.Abilities;
using Xunit;

namespace EldeVia.Tests
{
	public class ProjectileTests
	{
		static List<Transform> Arrows()
		{
			return new List<Transform>(System.Array.FindAll(Object.FindObjectsOfType<Transform>(), t => t.name == "Arrow(Clone)"));
		}

		/// <summary>
		/// An archer at (10,0,0) shoots at two wolves at (10,0,10) and (20,0,10); when the arrows
		/// have arrived its child action sends the scoreboard to "Hit".
		/// </summary>
		static ProjectileAction Shoot(ProjectileType type, MovementType movement, float durationOrSpeed, out StateMachine board)
		{
			CombatTests.Start();
			GameObject archer = new GameObject("Archer");
			archer.transform.position = new Vector3(10, 0, 0);
			// Both wolves are named "Wolf", so the Named end target takes both of them.
			CombatTests.Fighter("Wolf", 20).transform.position = new Vector3(10, 0, 10);
			CombatTests.Fighter("Wolf", 20).transform.position = new Vector3(20, 0, 10);
			board = ConditionTriggerTests.Machine("Board", "Wait", "Hit");
			ProjectileAction shoot = Scene.Child<ProjectileAction>(archer, "Shoot");
			shoot.projectileType = type;
			shoot.movementType = movement;
			shoot.durationOrSpeed = new FloatValue(durationOrSpeed);
			shoot.start = new CATargetPosition { type = CATargetType.Owner };
			shoot.end = new CATargetPosition { type = CATargetType.Named, named = "Wolf" };
			shoot.projectile.value = StandIn.NewPrefab("Arrow");
			ChangeStateAction hit = Scene.Child<ChangeStateAction>(shoot.gameObject, "Score");
			hit.target = new CATarget(CATargetType.Named, "Board");
			hit.stateName.value = "Hit";
			StandIn.RunFrames(3);
			shoot.Run(new CATContext(archer));
			return shoot;
		}

		[Fact]
		public void ASingleProjectileFliesToTheMiddleOfItsTargetsOverItsDuration()
		{
			StateMachine board;
			Shoot(ProjectileType.Single, MovementType.Duration, 1f, out board);
			StandIn.RunSeconds(0.5f);
			// The middle of (10,0,10) and (20,0,10) is (15,0,10). Halfway from (10,0,0) at 0.5 s
			// of a 1 s flight is (12.5,0,5).
			Assert.True((Arrows()[0].position - new Vector3(12.5f, 0, 5)).magnitude < 0.3f);
			Assert.Equal("Wait", board.CurrentStateName);
			StandIn.RunSeconds(0.6f);
			Assert.Empty(Arrows());
			Assert.Equal("Hit", board.CurrentStateName);
		}

		[Fact]
		public void MultipleProjectilesGoOneToEachTargetAtTheirSpeedAndAMirvSplitsAtTheMiddle()
		{
			StateMachine board;
			Shoot(ProjectileType.Multiple, MovementType.Speed, 10f, out board);
			StandIn.RunSeconds(0.5f);
			List<Transform> arrows = Arrows();
			Assert.Equal(2, arrows.Count);
			// Both left the archer at 10 units a second.
			Assert.True(System.Math.Abs((arrows[0].position - new Vector3(10, 0, 0)).magnitude - 5f) < 0.3f);
			StandIn.RunSeconds(0.6f);
			// The near wolf is 10 units away and is reached at 1 s, while the far one is about
			// 14.1 away and is reached at about 1.41 s. So one arrow remains at 1.1 s, and both
			// are gone by 1.6 s.
			Assert.Single(Arrows());
			Assert.Equal("Wait", board.CurrentStateName);
			StandIn.RunSeconds(0.5f);
			Assert.Empty(Arrows());
			Assert.Equal("Hit", board.CurrentStateName);

			Shoot(ProjectileType.MIRV, MovementType.Duration, 0.5f, out board);
			StandIn.RunSeconds(0.3f);
			// With a duration of 0.5, one arrow is in flight at 0.3 s, and by 0.6 s it has split
			// into two.
			Assert.Single(Arrows());
			StandIn.RunSeconds(0.3f);
			Assert.Equal(2, Arrows().Count);
			StandIn.RunSeconds(0.6f);
			Assert.Empty(Arrows());
			Assert.Equal("Hit", board.CurrentStateName);
		}
	}
}
