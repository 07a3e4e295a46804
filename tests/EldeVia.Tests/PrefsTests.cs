/*
 * Tests that prefs set by actions reach PlayerPrefs.json only when SavePrefsAction runs, survive a
 * reset that keeps the data folder, and can be read back and deleted one at a time or all at once.
 * It also tests that SetPrefAction's validation reports its own problem and its value field's
 * problem. Options builds an object whose ValueHolder holds three named values. Run adds an action
 * as a child, lets a delegate set it up and runs it on the owner. HasPref checks a name with a new
 * condition on each call.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.Storage;
using Xunit;

namespace EldeVia.Tests
{
	public class PrefsTests
	{
		[Fact]
		public void PrefsSetByActionsAreReadBackAfterARestart()
		{
			Scene.Start(typeof(LocalStorageService));
			GameObject options = Options(0.75f, "Ann", 7);
			foreach (string name in new[] { "Volume", "PlayerName", "Level" })
				Run<SetPrefAction>(options, a => { a.prefName.value = "pref" + name; a.value.target.type = CATargetType.Owner; a.value.referenceName = name; });
			// Setting prefs alone writes no file, and only the save writes it.
			Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "PlayerPrefs.json")));
			Run<SavePrefsAction>(options, a => { });
			Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "PlayerPrefs.json")));

			// A restart that keeps the data folder.
			StandIn.Reset(keepData: true);
			Conductor conductor = new GameObject("Conductor").AddComponent<Conductor>();
			Scene.AddService<LocalStorageService>(conductor);
			Assert.True(StandIn.RunUntil(() => conductor.Started, 10));
			// The values start zeroed, so any value read back must come from the saved file.
			options = Options(0f, "", 0);
			foreach (string name in new[] { "Volume", "PlayerName", "Level" })
				Run<GetPrefAction>(options, a => { a.prefName.value = "pref" + name; a.storeIn.target.type = CATargetType.Owner; a.storeIn.referenceName = name; });
			Assert.Equal(0.75f, options.transform.Find("Volume").GetComponent<FloatValueComponent>().value);
			Assert.Equal("Ann", options.transform.Find("PlayerName").GetComponent<StringValueComponent>().value);
			Assert.Equal(7, options.transform.Find("Level").GetComponent<IntegerValueComponent>().value);

			Assert.True(HasPref(options, "prefLevel"));
			Run<DeletePrefAction>(options, a => a.prefName.value = "prefLevel");
			Assert.False(HasPref(options, "prefLevel"));
			Assert.True(HasPref(options, "prefVolume"));
			// DeletePrefsAction removes the remaining prefs in one call.
			Run<DeletePrefsAction>(options, a => { });
			Assert.False(HasPref(options, "prefVolume"));
			Assert.False(HasPref(options, "prefPlayerName"));
		}

		[Fact]
		public void APrefActionReportsAnUnsetNameAndItsFieldsOwnProblems()
		{
			StandIn.Reset();
			SetPrefAction set = new GameObject("Set").AddComponent<SetPrefAction>();
			// The target is set but referenceName is left unset, which produces the value field's
			// own problem checked below.
			set.value.target.type = CATargetType.Owner;
			List<ValidationResult> results = set.Validate();
			Assert.Contains(results, r => r.name == "prefName" && r.message == "No name is set, so this will not work.");
			// The value field's own problem reaches the action's results too.
			Assert.Contains(results, r => r.name == "value" && r.message == "Reference Name must be set.");
		}

		/// <summary>An options object whose ValueHolder holds Volume, PlayerName and Level.</summary>
		static GameObject Options(float volume, string playerName, int level)
		{
			GameObject go = new GameObject("Options");
			Scene.Child<FloatValueComponent>(go, "Volume").value = volume;
			Scene.Child<StringValueComponent>(go, "PlayerName").value = playerName;
			Scene.Child<IntegerValueComponent>(go, "Level").value = level;
			go.AddComponent<ValueHolder>();
			return go;
		}

		static void Run<T>(GameObject owner, System.Action<T> setUp) where T : CATAction
		{
			T action = Scene.Child<T>(owner, typeof(T).Name);
			setUp(action);
			action.Run(new CATContext(owner));
		}

		static bool HasPref(GameObject owner, string name)
		{
			HasPrefCondition has = Scene.Child<HasPrefCondition>(owner, "Has " + name);
			has.prefName.value = name;
			return (bool)has.Check(new CATContext(owner), new List<GameObject>()).result;
		}
	}
}
