/*
 * Checks the CAT rendering actions against the lights, renderers and UI widgets they name. Each
 * action is added as a child of a state built by ConditionTriggerTests.Machine, and most tests
 * start a Conductor with a NameService. Fields that live on the concrete action type are set
 * through reflection. After a few frames the test presses the machine into a state and checks the
 * target at once. Leaving the state checks revert, and StandIn.RunSeconds checks values partway
 * through timed fades and texture moves. The last test covers top-down sorting and the
 * camera-facing billboard.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;
using EldeVia.CAT;
using EldeVia.Name;
using Xunit;

namespace EldeVia.Tests
{
	public class RenderingTests
	{
		/// <summary>
		/// Adds T on a new child of the state, named after the type. It then sets target and
		/// revertOnStop by reflection, because the constraint only promises a Component. GetField
		/// returns null when T has no public field of that exact name, so SetValue then fails.
		/// </summary>
		static T On<T>(GameObject state, string targetName) where T : Component
		{
			T component = Scene.Child<T>(state, typeof(T).Name);
			typeof(T).GetField("target").SetValue(component, new CATarget(CATargetType.Named, targetName));
			// With revertOnStop on, each action puts back what it changed when the state is left,
			// which the Dark step relies on.
			typeof(T).GetField("revertOnStop").SetValue(component, true);
			return component;
		}

		[Fact]
		public void LightActionsSetTheLightAndRevertWhenTheStateIsLeft()
		{
			Scene.Start(typeof(NameService));
			// The Dark step expects the lamp back at range 10, intensity 1, spot angle 30 and type
			// Point, with no cookie or flare, so a new Light must start with exactly these.
			Light lamp = new GameObject("Lamp").AddComponent<Light>();
			Texture stripes = new Texture();
			Flare glare = new Flare();
			StateMachine show = ConditionTriggerTests.Machine("Show", "Idle", "Lit", "Dark");
			// The actions hang under the Lit state object, so they act only when Show enters Lit.
			GameObject lit = show.transform.Find("Lit").gameObject;
			On<SetLightRangeAction>(lit, "Lamp").range.value = 25f;
			On<SetLightIntensityAction>(lit, "Lamp").intensity.value = 3f;
			On<SetLightSpotAngleAction>(lit, "Lamp").spotAngle.value = 60f;
			On<SetLightTypeAction>(lit, "Lamp").lightType = LightType.Spot;
			On<SetLightCookieAction>(lit, "Lamp").cookie.value = stripes;
			On<SetLightFlareAction>(lit, "Lamp").flare = glare;
			StandIn.RunFrames(3);

			// The assertions follow Press directly with no frames run, so the actions must apply
			// within the transition itself.
			ConditionTriggerTests.Press(show, "Lit", 1);
			Assert.Equal((25f, 3f, 60f, LightType.Spot), (lamp.range, lamp.intensity, lamp.spotAngle, lamp.type));
			// Cookie and flare are compared by reference: the lamp must hold the very objects
			// given to the actions.
			Assert.Same(stripes, lamp.cookie);
			Assert.Same(glare, lamp.flare);

			// Moving to Dark leaves Lit, and each action restores the value it found on the lamp.
			ConditionTriggerTests.Press(show, "Dark", 1);
			Assert.Equal((10f, 1f, 30f, LightType.Point), (lamp.range, lamp.intensity, lamp.spotAngle, lamp.type));
			Assert.Null(lamp.cookie);
			Assert.Null(lamp.flare);
		}

		/// <summary>
		/// Builds a colour action through On, then sets gradient, a 1 s duration, Loop mode with
		/// one loop and revertOnStop false by reflection. duration and loopCount are value objects
		/// already on the action, so only their value is set in place. With revert off, the colours
		/// stay at their end values.
		/// </summary>
		static T Fade<T>(GameObject state, string targetName, Gradient gradient) where T : CATAction
		{
			T fade = On<T>(state, targetName);
			typeof(T).GetField("gradient").SetValue(fade, gradient);
			((CAT.Values.FloatValue)typeof(T).GetField("duration").GetValue(fade)).value = 1f;
			// Loop with a count of one runs the gradient once over the duration. The sign's action
			// is switched to None afterwards to check that the unlooped path reaches the same
			// colours.
			typeof(T).GetField("mode").SetValue(fade, LoopMode.Loop);
			((CAT.Values.IntegerValue)typeof(T).GetField("loopCount").GetValue(fade)).value = 1;
			typeof(T).GetField("revertOnStop").SetValue(fade, false);
			return fade;
		}

		[Fact]
		public void ColourActionsRunTheirGradientOverTheDurationOnEachKindOfTarget()
		{
			Scene.Start(typeof(NameService));
			// Green falls from 1 at time 0 to 0 at time 1 while red stays 1, so green alone shows
			// how far a fade has got: at halfway it is 0.5.
			Gradient toRed = new Gradient();
			toRed.SetKeys(new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.red, 1f) },
				new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) });
			Light lamp = new GameObject("Lamp").AddComponent<Light>();
			SpriteRenderer sign = new GameObject("Sign").AddComponent<SpriteRenderer>();
			Image badge = new GameObject("Badge").AddComponent<Image>();
			Text label = new GameObject("Label").AddComponent<Text>();
			// The wall's colour is read from material.color, so it is given a material before the
			// fade runs.
			Renderer wall = new GameObject("Wall").AddComponent<Renderer>();
			wall.sharedMaterial = new Material();
			StateMachine show = ConditionTriggerTests.Machine("Show", "Idle", "Fade");
			GameObject fade = show.transform.Find("Fade").gameObject;
			Fade<SetLightColorAction>(fade, "Lamp", toRed);
			// Left without looping, the sign fades once.
			Fade<SetSpriteColorAction>(fade, "Sign", toRed).mode = LoopMode.None;
			Fade<SetImageColorAction>(fade, "Badge", toRed);
			Fade<SetTextColorAction>(fade, "Label", toRed);
			Fade<SetMaterialColorAction>(fade, "Wall", toRed);
			StandIn.RunFrames(3);

			ConditionTriggerTests.Press(show, "Fade", 1);
			// At 0.5 s of the 1 s duration, green should be near 0.5 on every target. The 0.4 to
			// 0.6 window allows for frame steps.
			StandIn.RunSeconds(0.5f);
			foreach (Color c in new[] { lamp.color, sign.color, badge.color, label.color, wall.material.color })
				Assert.InRange(c.g, 0.4f, 0.6f);
			// At 1.1 s in total every fade has passed its end, so green is near 0 and red is
			// exactly 1 on each target.
			StandIn.RunSeconds(0.6f);
			foreach (Color c in new[] { lamp.color, sign.color, badge.color, label.color, wall.material.color })
				Assert.True(c.g < 0.05f && c.r == 1f);
		}

		[Fact]
		public void MaterialSwapsBackAndTexturesMoveAndScaleOverTheirDuration()
		{
			Scene.Start(typeof(NameService));
			Material stone = new Material(), moss = new Material();
			Renderer wall = new GameObject("Wall").AddComponent<Renderer>();
			wall.sharedMaterial = stone;
			Renderer floor = new GameObject("Floor").AddComponent<Renderer>();
			floor.sharedMaterial = new Material();
			StateMachine show = ConditionTriggerTests.Machine("Show", "Idle", "Change", "Back");
			GameObject change = show.transform.Find("Change").gameObject;
			// SetMaterial keeps revertOnStop true from On, so leaving Change must bring the first
			// material back.
			On<SetMaterialAction>(change, "Wall").material.value = moss;
			MoveTextureAction move = On<MoveTextureAction>(change, "Floor");
			move.offset.value = new Vector2(1f, 0f);
			// A durationOrSpeed of 1 acts as a one-second duration here: at 0.5 s the offset x is
			// about half of 1.
			move.durationOrSpeed.value = 1f;
			// Move and scale keep their end values when the state is left, which the Back step
			// checks for the offset.
			move.revertOnStop = false;
			ScaleTextureAction scale = On<ScaleTextureAction>(change, "Floor");
			// The scale aims for (3, 3). At 0.5 s its x sits near 2, halfway from a starting scale
			// of 1.
			scale.offset.value = new Vector2(3f, 3f);
			scale.durationOrSpeed.value = 1f;
			scale.revertOnStop = false;
			StandIn.RunFrames(3);
			// The material is read before the press so the Back step can check that this same
			// object returns.
			Material before = wall.material;

			ConditionTriggerTests.Press(show, "Change", 1);
			// The material swap is immediate, unlike the texture changes.
			Assert.Same(moss, wall.material);
			StandIn.RunSeconds(0.5f);
			Assert.InRange(floor.material.mainTextureOffset.x, 0.4f, 0.6f);
			Assert.InRange(floor.material.mainTextureScale.x, 1.9f, 2.1f);
			StandIn.RunSeconds(0.6f);
			Assert.Equal(new Vector2(1f, 0f), floor.material.mainTextureOffset);
			Assert.Equal(new Vector2(3f, 3f), floor.material.mainTextureScale);

			// Leaving Change reverts only the material swap; the offset stays at its end value.
			ConditionTriggerTests.Press(show, "Back", 1);
			Assert.Same(before, wall.material);
			Assert.Equal(new Vector2(1f, 0f), floor.material.mainTextureOffset);
		}

		[Fact]
		public void ALoopedTextureMoveAndScaleTakeTheirDurationEachLoop()
		{
			Scene.Start(typeof(NameService));
			Renderer floor = new GameObject("Floor").AddComponent<Renderer>();
			floor.sharedMaterial = new Material();
			StateMachine show = ConditionTriggerTests.Machine("Show", "Idle", "Scroll");
			GameObject scroll = show.transform.Find("Scroll").gameObject;
			// Each action sits under its own LoopingAction with 3 loops, so the full one-second
			// move or scale is run again each loop.
			LoopingAction moves = Scene.Child<LoopingAction>(scroll, "Moves"), scales = Scene.Child<LoopingAction>(scroll, "Scales");
			moves.loops.value = scales.loops.value = 3;
			MoveTextureAction move = On<MoveTextureAction>(moves.gameObject, "Floor");
			move.offset.value = new Vector2(1f, 0f);
			move.durationOrSpeed.value = 1f;
			ScaleTextureAction scale = On<ScaleTextureAction>(scales.gameObject, "Floor");
			scale.offset.value = new Vector2(3f, 3f);
			scale.durationOrSpeed.value = 1f;
			StandIn.RunFrames(3);

			ConditionTriggerTests.Press(show, "Scroll", 1);
			// 2.5 s covers two whole loops and half of the third. Offset x near 0.5 and scale x
			// near 2 show that each loop restarts and takes the full second, rather than one
			// second being shared over all three loops.
			StandIn.RunSeconds(2.5f);
			Assert.InRange(floor.material.mainTextureOffset.x, 0.4f, 0.6f);
			Assert.InRange(floor.material.mainTextureScale.x, 1.9f, 2.1f);
		}

		[Fact]
		public void TopDownSortOrdersByHeightAndTheBillboardFacesTheCamera()
		{
			Scene.Start();
			GameObject low = new GameObject("Low");
			low.AddComponent<SpriteRenderer>();
			TopDownSortRenderer lowSort = low.AddComponent<TopDownSortRenderer>();
			// Low stands at height 0, so its sorting order is just the nudge, 5.
			lowSort.sortingNudge = 5;
			GameObject high = new GameObject("High");
			// High stands 2.5 up with no nudge. The expected -250 fits height × -100 (and 0 × -100
			// + 5 gives Low's 5), so higher objects get a lower order and are drawn behind.
			high.transform.position = new Vector3(0f, 2.5f, 0f);
			high.AddComponent<SortingGroup>();
			// The group sorter writes to the SortingGroup, while the renderer sorter writes to the
			// Renderer, as the two assertions show.
			high.AddComponent<TopDownSortGroup>();
			Camera camera = new GameObject("Main Camera").AddComponent<Camera>();
			// MainCamera is the tag Unity's Camera.main looks up.
			camera.tag = "MainCamera";
			camera.transform.rotation = Quaternion.Euler(30f, 45f, 0f);
			InGameUIBillboard label = new GameObject("Label").AddComponent<InGameUIBillboard>();

			// One step is enough for both sorters and the billboard to apply.
			StandIn.Step();

			Assert.Equal(5, low.GetComponent<Renderer>().sortingOrder);
			Assert.Equal(-250, high.GetComponent<SortingGroup>().sortingOrder);
			// The billboard's forward must match the camera's within 1e-4, so it points the same
			// way the camera looks.
			Assert.True((label.transform.forward - camera.transform.forward).magnitude < 1e-4f);
		}
	}
}
