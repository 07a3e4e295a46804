/*
 * Tests how interaction types pick a target and how an InteractionManager runs, lists or hands off
 * its interactions. StartInteractions builds the Conductor with the needed services and returns
 * the configured "Use" type. Each test then places a player with Hero and interactable objects
 * with Thing and Offer, and steps frames so they register. It drives input with Press or a click
 * and checks which interaction ran by reading what it said through DialogueTests. Use must run
 * before the Conductor starts, and InteractiveObjectTests reuses Use, Offer and Press.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.Name;
using EldeVia.RPG.Interactions;
using EldeVia.RPG.InteractiveObjects;
using Xunit;

namespace EldeVia.Tests
{
	public class InteractionTests
	{
		/// <summary>The Conductor with names, audio and interactions; the service's "Use" type fires on
		/// the Interact button or a click on UseButton, for managers within 3 of the player.</summary>
		internal static InteractionType StartInteractions()
		{
			Conductor conductor = Scene.NewConductor();
			Scene.AddService<NameService>(conductor);
			Scene.AddService<EldeVia.Audio.AudioService>(conductor);
			// Use is applied to the service before the Conductor is waited on, so the type is in
			// place when the service begins.
			InteractionType use = Use(Scene.AddService<InteractionService>(conductor));
			// UseButton sits at screen point (100, 100), the point the first test clicks to fire
			// Use through its uiButtonTarget.
			UIConditionTriggerTests.Widget<Button>("UseButton", 100f, 100f);
			// UI clicks on UseButton are dispatched only when an EventSystem is in the scene.
			new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
			// The test fails here if the Conductor has not reported Started within the limit of
			// 10.
			Assert.True(StandIn.RunUntil(() => conductor.Started, 10));
			return use;
		}

		/// <summary>The service's "Use" type, added before the Conductor starts.</summary>
		internal static InteractionType Use(InteractionService service)
		{
			InteractionType use = Scene.Child<InteractionType>(service.gameObject, "Use");
			use.buttonName.value = "Interact";
			use.uiButtonTarget = new CATarget(CATargetType.Named, "UseButton");
			// With a radius of 3, the gate at x=8 is out of reach from the origin but only 1 away
			// once the hero stands at x=7.
			use.targetSelectionMethod = InteractionTargetSelectionMethod.ClosestWithinRadius3D;
			use.radius.value = 3f;
			return use;
		}

		internal static GameObject Hero(Vector3 at)
		{
			GameObject hero = new GameObject("Hero", typeof(StateMachine));
			// Selection measures distance from the object tagged Player.
			hero.tag = "Player";
			hero.transform.position = at;
			return hero;
		}

		/// <summary>An object with an InteractionManager and a collider, and an interaction of the type that says what.</summary>
		internal static InteractionManager Thing(string name, Vector3 at, InteractionType type, string what)
		{
			GameObject go = new GameObject(name, typeof(BoxCollider));
			go.transform.position = at;
			InteractionManager manager = go.AddComponent<InteractionManager>();
			Offer<Interaction>(manager, type, what);
			return manager;
		}

		internal static T Offer<T>(InteractionManager manager, InteractionType type, string what) where T : Interaction
		{
			// Each interaction is a child named after what it says, so several can hang under one
			// manager.
			T interaction = Scene.Child<T>(manager.gameObject, what);
			interaction.interactionType = type;
			// Say gives the interaction a word to record, which is how the tests tell which
			// interaction ran.
			DialogueTests.Say(interaction.gameObject, what);
			return interaction;
		}

		internal static void Press(string button)
		{
			// The button is held down for exactly one step and then released, so it reads as a
			// single press. The two extra frames let the chosen interaction finish before the
			// result is read.
			StandIn.SetButton(button, true);
			StandIn.Step();
			StandIn.SetButton(button, false);
			StandIn.RunFrames(2);
		}

		[Fact]
		public void AnInteractionTypePicksTheClosestManagerInRangeThatCanInteractOnItsButtonOrInput()
		{
			InteractionType use = StartInteractions();
			GameObject hero = Hero(Vector3.zero);
			Thing("Far lever", new Vector3(2f, 0f, 0f), use, "far lever");
			Thing("Near lever", new Vector3(1f, 0f, 0f), use, "near lever");
			// The broken lever at 0.5 is the closest to the hero. The condition added under its
			// interaction must keep it from being picked, because the first press expects the near
			// lever at 1, not the lever at 0.5 or the one at 2.
			Scene.Child<BoolValueCondition>(Thing("Broken lever", new Vector3(0.5f, 0f, 0f), use, "broken lever").transform.GetChild(0).gameObject, "Never")
				.targetValue = new BoolValue(false);
			Thing("Gate", new Vector3(8f, 0f, 0f), use, "gate");
			// Two frames let the new managers register before any input arrives.
			StandIn.RunFrames(2);

			Press("Interact");
			Assert.Equal("near lever", DialogueTests.Said());

			hero.transform.position = new Vector3(7f, 0f, 0f);
			// The click lands on UseButton, so Use fires with no keyboard button.
			UIConditionTriggerTests.Click(100f, 100f);
			StandIn.RunFrames(2);
			Assert.Equal("gate", DialogueTests.Said());

			hero.transform.position = new Vector3(20f, 0f, 0f);
			// The hero at x=20 is 12 from the gate, so nothing is in range. Resetting said to
			// "nothing" shows that this press runs no interaction at all.
			ValueHolder.Globals["said"].SetGenericValue(null, "nothing");
			Press("Interact");
			Assert.Equal("nothing", DialogueTests.Said());
		}

		[Fact]
		public void OneAvailableInteractionRunsAtOnceAndSeveralShowTheSelectionMenu()
		{
			InteractionType use = StartInteractions();
			InteractionService service = use.GetComponentInParent<InteractionService>();
			// Once a menu opens, the layout data bind in the menu's List adds one Row per
			// available interaction.
			GameObject menu = StandIn.NewPrefab("Menu");
			GameObject list = new GameObject("List", typeof(RectTransform), typeof(VerticalLayoutGroup));
			list.transform.SetParent(menu.transform, false);
			list.AddComponent<UIInteractionLayoutGroupDataBind>().listPrefab = StandIn.NewPrefab("Row");
			service.defaultInteractionSelectionPrefab = menu;
			InteractionType talk = Scene.Child<InteractionType>(new GameObject("Types"), "Talk");
			Hero(Vector3.zero);
			// The sign offers one interaction. The merchant offers three: trade under Use, and
			// chat and shop under Talk.
			InteractionManager sign = Thing("Sign", Vector3.one, use, "read");
			InteractionManager merchant = Thing("Merchant", Vector3.one, use, "trade");
			Offer<Interaction>(merchant, talk, "chat");
			OpenUIInteraction shop = Offer<OpenUIInteraction>(merchant, talk, "shop");
			shop.windowPrefab.value = StandIn.NewPrefab("ShopWindow");
			StandIn.RunFrames(2);

			// With a null type and a single interaction, Interact runs it at once.
			sign.Interact(new CATContext(sign.gameObject), null);
			Assert.Equal("read", DialogueTests.Said());

			bool closed = false;
			// With three interactions the menu opens instead. The callback sets closed once the
			// returned result completes.
			merchant.Interact(new CATContext(merchant.gameObject), null).AddCallback((r, a) => { closed = true; return r; });
			StandIn.RunFrames(3);
			Transform shown = merchant.transform.Find("Menu(Clone)/List");
			// GetComponentsInChildren includes the List's own Transform, so subtracting one counts
			// the rows: 3, one each for trade, chat and shop.
			Assert.Equal(3, shown.GetComponentsInChildren<Transform>().Length - 1);
			// Said still holds "read", so opening the menu ran no interaction.
			Assert.Equal("read", DialogueTests.Said());
			// Interacting again while the menu is open completes the first result, setting closed,
			// and leaves exactly one menu's data bind.
			merchant.Interact(new CATContext(merchant.gameObject), null);
			StandIn.RunFrames(3);
			Assert.True(closed);
			Assert.Single(merchant.GetComponentsInChildren<UIInteractionLayoutGroupDataBind>());

			HideInteractionSelectionWindowAction hide = Scene.Child<HideInteractionSelectionWindowAction>(merchant.gameObject, "Close");
			hide.target = new CATarget(CATargetType.Owner);
			// The action targets its owner, the merchant, and a single Step is enough for the menu
			// clone to be gone.
			hide.Run(new CATContext(merchant.gameObject));
			StandIn.Step();
			Assert.True(closed);
			Assert.Null(merchant.transform.Find("Menu(Clone)"));

			// Given Talk, the merchant is expected to run chat immediately, with no frame stepped.
			merchant.Interact(new CATContext(merchant.gameObject), talk);
			Assert.Equal("chat", DialogueTests.Said());
			// Calling the OpenUIInteraction directly instantiates its window prefab and still runs
			// its own say action.
			shop.Interact(new CATContext(merchant.gameObject));
			Assert.NotNull(GameObject.Find("ShopWindow(Clone)"));
			Assert.Equal("shop", DialogueTests.Said());
		}

		/// <summary>The player clicks the middle of the screen, seen by a camera 10 back.</summary>
		internal static void ClickCentre()
		{
			Camera camera = new GameObject("Camera").AddComponent<Camera>();
			camera.tag = "MainCamera";
			// A camera at z=-10 looks along +z by default, so a click at the screen centre aims
			// through the origin, where the Bard stands.
			camera.transform.position = new Vector3(0, 0, -10);
			UIConditionTriggerTests.Click(Screen.width / 2f, Screen.height / 2f);
			StandIn.Step();
		}

		[Fact]
		public void InteractionActionsAddEnableRemoveAndRunInteractionsThatTheConditionsAndTriggersSee()
		{
			InteractionType use = StartInteractions();
			InteractionType talk = Scene.Child<InteractionType>(new GameObject("Types"), "Talk");
			// The hero is 2 units from the Bard, within Use's radius of 3.
			Hero(new Vector3(0, 0, -2));
			InteractionManager bard = Thing("Bard", Vector3.zero, use, "sing");
			bard.gameObject.AddComponent<StateMachine>();
			// With interactViaMouse off, the final click only reaches the Bard after
			// InteractableBehavior runs on it.
			bard.interactViaMouse.value = false;
			GameObject chat = StandIn.NewPrefab("Chat");
			Interaction chatting = chat.AddComponent<Interaction>();
			chatting.interactionType = talk;
			DialogueTests.Say(chat, "chat");
			// The two watchers start in a waiting state and move to "Seen" when the Bard gains a
			// Talk interaction or becomes interactable for Talk.
			StateMachine hasTalk = QuestTests.Watcher<HasInteractionTypeTrigger>(t => { t.target = new CATarget(CATargetType.Named, "Bard"); t.interactionType.value = talk; });
			StateMachine canTalk = QuestTests.Watcher<IsInteractableTrigger>(t => { t.target = new CATarget(CATargetType.Named, "Bard"); t.interactionType.value = talk; });
			GameObject director = new GameObject("Director");
			System.Func<InteractionType, bool> has = type => QuestTests.Passes<HasInteractionTypeCondition>(c => { c.target = new CATarget(CATargetType.Named, "Bard"); c.interactionType.value = type; });
			System.Func<bool> interactable = () => QuestTests.Passes<IsInteractableCondition>(c => c.target = new CATarget(CATargetType.Named, "Bard"));
			StandIn.RunFrames(2);
			Assert.False(has(talk));

			InteractiveObjectTests.Do<AddInteractionAction>("Bard", a => a.interactionValue.value = chatting, director);
			// The extra 0.6 seconds give both watchers time to notice the added interaction.
			StandIn.RunSeconds(0.6f);
			Assert.True(has(talk));
			Assert.Equal("Seen", hasTalk.CurrentStateName);
			Assert.Equal("Seen", canTalk.CurrentStateName);
			InteractiveObjectTests.Do<InteractAction>("Bard", a => a.interactionType.value = talk, director);
			Assert.Equal("chat", DialogueTests.Said());

			// With Use disabled on the Bard, the Interact that follows leaves "chat" in place, so
			// "sing" did not run. Because revertOnStop is set, mute.Stop later restores Use.
			EnableInteractionAction mute = InteractiveObjectTests.Do<EnableInteractionAction>("Bard", a => { a.interactionType.value = use; a.revertOnStop = true; }, director);
			InteractiveObjectTests.Do<InteractAction>("Bard", a => a.interactionType.value = use, director);
			Assert.Equal("chat", DialogueTests.Said());
			// The Well is 2.4 from the hero, farther than the Bard at 2, but the Bard's Use is
			// disabled, so the press picks the Well.
			Thing("Well", new Vector3(2.4f, 0, -2), use, "draw");
			StateMachine canUse = QuestTests.Watcher<IsInteractableTrigger>(t => { t.target = new CATarget(CATargetType.Named, "Bard"); t.interactionType.value = use; });
			StandIn.RunSeconds(0.6f);
			Assert.Equal("Waiting", canUse.CurrentStateName);
			Assert.False(QuestTests.Passes<IsInteractableCondition>(c => { c.target = new CATarget(CATargetType.Named, "Bard"); c.interactionType.value = use; }));
			Press("Interact");
			Assert.Equal("draw", DialogueTests.Said());
			// After Talk is removed and while Use is still muted, the Bard has nothing to offer,
			// so it is not interactable until mute is stopped.
			InteractiveObjectTests.Do<RemoveInteractionAction>("Bard", a => a.interactionType.value = talk, director);
			Assert.False(has(talk));
			Assert.False(interactable());
			mute.Stop();
			Assert.True(interactable());

			Scene.Child<InteractableBehavior>(director, "Clickable").target = new CATarget(CATargetType.Named, "Bard");
			director.GetComponentInChildren<InteractableBehavior>().Run(new CATContext(director));
			ClickCentre();
			Assert.Equal("sing", DialogueTests.Said());
		}
	}
}
