/*
 * Builds a UIService on a new Conductor, plus window prefabs that log when they stop, then opens
 * and closes them through actions. The tests cover where windows mount, which windows close which,
 * the open and closed conditions, and the screen-open trigger. Run takes the child action named
 * after its type, configures it, runs it and waits three frames before any assertion. Logs hooks
 * Debug.logged once through the static constructor and clears the shared list, so each test reads
 * only the lines written after it calls Logs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.Name;
using EldeVia.UI;
using Xunit;

namespace EldeVia.Tests
{
	public class UIScreenTests
	{
		/// <summary>The Conductor with a UIService whose canvas prefab has a mount point per window type.</summary>
		internal static UIService StartUI(params Resolution[] resolutions)
		{
			Conductor conductor = Scene.NewConductor();
			// Screen resolutions are replaced only when some are passed in.
			if (resolutions.Length > 0)
				StandIn.SetScreenResolutions(resolutions);
			Scene.AddService<NameService>(conductor);
			UIService ui = Scene.AddService<UIService>(conductor);
			GameObject canvas = new GameObject("MainCanvas", typeof(RectTransform), typeof(Canvas));
			// One child per UIWindowType name gives each window type its mount point, such as the
			// Panel and HUD children looked up later.
			foreach (string type in System.Enum.GetNames(typeof(UIWindowType)))
				new GameObject(type, typeof(RectTransform)).transform.SetParent(canvas.transform, false);
			StandIn.MakePrefab(canvas);
			ui.MainCanvas = canvas.GetComponent<Canvas>();
			// Fails the test if the Conductor has not started within the limit of 10.
			Assert.True(StandIn.RunUntil(() => conductor.Started, 10));
			return ui;
		}

		/// <summary>A window prefab that logs "name stopped" when it closes.</summary>
		static UIWindow Window(string name, UIWindowType type, System.Action<GameObject> build = null)
		{
			GameObject go = new GameObject(name, typeof(RectTransform));
			UIWindow window = go.AddComponent<UIWindow>();
			window.windowType = type;
			LogAction stop = Scene.Child<LogAction>(go, "Log stop");
			stop.message.value = name + " stopped";
			// Restricting the log to Stop makes it fire only when the window closes, which is how
			// the tests see which windows closed.
			stop.actionTypes = CATActionType.Stop;
			// Extra parts are added before the prefab is made, so every opened copy has them.
			if (build != null)
				build(go);
			StandIn.MakePrefab(go);
			return window;
		}

		static T Run<T>(GameObject owner, System.Action<T> set, CATContext context = null) where T : CATAction
		{
			T action = Scene.Child<T>(owner, typeof(T).Name);
			set(action);
			// Without a context, the owner's own is used; passing one lets scope values such as
			// who reach the opened window.
			action.Run(context ?? new CATContext(owner));
			// Three frames give opening and closing, with their start and stop actions, time to
			// finish before the caller asserts.
			StandIn.RunFrames(3);
			return action;
		}

		static bool Check(CATCondition condition)
		{
			// The check runs in the condition's own context with an empty target list, and its
			// result is cast to bool.
			return (bool)condition.Check(new CATContext(condition.gameObject), new List<GameObject>()).result;
		}

		static readonly List<string> logs = new List<string>();

		static UIScreenTests()
		{
			// Messages are trimmed, so comparisons ignore surrounding whitespace.
			Debug.logged += (msg, trace, type) => logs.Add(msg.Trim());
		}

		static List<string> Logs()
		{
			// Clearing here drops lines logged by earlier tests or setup.
			logs.Clear();
			return logs;
		}

		[Fact]
		public void OpeningAScreenMountsItRunsItsStartActionsInTheCallersContextAndAPanelClosesTheOthers()
		{
			UIService ui = StartUI();
			UIWindow hud = Window("Hud", UIWindowType.HUD);
			UIWindow help = Window("Help", UIWindowType.Dialog);
			UIWindow shop = Window("Shop", UIWindowType.Panel, go =>
			{
				SetUITextAction greet = Scene.Child<SetUITextAction>(go, "Greet");
				greet.target = new CATarget(CATargetType.Owner);
				greet.prefix.value = "Hello ";
				greet.body = ValueTests.Named<StringValue>(CATargetType.Local, "who");
				go.AddComponent<Text>();
			});
			GameObject caller = new GameObject("Caller");
			IsScreenOpenCondition isOpen = Scene.Child<IsScreenOpenCondition>(caller, "Shop open");
			isOpen.screenName.value = "Shop";
			IsScreenCloseCondition isClosed = Scene.Child<IsScreenCloseCondition>(caller, "Shop closed");
			isClosed.screenName.value = "Shop";
			ScreenOpenTrigger trigger = Scene.Child<ScreenOpenTrigger>(caller, "On shop");
			trigger.screenName.value = "Shop";
			List<int> fired = new List<int>();
			trigger.StartListening(new CATContext(caller), (t, state, targets) => fired.Add(targets.Count));
			List<string> logs = Logs();

			// Hud and Help are opened first so the Panel's effect on other windows can be seen.
			Run<OpenUIScreenAction>(caller, a => a.window = hud);
			Run<OpenUIScreenAction>(caller, a => a.window = help);
			// Shop has not been opened yet, so the closed condition holds.
			Assert.True(Check(isClosed));
			CATContext context = new CATContext(caller);
			// The value who in the caller's scope feeds Greet, so the window text becomes Hello
			// Ada.
			context.scope["who"] = new StringValue("Ada");
			Run<OpenUIScreenAction>(caller, a => a.window = shop, context);

			UIWindow open = ui.GetOpenUIElement("Shop");
			// Shop is a Panel, so it mounts under the canvas child named Panel.
			Assert.Same(ui.MainCanvas.transform.Find("Panel"), open.transform.parent);
			Assert.Equal("Hello Ada", open.GetComponent<Text>().text);
			Assert.True(Check(isOpen));
			Assert.False(Check(isClosed));
			// The trigger fired once on opening, with one target.
			Assert.Equal(new[] { 1 }, fired);
			// Opening the Panel closed and unmounted the HUD window while the Dialog stayed open,
			// so only Hud logged a stop.
			Assert.False(ui.IsUIElementOpen("Hud"));
			Assert.Null(ui.MainCanvas.transform.Find("HUD/Hud"));
			Assert.True(ui.IsUIElementOpen("Help"));
			Assert.Equal(new[] { "Hud stopped" }, logs);

			// a control inside the window closes it; the trigger fires again, with no targets
			Run<CloseThisUIScreenAction>(open.gameObject, a => { });
			Assert.False(Check(isOpen));
			Assert.Equal(new[] { 1, 0 }, fired);
			// Shop's stop follows Hud's, in the order the windows closed.
			Assert.Equal(new[] { "Hud stopped", "Shop stopped" }, logs);
		}

		[Fact]
		public void CloseActionsCloseTheirTargetsOrAllButDialogsAndTheHudAndOpenTheNextScreen()
		{
			UIService ui = StartUI();
			UIWindow hud = Window("Hud", UIWindowType.HUD);
			UIWindow help = Window("Help", UIWindowType.Dialog);
			UIWindow shop = Window("Shop", UIWindowType.Popup);
			UIWindow bag = Window("Bag", UIWindowType.Popup);
			GameObject caller = new GameObject("Caller");
			List<string> logs = Logs();
			// Hud, Help and the Shop popup are open before the swaps begin.
			foreach (UIWindow window in new[] { hud, help, shop })
				Run<OpenUIScreenAction>(caller, a => a.window = window);

			Run<OpenAndCloseUIAction>(caller, a => { a.windowToOpen = bag; a.windowToClose = new CATarget(CATargetType.Named, "Shop"); });
			Assert.True(ui.IsUIElementOpen("Bag"));
			Assert.False(ui.IsUIElementOpen("Shop"));
			Run<CloseAndOpenUIAction>(caller, a => { a.windowToOpen = shop; a.windowToClose = new CATarget(CATargetType.Named, "Bag"); });
			Assert.True(ui.IsUIElementOpen("Shop"));
			Assert.False(ui.IsUIElementOpen("Bag"));
			// Each swap logged one stop, Shop and then Bag, in the order the actions ran.
			Assert.Equal(new[] { "Shop stopped", "Bag stopped" }, logs);

			// A None target closes every open window except the Dialog and the HUD, so Shop closes
			// while Help and Hud stay.
			Run<CloseUIScreenAction>(caller, a => a.window = new CATarget(CATargetType.None));
			Assert.False(ui.IsUIElementOpen("Shop"));
			Assert.True(ui.IsUIElementOpen("Help"));
			Assert.True(ui.IsUIElementOpen("Hud"));
			// Naming Hud closes it even though the None close left it open.
			Run<CloseUIScreenAction>(caller, a => a.window = new CATarget(CATargetType.Named, "Hud"));
			Assert.False(ui.IsUIElementOpen("Hud"));
			Assert.Equal(new[] { "Shop stopped", "Bag stopped", "Shop stopped", "Hud stopped" }, logs);
		}

		[Fact]
		public void AScreenOpenTriggerFiresOnForAScreenOpenWhenItStartsOrOpeningAndOffWhenItCloses()
		{
			StartUI();
			UIWindow shop = Window("Shop", UIWindowType.Popup);
			GameObject caller = new GameObject("Caller");
			// Shop is already open before the trigger starts listening.
			Run<OpenUIScreenAction>(caller, a => a.window = shop);
			ScreenOpenTrigger trigger = Scene.Child<ScreenOpenTrigger>(caller, "On shop");
			trigger.screenName.value = "Shop";
			List<bool> fired = new List<bool>();
			// StartListening reports the current state at once, so fired gets true without any
			// open or close.
			trigger.StartListening(new CATContext(caller), (t, state, targets) => fired.Add(state));
			Assert.Equal(new[] { true }, fired);

			CATarget shopTarget = new CATarget(CATargetType.Named, "Shop");
			Run<CloseUIScreenAction>(caller, a => a.window = shopTarget);
			Run<OpenUIScreenAction>(caller, a => a.window = shop);
			Run<CloseUIScreenAction>(caller, a => a.window = shopTarget);
			// After that first true, each close reports false and each reopen reports true.
			Assert.Equal(new[] { true, false, true, false }, fired);
		}
	}
}
