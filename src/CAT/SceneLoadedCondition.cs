/*
 * Succeeds when any scene currently held by the SceneManager has exactly the resolved name,
 * scanning the scenes by index and stopping at the first match; Validate reports an error for an
 * empty literal name.
 */
using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine.SceneManagement;
using UnityEngine;

namespace EldeVia.CAT
{
	[CATegory("Condition/Scenes"),
	 CATDescription(
		 "Checks if the named scene is currently loaded.",
		 "sceneName: the name of the scene to check.")]
	public class SceneLoadedCondition : CATCondition
	{
		[Tooltip("the name of the scene to check.")]
		public StringValue sceneName;

		protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
		{
			var compareScene = sceneName.GetValue(context);
			for (var i = 0; i < SceneManager.sceneCount; i++)
			{
				var scene = SceneManager.GetSceneAt(i);
				// Matching uses the scene's name, not its path, and is case-sensitive, so scenes
				// with the same name in different folders would either one match.
				if (scene.name == compareScene) return Deferred.Succeed(true);
			}
			return Deferred.Succeed(false);
		}

		public override List<ValidationResult> Validate()
		{
			var results = base.Validate();
			results.AddRange(ValidateField("sceneName"));
			if (!sceneName.IsReference && string.IsNullOrEmpty(sceneName.value))
			{
				results.Add(ValidationResult.Error(this, "sceneName", "Scene Name must not be empty."));
			}
			return results;
		}
	}
}
