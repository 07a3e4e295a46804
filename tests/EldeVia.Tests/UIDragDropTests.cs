/*
 * Simulates a pointer pressing, moving and releasing to check drag and drop from a bag onto a hand
 * widget. Item builds each draggable with a fits flag and a drag action that is already running.
 * The test gives the hand a drop trigger whose condition reads that flag from the dragged item. It
 * then replays one rejected drag and one accepted drag.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using Xunit;

namespace EldeVia.Tests
{
	public class UIDragDropTests
	{
		/// <summary>The player presses at from, drags through to and releases at its end, a frame each.</summary>
		static void Drag(Vector2 from, params Vector2[] to)
		{
			StandIn.SetMousePosition(from);
			StandIn.SetMouseButton(0, true);
			// A change takes effect only on a Step, so the press, each move and the release each
			// fall on their own frame.
			StandIn.Step();
			foreach (Vector2 point in to)
			{
				StandIn.SetMousePosition(point);
				StandIn.Step();
			}
			StandIn.SetMouseButton(0, false);
			StandIn.Step();
		}

		/// <summary>An item in the bag that the player can drag, holding whether it fits the slot.</summary>
		static GameObject Item(GameObject bag, string name, float x, bool fits)
		{
			// Widget places the item at (x, 100); the CanvasGroup is there because the test later
			// reads blocksRaycasts from it.
			GameObject item = UIConditionTriggerTests.Widget<CanvasGroup>(name, x, 100f).gameObject;
			// Passing true keeps the world position Widget gave, which is what the return-to-start
			// check compares against.
			item.transform.SetParent(bag.transform, true);
			Scene.Child<BoolValueComponent>(item, "fits").value = fits;
			item.AddComponent<ValueHolder>();
			DragAndDropAction drag = Scene.Child<DragAndDropAction>(item, "Drag");
			drag.target = new CATarget(CATargetType.Owner);
			// An item whose drop is rejected snaps back to where its drag began.
			drag.resetOnUnsuccessfulDrop.value = true;
			// Running the action now, with the item as owner, makes it ready before any drag
			// starts.
			drag.Run(new CATContext(item));
			return item;
		}

		[Fact]
		public void AnItemDroppedOnATargetWhoseConditionsPassMovesThereAndOtherwiseGoesBack()
		{
			UIScreenTests.StartUI();
			// Unity routes pointer events to UI objects only when an EventSystem exists.
			new GameObject("EventSystem").AddComponent<EventSystem>();
			GameObject bag = new GameObject("Bag", typeof(RectTransform));
			GameObject sword = Item(bag, "Sword", 100f, true), rock = Item(bag, "Rock", 250f, false);
			GameObject hand = UIConditionTriggerTests.Widget<RectTransform>("Hand", 400f, 100f).gameObject;
			DragAndDropTrigger onDrop = Scene.Child<DragAndDropTrigger>(hand, "On drop");
			onDrop.target = new CATarget(CATargetType.Owner);
			onDrop.setParentOnDrop.value = true;
			// The condition reads the bool named fits on the targeted object, the dragged item, so
			// Sword passes and Rock fails.
			Scene.Child<BoolValueCondition>(onDrop.gameObject, "Fits").targetValue = ValueTests.Named<BoolValue>(CATargetType.Targeted, "fits");
			List<string> dropped = new List<string>();
			// The callback records the name of the first target of each drop it is told about.
			onDrop.StartListening(new CATContext(hand), (t, state, targets) => dropped.Add(targets[0].name));
			IntegerValueComponent picked = Scene.Child<IntegerValueComponent>(bag, "picked");
			bag.AddComponent<ValueHolder>();
			ModifyIntegerValueAction pick = Scene.Child<ModifyIntegerValueAction>(sword.transform.Find("Drag").gameObject, "Pick");
			// Source and target are the same object, so naming Bag on it sets both; Pick adds 1 to
			// the picked integer held on Bag.
			pick.sourceValue = pick.targetValue = ValueTests.Named<IntegerValue>(CATargetType.Named, "picked");
			pick.targetValue.referenceTarget.named = "Bag";
			pick.modificationAmount.value = 1;
			// One frame lets the newly built objects start before the first drag.
			StandIn.Step();

			// Rock is pressed at its start (250, 100) and released over the hand at (410, 90); its
			// fits is false, so it returns to the bag at its start and nothing is recorded.
			Drag(new Vector2(250f, 100f), new Vector2(410f, 90f));
			Assert.Same(bag.transform, rock.transform.parent);
			Assert.Equal(new Vector3(250f, 100f, 0f), rock.transform.position);
			Assert.Empty(dropped);

			// Sword moves in steps from (100, 100) to (410, 90) and passes the condition, so it is
			// reparented to the hand and stays where it was released.
			Drag(new Vector2(100f, 100f), new Vector2(200f, 95f), new Vector2(300f, 90f), new Vector2(410f, 90f));
			Assert.Equal(1, picked.value);
			Assert.Same(hand.transform, sword.transform.parent);
			Assert.Equal(new Vector3(410f, 90f, 0f), sword.transform.position);
			Assert.Equal(new[] { "Sword" }, dropped);
			Assert.True(sword.GetComponent<CanvasGroup>().blocksRaycasts);
		}
	}
}
