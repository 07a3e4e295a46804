/*
 * Resolves a scene by build index, by name, or by "current", meaning the active scene's name. It
 * then starts an async unload and copies progress into loadProgress each frame until it finishes.
 * Validate checks a literal index against Build Settings, or a literal name against the file names
 * of the scenes listed there.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using EldeVia.CAT.Values;
using System.Collections;
using System.Collections.Generic;

namespace EldeVia.CAT
{
	[CATegory("Action/Scenes")]
	[CATDescription("Unloads a scene from scene name or build index. Using the scene name 'current' will unload the current scene.",
		"sceneNameOrIndex: The name or build index of the scene.",
		"allowActivation: Activate the scene as soon as it's ready?",
		"loadProgress: Value to store the progress of unloading.")]
	public class UnloadSceneAction : CATYieldAction
	{
		/// <summary>The name or build index of the scene.</summary>
		[Tooltip("The name or build index of the scene.")]public StringValue sceneNameOrIndex;

		/// <summary>Value to store the progress of loading in.</summary>
		[Tooltip("Value to store the progress of loading in.")] public ValueReference loadProgress;

		/// <summary>Activate the scene as soon as it's ready?</summary>
		[Tooltip("Activate the scene as soon as it's ready.")] public BoolValue allowActivation = new BoolValue(true);

		protected override IEnumerator DoAction(CATContext context)
		{
			AsyncOperation sync = null;
			string sceneName = sceneNameOrIndex.GetValue(context);
			// "current" becomes the active scene's name, so it takes the name path below rather
			// than the index path.
			if (sceneName == "current")
				sceneName = SceneManager.GetActiveScene().name;

			// A numeric string is treated as a build index, so "2" unloads index 2; any other
			// string is treated as a scene name.
			if (int.TryParse(sceneName, out int sceneIndex))
				sync = SceneManager.UnloadSceneAsync(sceneIndex);
			else
				sync = SceneManager.UnloadSceneAsync(sceneName);
			// A null operation means the unload did not start, so the coroutine logs the error and
			// ends.
			if (sync == null)
			{
				Debug.LogError("Could not unload scene: '" + sceneName + "'. Check the Validation to make sure the scene name or index is valid.", this.gameObject);
				yield break;
			}
			sync.allowSceneActivation = false; //disallow activation so we're not jumping to the scene immediately

			var wait = new WaitForEndOfFrame();
			while (!sync.isDone)
			{
				// Written every frame without a null check, so loadProgress is expected to be
				// assigned.
				loadProgress.SetValue(context, sync.progress);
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
			if (!sceneNameOrIndex.IsReference && int.TryParse(sceneNameOrIndex.value, out int sceneIndex))
			{
				string scene = SceneUtility.GetScenePathByBuildIndex(sceneIndex);
				if (string.IsNullOrEmpty(scene))
				{
					results.Add(ValidationResult.Error(this, "sceneNameOrIndex", "No scene exists at this build index. Check to make sure the scene is added in the Build Settings."));
				}
			} else if (!sceneNameOrIndex.IsReference)
			{
				bool foundSceneName = false;
				// Scans the scenes listed in Build Settings, comparing the literal name with each
				// scene's file name.
				for (int i = 1; i < SceneManager.sceneCountInBuildSettings; i++)
				{
					string scene = SceneUtility.GetScenePathByBuildIndex(i);
					int sceneNameStart = scene.LastIndexOf("/");
					// The text between the last "/" and the last "." is taken, so
					// "Assets/Scenes/Level1.unity" gives "Level1".
					string sceneName = scene.Substring(sceneNameStart + 1, scene.LastIndexOf(".") - sceneNameStart - 1);
					// A value containing "current" counts as found on the first scene checked,
					// since it resolves only at run time.
					if (sceneName == sceneNameOrIndex.value || sceneNameOrIndex.value.Contains("current"))
					{
						foundSceneName = true;
						break;
					}
				}
				if (!foundSceneName)
				{
					results.Add(ValidationResult.Error(this, "sceneNameOrIndex", "No scene exists by this name. Check to make sure the scene is added in the Build Settings."));
				}
			}
			return results;
		}
	}
}
