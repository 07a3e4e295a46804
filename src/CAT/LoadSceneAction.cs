/*
 * Resolves a scene from a number, a name, or the keywords current, next and previous relative to
 * the active scene's build index. It then starts an async load. Each frame until the load
 * finishes, it writes progress into an optional value and reapplies the activation flag. Validate
 * reports an error for a literal numeric index that has no scene in Build Settings.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using EldeVia.CAT.Values;
using System.Collections;
using System.Collections.Generic;

namespace EldeVia.CAT
{
	[CATegory("Action/Scenes")]
	[CATDescription("Loads a scene from scene name or build index. Using the scene name 'current' will load the current scene. Using the scene name 'next' or 'previous' will load the next and previous scene by build index.",
		"sceneNameOrIndex: The name or build index of the scene.",
		"mode: How to load the scene.",
		"allowActivation: Activate the scene as soon as it's ready?",
		"loadProgress: Value to store the progress of loading in.")]
	public class LoadSceneAction : CATYieldAction
	{
		/// <summary>The name or build index of the scene.</summary>
		[Tooltip("The name or build index of the scene.")] public StringValue sceneNameOrIndex;

		/// <summary>How to load the scene.</summary>
		[Tooltip("How to load the scene.")] public LoadSceneMode mode;

		/// <summary>Activate the scene as soon as it's ready?</summary>
		[Tooltip("Activate the scene as soon as it's ready.")] public BoolValue allowActivation = new BoolValue(true);

		/// <summary>Value to store the progress of loading in.</summary>
		[Tooltip("Value to store the progress of loading in.")] public ValueReference loadProgress;

		protected override IEnumerator DoAction(CATContext context)
		{
			AsyncOperation sync = null;
			// -1 means that no keyword matched; each keyword sets this to a build index.
			int sceneIndex = -1;
			string sceneName = sceneNameOrIndex.GetValue(context);
			if (sceneName == "current")
				sceneIndex = SceneManager.GetActiveScene().buildIndex;
			else if (sceneName == "next")
				sceneIndex = SceneManager.GetActiveScene().buildIndex + 1;
			else if (sceneName == "previous")
				sceneIndex = SceneManager.GetActiveScene().buildIndex - 1;

			// When a keyword has set the index, the parse is skipped. For example, with active
			// index 2, "next" loads index 3. Otherwise a numeric string such as "4" loads index 4,
			// and anything else is loaded by name.
			if (sceneIndex > -1 || int.TryParse(sceneName, out sceneIndex))
				sync = SceneManager.LoadSceneAsync(sceneIndex, mode);
			else
				sync = SceneManager.LoadSceneAsync(sceneName, mode);
			if (sync == null)
			{
				Debug.LogError("Could not load scene: '" + sceneName + "'. Check the Validation to make sure the scene name or index is valid.", this.gameObject);
				yield break;
			}
			// While activation is held back, the operation does not finish, so isDone stays false
			// until the flag is set true below.
			sync.allowSceneActivation = false; //disallow activation so we're not jumping to the scene immediately

			var wait = new WaitForEndOfFrame();
			while (!sync.isDone)
			{
				if (sync != null && loadProgress != null)
					loadProgress.SetValue(context, sync.progress);
				// Read again every frame, so a referenced value can hold the finished load back
				// until it turns true.
				sync.allowSceneActivation = allowActivation.GetValue(context);
				yield return wait;
			}
			yield return null;
		}

		public override List<ValidationResult> Validate()
		{
			var results = base.Validate();
			results.AddRange(ValidateField("sceneNameOrIndex"));
			results.AddRange(ValidateField("allowActivation"));
			results.AddRange(ValidateField("loadProgress"));
			// Only a literal number can be checked here; names and referenced values are resolved
			// at run time.
			if (!sceneNameOrIndex.IsReference && int.TryParse(sceneNameOrIndex.value, out int sceneIndex))
			{
				string scene = SceneUtility.GetScenePathByBuildIndex(sceneIndex);
				if (string.IsNullOrEmpty(scene))
				{
					results.Add(ValidationResult.Error(this, "sceneNameOrIndex", "No scene exists at this build index. Check to make sure the scene is added in the Build Settings."));
				}
			}
			return results;
		}
	}
}
