/*
 * Tests spatial conditions and triggers against objects found by name through NameService. Thing
 * places a named object, Named builds a named target, and Aim points a CATargetPosition at a named
 * object. Rig.Asker builds a machine whose answer Rig.Answer returns as "no" or as "yes passed:"
 * followed by the names passed on. Rig.OnTrigger and Rig.Log tie triggers to log lines that a
 * Recorder collects. Each test answers once, moves objects, and answers again to see each
 * condition or trigger follow the change.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.Name;
using Xunit;

namespace EldeVia.Tests
{
	public class SpatialTests
	{
		static GameObject Thing(string name, Vector3 position)
		{
			GameObject go = new GameObject(name);
			go.transform.position = position;
			return go;
		}

		static CATarget Named(string name) { return new CATarget(CATargetType.Named, name); }

		/// <summary>Points a position field (set up as the serializer leaves it) at the named object.</summary>
		static void Aim(CATargetPosition position, string name)
		{
			position.type = CATargetType.Named;
			position.named = name;
		}

		[Fact]
		public void ProximityConeRaycastPositionAnd2DBoundsConditionsAnswerForWhatIsInRangeAndPassItOn()
		{
			// Layout: the guard at the origin, the coin 3 along z with a 3D sphere, the bat 3
			// along x with a 2D circle, the rock 20 along z, and a 4 by 4 2D zone at x = 100 with
			// the mouse 1 right and 1 up of its centre, inside it.
			Scene.Start(typeof(NameService));
			Thing("Guard", Vector3.zero);
			GameObject coin = Thing("Coin", new Vector3(0f, 0f, 3f));
			coin.AddComponent<SphereCollider>();
			GameObject bat = Thing("Bat", new Vector3(3f, 0f, 0f));
			bat.AddComponent<CircleCollider2D>();
			Thing("Rock", new Vector3(0f, 0f, 20f)).AddComponent<BoxCollider>();
			Thing("Zone", new Vector3(100f, 0f, 0f)).AddComponent<BoxCollider2D>().size = new Vector2(4f, 4f);
			GameObject mouse = Thing("Mouse", new Vector3(101f, 1f, 0f));
			StateMachine near, cone, ray, position, bounds;
			ProximityCondition proximity = Rig.Asker<ProximityCondition>("Near", out near);
			Aim(proximity.target, "Guard");
			proximity.radius.value = 5f;
			// With no collide target, proximity passes every collider within 5 of the guard, 3D
			// and 2D alike: the coin and bat at distance 3, not the rock at 20.
			proximity.collideTarget.type = CATargetType.None;
			WithinConeCondition sight = Rig.Asker<WithinConeCondition>("Cone", out cone);
			sight.target = Named("Guard");
			sight.maxDistance.value = 10f;
			// The coin straight along z at 3 is inside the 10 degree cone reaching 10, while the
			// bat, square to the side, is not.
			sight.angle.value = 10f;
			sight.collideTarget.type = CATargetType.None;
			RayCastCondition line = Rig.Asker<RayCastCondition>("Ray", out ray);
			line.source = Named("Guard");
			Aim(line.destination, "Rock");
			// The ray passes only when what it hits first is the rock, so the coin sitting on the
			// line makes it answer no.
			line.collideTarget = Named("Rock");
			PositionCondition close = Rig.Asker<PositionCondition>("Position", out position);
			close.target = Named("Coin");
			Aim(close.position, "Guard");
			// In range 5: the coin's distance from the guard is 3, so it passes.
			close.comparison = ComparisonType.InRange;
			close.range.value = 5f;
			Collider2DBoundsCondition inZone = Rig.Asker<Collider2DBoundsCondition>("Bounds", out bounds);
			inZone.target = Named("Mouse");
			inZone.colliders = Named("Zone");
			StandIn.Step();

			Assert.Equal("yes passed:Coin,Bat", Rig.Answer(near));
			Assert.Equal("yes passed:Coin", Rig.Answer(cone));
			// The coin stands between the guard and the rock.
			Assert.Equal("no", Rig.Answer(ray));
			Assert.Equal("yes passed:Coin", Rig.Answer(position));
			Assert.Equal("yes passed:Mouse", Rig.Answer(bounds));

			// After the moves, the coin at (2, 0, 8) is about 8.25 from the guard and about 14
			// degrees off the z axis, the bat is 30 away, and the mouse at x = 103 is 3 from the
			// zone centre, past the half width of 2. All answer no except the ray, which now
			// clears the coin and meets the rock.
			coin.transform.position = new Vector3(2f, 0f, 8f);
			bat.transform.position = new Vector3(30f, 0f, 0f);
			mouse.transform.position = new Vector3(103f, 0f, 0f);
			Assert.Equal("no", Rig.Answer(near));
			Assert.Equal("no", Rig.Answer(cone));
			Assert.Equal("yes passed:Rock", Rig.Answer(ray));
			Assert.Equal("no", Rig.Answer(position));
			Assert.Equal("no", Rig.Answer(bounds));

			// All sources must see a target: one archer sees both, the other is walled in.
			GameObject archers = new GameObject("Archers");
			Thing("Archer", new Vector3(0f, 50f, 0f)).transform.SetParent(archers.transform);
			Thing("Archer", new Vector3(20f, 50f, 0f)).transform.SetParent(archers.transform);
			GameObject targets = new GameObject("Targets");
			foreach (float x in new[] { 0f, 2f })
			{
				GameObject target = Thing("Target", new Vector3(x, 50f, 10f));
				target.AddComponent<SphereCollider>();
				target.transform.SetParent(targets.transform);
			}
			Thing("Wall", new Vector3(19f, 50f, 0.5f)).AddComponent<BoxCollider>();
			line.source = new CATarget(CATargetType.Named, "Archers") { path = "*" };
			Aim(line.destination, "Targets");
			line.destination.path = "*";
			line.collideTarget = new CATarget(CATargetType.Named, "Targets") { path = "*" };
			// Path "*" takes the children of Archers and Targets as sources and destinations. The
			// archer at x = 20 sends rays toward targets at x = 0 and 2, z = 10, which cross x =
			// 19 near z = 0.5, inside the wall. With All, that one blocked archer makes the answer
			// no.
			line.evaluationRequirement = EvaluationRequirement.All;
			Assert.Equal("no", Rig.Answer(ray));
		}

		[Fact]
		public void TagLayerVisibleAndEnabledConditionsAnswerForTheirTargets()
		{
			Scene.Start(typeof(NameService));
			// The camera at z = -10 faces +z by default, so the coin at the origin is in front of
			// it.
			Thing("Main Camera", new Vector3(0f, 0f, -10f)).AddComponent<Camera>();
			GameObject coin = Thing("Coin", Vector3.zero);
			coin.AddComponent<Renderer>();
			coin.tag = "Treasure";
			coin.layer = 8;
			StateMachine tagged, layered, seen, enabled;
			TagCondition tag = Rig.Asker<TagCondition>("Tag", out tagged);
			tag.target = Named("Coin");
			tag.tagValue.value = "Treasure";
			LayerCondition layer = Rig.Asker<LayerCondition>("Layer", out layered);
			layer.target = Named("Coin");
			// The mask 1 << 8 = 256 selects layer 8 only, the coin's; moving the coin to layer 0
			// drops it.
			layer.layers.value = 1 << 8;
			Rig.Asker<IsVisibleCondition>("Visible", out seen).target = Named("Coin");
			Rig.Asker<IsEnabledCondition>("Enabled", out enabled).target = Named("Coin");
			StandIn.Step();

			Assert.Equal("yes passed:Coin", Rig.Answer(tagged));
			Assert.Equal("yes passed:Coin", Rig.Answer(layered));
			Assert.Equal("yes passed:Coin", Rig.Answer(seen));
			Assert.Equal("yes passed:Coin", Rig.Answer(enabled));

			coin.tag = "Untagged";
			coin.layer = 0;
			coin.transform.position = new Vector3(0f, 0f, -20f);
			Assert.Equal("no", Rig.Answer(tagged));
			Assert.Equal("no", Rig.Answer(layered));
			// Behind the camera.
			Assert.Equal("no", Rig.Answer(seen));
			// Deactivating the coin makes the enabled check answer no.
			coin.SetActive(false);
			Assert.Equal("no", Rig.Answer(enabled));
		}

		[Fact]
		public void ProximityAndRaycastTriggersFireWhenSomethingComesAndWhenItLeaves()
		{
			Scene.Start(typeof(NameService));
			Thing("Guard", Vector3.zero);
			Thing("Post", new Vector3(0f, 0f, 10f));
			GameObject monster = Thing("Monster", new Vector3(20f, 0f, 0f));
			monster.AddComponent<BoxCollider>();
			// The monster starts 20 along x, outside both triggers. At (0, 0, 3) it is within
			// radius 5 and on the line from the guard to the post 10 along z, so near and seen
			// fire; moved back, the Else logs give gone and unseen.
			StateMachine guard = ConditionTriggerTests.Machine("Watch", "Watch");
			ProximityTrigger near = Rig.OnTrigger<ProximityTrigger>(guard, "Watch", "near");
			Aim(near.target, "Guard");
			near.radius.value = 5f;
			near.collideTarget.type = CATargetType.None;
			// The log added beside the trigger is renamed with "Else" before its name; the test
			// expects it to log when the monster leaves.
			Rig.Log(near.transform.parent.gameObject, "gone").name = "Else gone";
			RaycastTrigger sight = Rig.OnTrigger<RaycastTrigger>(guard, "Watch", "seen");
			Aim(sight.start, "Guard");
			Aim(sight.end, "Post");
			sight.collideTarget.type = CATargetType.None;
			Rig.Log(sight.transform.parent.gameObject, "unseen").name = "Else unseen";

			using (Recorder log = new Recorder())
			{
				StandIn.RunFrames(2);
				// Clearing after two frames drops anything logged while the triggers first ran
				// with nothing in range.
				log.Lines.Clear();
				monster.transform.position = new Vector3(0f, 0f, 3f);
				StandIn.RunFrames(2);
				Assert.Equal(new[] { "near", "seen" }, log.Lines);
				monster.transform.position = new Vector3(20f, 0f, 0f);
				StandIn.RunFrames(2);
				Assert.Equal(new[] { "near", "seen", "gone", "unseen" }, log.Lines);
			}
		}

		[Fact]
		public void AProximityTriggerForNewTargetsPassesOnEachArrivalButTheExcludedAndRaysMeet2DColliders()
		{
			Scene.Start(typeof(NameService));
			Thing("Guard", Vector3.zero);
			Thing("Post", new Vector3(0f, 10f, 0f));
			GameObject wolf = Thing("Wolf", new Vector3(20f, 0f, 0f));
			wolf.AddComponent<BoxCollider>();
			GameObject dog = Thing("Dog", new Vector3(-20f, 0f, 0f));
			dog.AddComponent<BoxCollider>();
			GameObject bear = Thing("Bear", new Vector3(0f, -20f, 0f));
			bear.AddComponent<CircleCollider2D>();
			StateMachine guard = ConditionTriggerTests.Machine("Guard post", "Watch");
			TriggeredAction when = Rig.Add<TriggeredAction>(guard, "Watch", "When something comes");
			// Rig.PassedOn under the triggered action gives a "passed:" line for each target
			// handed on.
			Scene.Child<Rig.PassedOn>(when.gameObject, "Passed on");
			ProximityTrigger near = Scene.Child<ProximityTrigger>(when.gameObject, "Near");
			Aim(near.target, "Guard");
			near.radius.value = 5f;
			near.collideTarget.type = CATargetType.None;
			near.excludeTarget = Named("Dog");
			// Each new arrival is passed on: the wolf at x = 2, not the excluded dog, and the
			// bear, whose collider is 2D, at y = -2.
			near.triggerForNewTargets.value = true;
			StateMachine sight;
			RayCastCondition line = Rig.Asker<RayCastCondition>("Sight", out sight);
			line.source = Named("Guard");
			Aim(line.destination, "Post");
			line.collideTarget.type = CATargetType.None;

			using (Recorder log = new Recorder())
			{
				StandIn.RunFrames(2);
				wolf.transform.position = new Vector3(2f, 0f, 0f);
				StandIn.RunFrames(2);
				dog.transform.position = new Vector3(-2f, 0f, 0f);
				StandIn.RunFrames(2);
				bear.transform.position = new Vector3(0f, -2f, 0f);
				StandIn.RunFrames(2);
				Assert.Equal(new[] { "passed:Wolf", "passed:Bear" }, log.Lines);
			}
			// The sight ray runs from the guard to the post 10 up on y; with the bear at y = -2
			// nothing is hit, and at y = 5 the ray meets its 2D collider and passes it on.
			Assert.Equal("no", Rig.Answer(sight));
			bear.transform.position = new Vector3(0f, 5f, 0f);
			Assert.Equal("yes passed:Bear", Rig.Answer(sight));
		}
	}
}
