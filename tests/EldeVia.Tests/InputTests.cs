/*
 * Checks that input triggers, conditions and actions react to the keys, buttons, axes, mouse
 * position and platform that the StandIn host is told to report, and that actions which set an
 * axis or button override the real input until they stop. Rig builds machines through
 * ConditionTriggerTests.Machine, places actions under named states, and attaches a TriggeredAction
 * with a LogAction to each trigger, so that every firing becomes a log line. Recorder collects
 * those lines while it is open, and the tests compare them in order after stepping frames.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using EldeVia.CAT;
using EldeVia.Name;
using Xunit;

namespace EldeVia.Tests
{
	/// <summary>
	/// What the scenes of the input, camera, physics and spatial tests hold: state machines laid out as a
	/// designer would (states, actions, triggers, conditions as children) and the lines their LogActions write.
	/// </summary>
	static class Rig
	{
		/// <summary>
		/// Finds the state by name among the machine's children, so the state must already have
		/// been passed to Machine.
		/// </summary>
		public static T Add<T>(StateMachine machine, string state, string name) where T : Component
		{
			return Scene.Child<T>(machine.transform.Find(state).gameObject, name);
		}

		public static LogAction Log(GameObject parent, string message)
		{
			// Returns the log so that a caller can rename it, as Asker does for its "no" line.
			LogAction log = Scene.Child<LogAction>(parent, "Log " + message);
			log.message.value = message;
			return log;
		}

		/// <summary>A TriggeredAction in the state that logs the message each time its trigger fires.</summary>
		public static T OnTrigger<T>(StateMachine machine, string state, string message) where T : CATrigger
		{
			// The log and the trigger are both children of the TriggeredAction, and the trigger
			// takes the message as its name.
			TriggeredAction when = Add<TriggeredAction>(machine, state, "When " + message);
			Log(when.gameObject, message);
			return Scene.Child<T>(when.gameObject, message);
		}

		/// <summary>A machine that, each time Answer enters its state Ask, logs "yes" or "no" for the condition
		/// and "yes:" with the names of the targets the condition passed on.</summary>
		public static T Asker<T>(string name, out StateMachine machine) where T : CATCondition
		{
			machine = ConditionTriggerTests.Machine(name, "Idle", "Ask");
			// The conditional's children, in order, are the condition, the "yes" log, PassedOn,
			// and the "no" log; the "no" line appears only when the condition fails.
			ConditionalAction conditional = Add<ConditionalAction>(machine, "Ask", "If");
			T condition = Scene.Child<T>(conditional.gameObject, "Condition");
			Log(conditional.gameObject, "yes");
			Scene.Child<PassedOn>(conditional.gameObject, "Passed on");
			Log(conditional.gameObject, "no").name = "Else log";
			return condition;
		}

		public static string Answer(StateMachine machine)
		{
			using (Recorder log = new Recorder())
			{
				// Entering Ask and stepping evaluates the condition once. Returning to Idle and
				// stepping again lets the next call enter Ask afresh.
				machine.ChangeState("Ask", new CATContext(machine.gameObject));
				StandIn.Step();
				machine.ChangeState("Idle", new CATContext(machine.gameObject));
				StandIn.Step();
				// Lines are joined with spaces, so "yes passed:" is the "yes" line followed by a
				// PassedOn line that names no targets.
				return string.Join(" ", log.Lines);
			}
		}

		/// <summary>Logs the names of the targets in its context.</summary>
		public class PassedOn : CATInstantAction
		{
			protected override void DoAction(CATContext context)
			{
				List<string> names = new List<string>();
				foreach (GameObject target in context.targets) names.Add(target.name);
				// With an empty target list this writes only "passed:".
				Debug.Log("passed:" + string.Join(",", names));
			}
		}
	}

	/// <summary>The log lines written while it is open.</summary>
	sealed class Recorder : IDisposable
	{
		public readonly List<string> Lines = new List<string>();

		/// <summary>
		/// Subscribes on construction and unsubscribes in Dispose, which is why the tests open it
		/// in using blocks.
		/// </summary>
		public Recorder() { Debug.logged += OnLog; }

		/// <summary>
		/// Trim removes the trailing space that LogAction writes, so the lines compare as plain
		/// messages.
		/// </summary>
		void OnLog(string message, string trace, LogType type) { Lines.Add(message.Trim()); }

		public void Dispose() { Debug.logged -= OnLog; }
	}

	public class InputTests
	{
		[Fact]
		public void KeysButtonsAxesAndMouseButtonsSetByTheHostFireTriggersAndAnswerConditions()
		{
			Scene.Start(typeof(NameService));
			StateMachine player = ConditionTriggerTests.Machine("Player", "Play");
			Rig.OnTrigger<KeyboardTrigger>(player, "Play", "space down").key.value = KeyCode.Space;
			KeyboardTrigger up = Rig.OnTrigger<KeyboardTrigger>(player, "Play", "space up");
			up.key.value = KeyCode.Space;
			up.direction.value = PressType.Up;
			Rig.OnTrigger<InputButtonTrigger>(player, "Play", "fire").buttonName.value = "Fire1";
			InputAxisTrigger right = Rig.OnTrigger<InputAxisTrigger>(player, "Play", "right");
			right.axisName.value = "Horizontal";
			right.comparisonType = ComparisonType.GreaterThan;
			right.comparison.value = 0.5f;
			Rig.OnTrigger<MouseButtonTrigger>(player, "Play", "click").button.value = 0;
			MouseButtonTrigger release = Rig.OnTrigger<MouseButtonTrigger>(player, "Play", "release");
			release.button.value = 0;
			release.direction.value = PressType.Up;
			StateMachine keys, mouse;
			Rig.Asker<KeyboardCondition>("Keys", out keys).key.value = KeyCode.LeftShift;
			Rig.Asker<MouseButtonCondition>("Mouse", out mouse).mouseButton.value = MouseButton.Right;

			using (Recorder log = new Recorder())
			{
				StandIn.Step();
				StandIn.SetKey(KeyCode.Space, true);
				// With space held for three frames, "space down" is logged once, not once per
				// frame.
				StandIn.RunFrames(3);
				Assert.Equal(new[] { "space down" }, log.Lines);
				StandIn.SetKey(KeyCode.Space, false);
				StandIn.SetButton("Fire1", true);
				// 0.2 is below the 0.5 threshold, so "right" does not fire yet. Releasing space
				// and pressing Fire1 in the same frame gives "space up" followed by "fire".
				StandIn.SetAxis("Horizontal", 0.2f);
				StandIn.Step();
				Assert.Equal(new[] { "space down", "space up", "fire" }, log.Lines);
				StandIn.SetAxis("Horizontal", 0.9f);
				StandIn.SetMouseButton(0, true);
				// At 0.9 the axis passes the threshold, and the left mouse button goes down,
				// giving "right" then "click".
				StandIn.Step();
				Assert.Equal(new[] { "space down", "space up", "fire", "right", "click" }, log.Lines);
				StandIn.SetMouseButton(0, false);
				StandIn.Step();
				// Only the last line is checked here; releasing button 0 gives "release".
				Assert.Equal("release", log.Lines[log.Lines.Count - 1]);
			}

			// Held keys and buttons answer the conditions (Down: held, Up: not held).
			Assert.Equal("no", Rig.Answer(keys));
			Assert.Equal("no", Rig.Answer(mouse));
			StandIn.SetKey(KeyCode.LeftShift, true);
			// Button 1 is the button that MouseButton.Right selects for the mouse condition.
			StandIn.SetMouseButton(1, true);
			StandIn.Step();
			Assert.Equal("yes passed:", Rig.Answer(keys));
			Assert.Equal("yes passed:", Rig.Answer(mouse));
		}

		[Fact]
		public void AnAxisTriggerOrEqualToFiresAtAndBeyondItsThreshold()
		{
			Scene.Start(typeof(NameService));
			StateMachine player = ConditionTriggerTests.Machine("Player", "Play");
			InputAxisTrigger high = Rig.OnTrigger<InputAxisTrigger>(player, "Play", "high");
			high.axisName.value = "Pitch";
			high.comparisonType = ComparisonType.GreaterThanOrEqualTo;
			high.comparison.value = 1f;
			InputAxisTrigger low = Rig.OnTrigger<InputAxisTrigger>(player, "Play", "low");
			low.axisName.value = "Pitch";
			low.comparisonType = ComparisonType.LessThanOrEqualTo;
			low.comparison.value = 0f;
			using (Recorder log = new Recorder())
			{
				// Trace: 0.5 meets neither; 1 meets >= 1 and gives "high"; 0 and -0.5 each meet <=
				// 0 and give "low" twice; 2 gives "high".
				foreach (float pitch in new[] { 0.5f, 1f, 0f, -0.5f, 2f })
				{
					StandIn.SetAxis("Pitch", pitch);
					StandIn.Step();
				}
				Assert.Equal(new[] { "high", "low", "low", "high" }, log.Lines);
			}
		}

		[Fact]
		public void AxisInputAndControllerEventActionsFireTheirInputEventsWithTheValue()
		{
			Scene.Start(typeof(NameService));
			StateMachine hero = ConditionTriggerTests.Machine("Hero", "Walk");
			AxisInputAction walk = Rig.Add<AxisInputAction>(hero, "Walk", "Walk axis");
			// The Owner target sends OnWalk to Hero itself, with the Vertical axis value as the
			// event data.
			walk.target = new CATarget(CATargetType.Owner);
			walk.inputAxisName.value = "Vertical";
			walk.inputType = InputEventType.OnWalk;
			StateMachine pad = ConditionTriggerTests.Machine("Pad", "Idle", "Jump");
			ControllerEventAction jump = Rig.Add<ControllerEventAction>(pad, "Jump", "Send jump");
			// The Named target reaches the machine called Hero from Pad, and the fixed value 0.7
			// becomes the event data.
			jump.target = new CATarget(CATargetType.Named, "Hero");
			jump.inputValue.value = 0.7f;
			jump.inputType = InputEventType.OnJump;
			List<string> heard = new List<string>();
			hero.Subscribe("OnWalk", e => heard.Add("walk " + e.data));
			hero.Subscribe("OnJump", e => heard.Add("jump " + e.data));

			StandIn.Step();
			StandIn.SetAxis("Vertical", 0.5f);
			StandIn.RunFrames(2);
			StandIn.SetAxis("Vertical", 0f);
			StandIn.RunFrames(2);
			// Entering Jump runs the ControllerEventAction on the next step, which adds "jump 0.7"
			// last.
			pad.ChangeState("Jump", new CATContext(pad.gameObject));
			StandIn.Step();
			// A walk axis speaks every frame while held and once when it comes back to 0.
			Assert.Equal(new[] { "walk 0.5", "walk 0.5", "walk 0", "jump 0.7" }, heard);
		}

		[Fact]
		public void SetInputAxisAndButtonActionsWinOverTheRealInputAndGiveItBackWhenStopped()
		{
			Scene.Start(typeof(NameService));
			StateMachine player = ConditionTriggerTests.Machine("Player", "Play");
			InputAxisTrigger up = Rig.OnTrigger<InputAxisTrigger>(player, "Play", "up");
			up.axisName.value = "Climb";
			up.comparisonType = ComparisonType.GreaterThan;
			up.comparison.value = 0.5f;
			Rig.OnTrigger<InputButtonTrigger>(player, "Play", "use down").buttonName.value = "Use";
			InputButtonTrigger released = Rig.OnTrigger<InputButtonTrigger>(player, "Play", "use up");
			released.buttonName.value = "Use";
			released.direction.value = PressType.Up;
			StateMachine tutorial = ConditionTriggerTests.Machine("Tutorial", "Wait", "Show", "Done");
			SetInputAxisAction climb = Rig.Add<SetInputAxisAction>(tutorial, "Show", "Climb");
			climb.axis.value = "Climb";
			climb.value.value = 1f;
			// Continuous keeps the Climb axis at 1 while Show is active, overriding the real value
			// of -1 set below.
			climb.continuous = true;
			SetInputButtonAction use = Rig.Add<SetInputButtonAction>(tutorial, "Show", "Use");
			use.button.value = "Use";
			use.state = InputButtonState.Down;
			// With revertOnStop, leaving Show releases Use, and the up trigger logs that as "use
			// up".
			use.revertOnStop = true;

			using (Recorder log = new Recorder())
			{
				// The real axis is -1, so "up" first appears only after the tutorial enters Show.
				StandIn.SetAxis("Climb", -1f);
				StandIn.RunFrames(2);
				tutorial.ChangeState("Show", new CATContext(tutorial.gameObject));
				StandIn.RunFrames(3);
				Assert.Equal(new[] { "up", "use down" }, log.Lines);
				tutorial.ChangeState("Done", new CATContext(tutorial.gameObject));
				StandIn.RunFrames(2);
				Assert.Equal(new[] { "up", "use down", "use up" }, log.Lines);
				// After Done the real axis is in charge again, so "up" fires again only once it is
				// set to 0.9.
				StandIn.SetAxis("Climb", 0.9f);
				StandIn.Step();
				Assert.Equal(new[] { "up", "use down", "use up", "up" }, log.Lines);
			}
		}

		[Fact]
		public void AButtonPressedAndThenReleasedByActionsFiresItsUpTrigger()
		{
			Scene.Start(typeof(NameService));
			StateMachine player = ConditionTriggerTests.Machine("Player", "Play");
			InputButtonTrigger released = Rig.OnTrigger<InputButtonTrigger>(player, "Play", "drop up");
			released.buttonName.value = "Drop";
			released.direction.value = PressType.Up;
			StateMachine tutorial = ConditionTriggerTests.Machine("Tutorial", "Wait", "Press", "Release");
			// Only the button is set here. The Up action in the Release state follows this press,
			// and that is what fires "drop up"; nothing else is logged because no down trigger
			// exists.
			Rig.Add<SetInputButtonAction>(tutorial, "Press", "Drop").button.value = "Drop";
			SetInputButtonAction release = Rig.Add<SetInputButtonAction>(tutorial, "Release", "Drop");
			release.button.value = "Drop";
			release.state = InputButtonState.Up;

			using (Recorder log = new Recorder())
			{
				StandIn.RunFrames(2);
				tutorial.ChangeState("Press", new CATContext(tutorial.gameObject));
				StandIn.RunFrames(2);
				tutorial.ChangeState("Release", new CATContext(tutorial.gameObject));
				StandIn.RunFrames(2);
				Assert.Equal(new[] { "drop up" }, log.Lines);
			}
		}

		[Fact]
		public void PlatformAndDeviceTypeConditionsAnswerForThePlatformTheHostSets()
		{
			Scene.Start(typeof(NameService));
			StateMachine platform, device;
			Rig.Asker<PlatformCondition>("Platform", out platform).platform = RuntimePlatform.Android;
			Rig.Asker<DeviceTypeCondition>("Device", out device).deviceType = DeviceType.Mobile;
			StandIn.Step();
			// The host's default platform is neither Android nor a mobile device, so both
			// conditions answer "no".
			Assert.Equal("no", Rig.Answer(platform));
			Assert.Equal("no", Rig.Answer(device));

			// No extra step is needed here, because Answer steps the host itself.
			StandIn.Platform = RuntimePlatform.Android;
			Assert.Equal("yes passed:", Rig.Answer(platform));
			Assert.Equal("yes passed:", Rig.Answer(device));
			// IPhonePlayer is not Android but still counts as a mobile device type.
			StandIn.Platform = RuntimePlatform.IPhonePlayer;
			Assert.Equal("no", Rig.Answer(platform));
			Assert.Equal("yes passed:", Rig.Answer(device));
		}

		/// <summary>
		/// Creates a GameObject with a RectTransform and an Image at a screen position. With a
		/// centre pivot it spans position ± size/2, so Pad covers 100 to 300 and Stick covers 175
		/// to 225 on each axis.
		/// </summary>
		static RectTransform Panel(string name, Vector2 position, Vector2 size, Vector2 pivot)
		{
			RectTransform rect = (RectTransform)new GameObject(name, typeof(RectTransform), typeof(Image)).transform;
			rect.position = position;
			rect.sizeDelta = size;
			rect.pivot = pivot;
			return rect;
		}

		[Fact]
		public void AVirtualJoystickDraggedOnScreenWinsOverTheRealAxisUntilLetGo()
		{
			Scene.Start(typeof(NameService));
			new GameObject("EventSystem").AddComponent<EventSystem>();
			Panel("Pad", new Vector2(200f, 200f), new Vector2(200f, 200f), new Vector2(0.5f, 0.5f));
			Panel("Stick", new Vector2(200f, 200f), new Vector2(50f, 50f), new Vector2(0.5f, 0.5f));
			StateMachine hud = ConditionTriggerTests.Machine("HUD", "Play");
			VirtualJoystickControllerAction pad = Rig.Add<VirtualJoystickControllerAction>(hud, "Play", "Joystick");
			// The joystick and the container are found by name, so these must match the panel
			// names above.
			pad.joystick = new CATarget(CATargetType.Named, "Stick");
			pad.container = new CATarget(CATargetType.Named, "Pad");
			pad.horizontalAxis.value = "JoyX";
			pad.verticalAxis.value = "JoyY";
			InputAxisTrigger right = Rig.OnTrigger<InputAxisTrigger>(hud, "Play", "right");
			right.axisName.value = "JoyX";
			right.comparisonType = ComparisonType.GreaterThan;
			right.comparison.value = 0.5f;
			InputAxisTrigger left = Rig.OnTrigger<InputAxisTrigger>(hud, "Play", "left");
			left.axisName.value = "JoyX";
			left.comparisonType = ComparisonType.LessThan;
			left.comparison.value = -0.5f;

			using (Recorder log = new Recorder())
			{
				StandIn.Step();
				// The real JoyX value of -1 fires "left" before any drag happens.
				StandIn.SetAxis("JoyX", -1f);
				StandIn.Step();
				// The press at 210 lands inside Stick, which spans 175 to 225.
				StandIn.SetMousePosition(new Vector3(210f, 200f, 0f));
				StandIn.SetMouseButton(0, true);
				StandIn.Step();
				// Dragging to 90 px right of Pad's centre, within its 100 px half-width, pushes
				// JoyX past 0.5 and fires "right".
				StandIn.SetMousePosition(new Vector3(290f, 200f, 0f));
				StandIn.RunFrames(2);
				// Letting go gives the axis back to the real value of -1, so "left" fires again.
				StandIn.SetMouseButton(0, false);
				StandIn.RunFrames(2);
				Assert.Equal(new[] { "left", "right", "left" }, log.Lines);
			}
		}
	}
}
