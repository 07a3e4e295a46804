/*
 * Tests the scene actions: LoadSceneAction by name, keyword and build index in single and additive
 * mode, UnloadSceneAction, SceneLoadedCondition, DontDestroyOnLoadAction with its singleton
 * option, MenuButtons, and the quit and web page actions. Most tests build a loader machine
 * through Loader. Its state runs a serial ActionList that first keeps the loader across loads,
 * then runs the scene actions that Load appends, each writing progress to the loader's "progress"
 * float. StandIn sets the build scene list and runs frames, and sceneLoaded handlers record the
 * order in which scenes arrive.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using Xunit;

namespace EldeVia.Tests
{
	public class SceneTests
	{
		/// <summary>A loader that keeps itself across loads and runs its scene actions in series.</summary>
		static StateMachine Loader(string name, out ActionList serial)
		{
			StateMachine loader = ValueTests.Machine(name, "Load");
			Scene.Child<FloatValueComponent>(loader.gameObject, "progress");
			loader.gameObject.AddComponent<ValueHolder>();
			serial = Scene.Child<ActionList>(Scene.Child<State>(loader.gameObject, "Load").gameObject, "Serial");
			// Serial running makes each action wait for the one before; the keep action is added
			// first, so the loader survives the first Single load and the later actions still run.
			serial.runType = RunType.serial;
			Scene.Child<DontDestroyOnLoadAction>(serial.gameObject, "Keep").target = new CATarget(CATargetType.Owner);
			return loader;
		}

		static void Load(ActionList serial, string sceneNameOrIndex, LoadSceneMode mode = LoadSceneMode.Single)
		{
			// Each call adds one more child to the serial list, so loads run in the order they are
			// added.
			LoadSceneAction load = Scene.Child<LoadSceneAction>(serial.gameObject, "Load " + sceneNameOrIndex);
			load.sceneNameOrIndex.value = sceneNameOrIndex;
			load.mode = mode;
			load.loadProgress = ValueActionTests.OwnerReference("progress");
		}

		[Fact]
		public void LoadSceneActionLoadsByNameNextPreviousCurrentAndIndexWritingItsProgress()
		{
			Scene.Start();
			StandIn.SetBuildScenes("Menu", "Day", "Night");
			List<string> loaded = new List<string>();
			SceneManager.sceneLoaded += (scene, mode) => loaded.Add(scene.name);
			ActionList serial;
			StateMachine loader = Loader("Loader", out serial);
			GameObject menuProp = new GameObject("Menu prop");
			// With the build order Menu 0, Day 1, Night 2: "Day" loads Day, "next" from Day is
			// Night, "previous" from Night is Day, "current" reloads Day, and "0" loads Menu,
			// matching the expected list.
			foreach (string scene in new[] { "Day", "next", "previous", "current", "0" })
				Load(serial, scene);

			StandIn.RunFrames(30);

			Assert.Equal(new[] { "Day", "Night", "Day", "Day", "Menu" }, loaded);
			Assert.Equal("Menu", SceneManager.GetActiveScene().name);
			// The prop made in the first scene is gone after the Single loads, while the kept
			// loader is not.
			Assert.True(menuProp == null);
			Assert.True(loader != null);
			// The last load wrote its progress while it ran, before the scene came in.
			Assert.InRange(loader.GetComponentInChildren<FloatValueComponent>().value, 0.4f, 0.9f);
		}

		[Fact]
		public void OnlyTheKeywordItselfIsAKeywordAndAnAdditiveLoadLeavesTheActiveScene()
		{
			Scene.Start();
			StandIn.SetBuildScenes("Day", "Night", "Undercurrent");
			List<string> loaded = new List<string>();
			SceneManager.sceneLoaded += (scene, mode) => loaded.Add(scene.name);
			ActionList serial;
			StateMachine loader = Loader("Loader", out serial);
			// "Undercurrent" contains "current" but is loaded as a scene name. "next" counts from
			// the active Day at index 0, giving Night, and the unload then leaves Day and Night
			// with Day still active.
			Load(serial, "Undercurrent", LoadSceneMode.Additive);
			Load(serial, "next", LoadSceneMode.Additive);
			Scene.Child<UnloadSceneAction>(serial.gameObject, "Unload").sceneNameOrIndex.value = "Undercurrent";

			StandIn.RunFrames(20);

			Assert.Equal(new[] { "Undercurrent", "Night" }, loaded);
			Assert.Equal(new[] { "Day", "Night" }, new[] { SceneManager.GetSceneAt(0).name, SceneManager.GetSceneAt(1).name });
			Assert.Equal("Day", SceneManager.GetActiveScene().name);
		}

		/// <summary>Under parent: if the condition holds, the owner goes to yes, else to no.</summary>
		internal static T If<T>(GameObject parent, string yes, string no) where T : CATCondition
		{
			ConditionalAction conditional = Scene.Child<ConditionalAction>(parent, "If");
			T condition = Scene.Child<T>(conditional.gameObject, typeof(T).Name);
			Scene.Child<ChangeStateAction>(conditional.gameObject, "Then").stateName.value = yes;
			Scene.Child<ChangeStateAction>(conditional.gameObject, "Else").stateName.value = no;
			return condition;
		}

		[Fact]
		public void AnAdditiveSceneIsLoadedThenUnloadedAndSceneLoadedConditionAnswers()
		{
			Scene.Start();
			StandIn.SetBuildScenes("Day", "Night");
			ActionList serial;
			StateMachine loader = Loader("Loader", out serial);
			// The path: Night loads additively, and the first If sends the loader to "Unload"
			// because Night is loaded. That state's serial list unloads Night, then the second If
			// finds it gone and moves to "Gone". A check that fails ends in "Missing".
			Load(serial, "Night", LoadSceneMode.Additive);
			If<SceneLoadedCondition>(serial.gameObject, "Unload", "Missing").sceneName.value = "Night";
			GameObject unload = Scene.Child<State>(loader.gameObject, "Unload").gameObject;
			Scene.Child<State>(loader.gameObject, "Missing");
			Scene.Child<State>(loader.gameObject, "Gone");
			ActionList then = Scene.Child<ActionList>(unload, "Serial");
			then.runType = RunType.serial;
			UnloadSceneAction drop = Scene.Child<UnloadSceneAction>(then.gameObject, "Unload Night");
			drop.sceneNameOrIndex.value = "Night";
			drop.loadProgress = ValueActionTests.OwnerReference("progress");
			If<SceneLoadedCondition>(then.gameObject, "Missing", "Gone").sceneName.value = "Night";
			GameObject dayProp = new GameObject("Day prop");

			// After 5 frames both scenes are present; 10 more carry the unload through to "Gone".
			StandIn.RunFrames(5);
			Assert.Equal(2, SceneManager.sceneCount);
			StandIn.RunFrames(10);

			Assert.Equal("Gone", loader.CurrentStateName);
			Assert.Equal(1, SceneManager.sceneCount);
			Assert.Equal("Day", SceneManager.GetActiveScene().name);
			// The Day prop survives because only the additive Night scene was unloaded.
			Assert.True(dayProp != null);
		}

		[Fact]
		public void DontDestroyOnLoadKeepsObjectsAndASingletonDestroysItsLaterNamesake()
		{
			Scene.Start();
			StandIn.SetBuildScenes("Day", "Night");
			GameObject[] music = new GameObject[2];
			for (int i = 0; i < 2; i++)
			{
				// Both players are named "Music" and each is stepped right after it is built, so
				// its Keep runs; with singleton on, the second is destroyed as a later namesake of
				// the first.
				StateMachine player = ValueTests.Machine("Music", "Play");
				DontDestroyOnLoadAction keep = Scene.Child<DontDestroyOnLoadAction>(Scene.Child<State>(player.gameObject, "Play").gameObject, "Keep");
				keep.target = new CATarget(CATargetType.Owner);
				keep.singleton.value = true;
				music[i] = player.gameObject;
				StandIn.Step();
			}
			Assert.True(music[1] == null);

			SceneManager.LoadScene("Night");
			StandIn.Step();

			Assert.True(music[0] != null);
			Assert.Equal("Night", SceneManager.GetActiveScene().name);

			// Kept already, it keeps itself again without being taken for its own namesake.
			music[0].GetComponentInChildren<DontDestroyOnLoadAction>().Run(new CATContext(music[0]));
			StandIn.Step();
			Assert.True(music[0] != null);
		}

		[Fact]
		public void MenuButtonsLoadTheFirstAndSecondSceneOfTheBuild()
		{
			Scene.Start();
			StandIn.SetBuildScenes("Day", "Night");
			new GameObject("Menu").AddComponent<MenuButtons>();
			StandIn.Step();

			StandIn.PressGUIButton("Night Scene");
			StandIn.RunFrames(2);
			Assert.Equal("Night", SceneManager.GetActiveScene().name);

			// A new MenuButtons is built in the Night scene to press the Day button from there.
			new GameObject("Menu").AddComponent<MenuButtons>();
			StandIn.Step();
			StandIn.PressGUIButton("Day Scene");
			StandIn.RunFrames(2);
			Assert.Equal("Day", SceneManager.GetActiveScene().name);
			Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
		}

		[Fact]
		public void QuitGameAndOpenWebPageActionsAskTheApplication()
		{
			Scene.Start();
			StateMachine credits = ValueTests.Machine("Credits", "Leave");
			GameObject leave = Scene.Child<State>(credits.gameObject, "Leave").gameObject;
			Scene.Child<OpenWebPageAction>(leave, "Site").url.value = "https://example.org/eldevia";
			Scene.Child<QuitGameAction>(leave, "Quit");
			// QuitRequested is false before the step, so the quit and the single opened URL both
			// come from the Leave state's actions, which run on that step.
			Assert.False(StandIn.QuitRequested);

			StandIn.Step();

			Assert.Equal(new[] { "https://example.org/eldevia" }, StandIn.OpenedUrls);
			Assert.True(StandIn.QuitRequested);
		}
	}
}
