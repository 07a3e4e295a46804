/*
 * Four editor actions drive the asset bundle service: download a bundle, load a scene from an
 * already loaded bundle, unload one bundle, or unload all bundles. Each action looks up the
 * conductor and the service first, logs a warning and ends if either is missing, and then hands
 * its values on. The yield actions finish only when their download or scene load finishes. The
 * scene loader also streams load progress into a bound value on each frame.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.AssetBundles
{
	[CATegory("Action/AssetBundles")]
	[CATDescription("Load a specified asset bundle. The Action will complete when the bundle is loaded.", 
		"bundle: The asset bundle file name.",
		"crc: If non-zero and using a downloading system that supports it, a new version of the bundle will be downloaded if the crc has changed."
	)]
	public class LoadAssetBundleAction : CATYieldAction
	{
		[Tooltip("The asset bundle file name.")]
		public AssetBundleNameValue bundle;
		[Tooltip("If non-zero and using a downloading system that supports it, a new version of the bundle will be downloaded if the crc has changed.")]
		public IntegerValue crc;

		/// <summary>
		/// The coroutine yields the service's Deferred, so the action completes once the bundle is
		/// cached. If the same file is already downloading, it waits on the shared download.
		/// </summary>
		protected override IEnumerator DoAction(CATContext context)
		{
			Conductor cond = Conductor.GetConductor();
			if (cond == null) {
				Debug.LogWarning("A conductor is required to download bundles!");
				yield break;
			}

			IAssetBundleService svc = cond.GetLocalServiceByInterface<IAssetBundleService>();
			if (svc == null) {
				Debug.LogWarning("An AssetBundleService is required to download bundles!");
				yield break;
			}

			// The int crc is cast to uint, so a negative value wraps; for example, -1 becomes
			// 4294967295.
			yield return svc.DownloadBundle(bundle.GetValue(context), (uint)crc.GetValue(context));
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> result = base.Validate();

			result.AddRange(ValidateField("bundle"));
			result.AddRange(ValidateField("crc"));

			return result;
		}
	}

	[CATegory("Action/AssetBundles")]
	[CATegory("Action/AssetBundles")]
	[CATDescription("Load a specified asset bundle. The Action will complete when the bundle is loaded.",
		"bundle: The asset bundle file name.",
		"sceneNameOrIndex: The name of the scene or its index in the bundle.",
		"mode: How to load the scene.",
		"allowActivation: Activate the scene as soon as it's ready.",
		"loadProgress: Value to store the progress of loading in."
	)]
	public class LoadSceneFromAssetBundle : CATYieldAction
	{
		[Tooltip("The asset bundle file name.")]
		public AssetBundleNameValue bundle;
		[Tooltip("The name or build index of the scene.")]
		public StringValue sceneNameOrIndex;
		[Tooltip("How to load the scene.")]
		public LoadSceneMode mode;
		[Tooltip("Value to store the progress of loading in.")]
		public ValueReference loadProgress;

		[Tooltip("Activate the scene as soon as it's ready.")]
		public BoolValue allowActivation = new BoolValue(true);

		protected override IEnumerator DoAction(CATContext context)
		{
			Conductor cond = Conductor.GetConductor();
			if (cond == null) {
				Debug.LogWarning("A conductor is required to download bundles!");
				yield break;
			}

			IAssetBundleService svc = cond.GetLocalServiceByInterface<IAssetBundleService>();
			if (svc == null) {
				Debug.LogWarning("An AssetBundleService is required to download bundles!");
				yield break;
			}

			// The service indexes its dictionary directly, so the bundle must already have been
			// loaded or this throws.
			AssetBundle assetBundle = svc.GetBundle(bundle.GetValue(context));

			AsyncOperation sync = null;


			int sceneIndex = -1;
			string sceneName = sceneNameOrIndex.GetValue(context);


			// A value that parses as an integer is treated as an index into the bundle's scene
			// paths. For example, "1" with paths ["Assets/A.unity", "Assets/B.unity"] loads scene
			// "B". An index outside the array throws.
			if (int.TryParse(sceneName, out sceneIndex) == true)
			{
				string[] paths = assetBundle.GetAllScenePaths();
				string sceneNameFromPath = Path.GetFileNameWithoutExtension(paths[sceneIndex]);
				sync = SceneManager.LoadSceneAsync(sceneNameFromPath, mode);
			}
			else
			{
				// Any other text is passed to the scene manager unchanged as a scene name.
				sync = SceneManager.LoadSceneAsync(sceneName, mode);
			}

			if (sync == null) {
				Debug.LogError("Could not load scene: '" + sceneName + "'. Check the Validation to make sure the scene name or index is valid.", this.gameObject);
				yield break;
			}

			// Activation is held back first, then reassigned every frame from allowActivation, so
			// a bound false keeps the scene loaded but inactive. While activation is held, Unity
			// leaves progress at 0.9 and isDone stays false, so the loop keeps waiting.
			sync.allowSceneActivation = false;

			WaitForEndOfFrame wait = new WaitForEndOfFrame();

			while (sync.isDone == false) {
				if (sync != null && loadProgress != null)
				{
					// The raw progress, between 0 and 1, is written once per frame while loading.
					loadProgress.SetValue(context, sync.progress);
				}

				sync.allowSceneActivation = allowActivation.GetValue(context);

				yield return wait;
			}

			// Waits one further frame after the load reports done before the action completes.
			yield return null;
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> result = base.Validate();

			result.AddRange(ValidateField("bundle"));
			result.AddRange(ValidateField("sceneNameOrIndex"));
			result.AddRange(ValidateField("allowActivation"));
			result.AddRange(ValidateField("loadProgress"));

			return result;
		}
	}

	[CATegory("Action/AssetBundles")]
	[CATDescription("Remove and unload all loaded asset bundles.",
		"unloadAllLoadedObjects: When unloadAllLoadedObjects is false, compressed file data for assets inside the bundle will be unloaded, but any actual objects already loaded from this bundle will be kept intact."
	)]
	public class UnloadAllAssetBundlesAction : CATInstantAction
	{
		[Tooltip("When unloadAllLoadedObjects is false, compressed file data for assets inside the bundle will be unloaded, but any actual objects already loaded from this bundle will be kept intact.")]
		public BoolValue unloadAllLoadedObjects;

		/// <summary>
		/// Unloads every cached bundle through the service. The flag decides whether objects
		/// already loaded from the bundles are destroyed as well.
		/// </summary>
		protected override void DoAction(CATContext context)
		{
			Conductor cond = Conductor.GetConductor();
			if (cond == null) {
				Debug.LogWarning("A conductor is required to download bundles!");
				return;
			}

			IAssetBundleService svc = cond.GetLocalServiceByInterface<IAssetBundleService>();
			if (svc == null) {
				Debug.LogWarning("An AssetBundleService is required to download bundles!");
				return;
			}

			svc.UnloadAllBundles ( unloadAllLoadedObjects.GetValue(context));
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> result = base.Validate();

			result.AddRange(ValidateField("unloadAllLoadedObjects"));

			return result;
		}
	}

	[CATegory("Action/AssetBundles")]
	[CATDescription("Remove and unload the specified asset bundle.",
		"bundle: the file name of the bundle to unload.",
		"unloadAllLoadedObjects: When unloadAllLoadedObjects is false, compressed file data for assets inside the bundle will be unloaded, but any actual objects already loaded from this bundle will be kept intact."
	)]
	public class UnloadAssetBundlesAction : CATInstantAction
	{
		[Tooltip("the file name of the bundle to unload.")]
		public AssetBundleNameValue bundle;
		[Tooltip("When unloadAllLoadedObjects is false, compressed file data for assets inside the bundle will be unloaded, but any actual objects already loaded from this bundle will be kept intact.")]
		public BoolValue unloadAllLoadedObjects;

		protected override void DoAction(CATContext context)
		{
			Conductor cond = Conductor.GetConductor();
			if (cond == null) {
				Debug.LogWarning("A conductor is required to download bundles!");
				return;
			}

			IAssetBundleService svc = cond.GetLocalServiceByInterface<IAssetBundleService>();
			if (svc == null) {
				Debug.LogWarning("An AssetBundleService is required to download bundles!");
				return;
			}

			// The service returns false when the named bundle is not loaded; that result is
			// ignored, so unloading a missing bundle does nothing.
			svc.UnloadBundle (bundle.GetValue(context), unloadAllLoadedObjects.GetValue(context));
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> result = base.Validate();

			result.AddRange(ValidateField("bundle"));
			result.AddRange(ValidateField("unloadAllLoadedObjects"));

			return result;
		}
	}
}
