/*
 * A service that caches loaded asset bundles by file name and merges concurrent requests for the
 * same file into one download. It delegates the actual fetch to the assigned downloader, and it
 * reports averaged download progress through "ProgressChanged" events. Initialize must run before
 * any other member, because it creates the dictionaries.
 */
using System.Collections.Generic;
using UnityEngine;

using EldeVia.CAT;

namespace EldeVia.AssetBundles
{
    [CATegory("Services")]
    public class AssetBundleService : ServiceBehaviour, IAssetBundleService
    {
		/// <summary>
		/// Performs the actual fetch. Its Deferred result is stored as the bundle when it is an
		/// AssetBundle.
		/// </summary>
		public AssetBundleDownloader bundleDownloader;

		private Dictionary<string, AssetBundle> bundles;
		private Dictionary<string, Deferred> downloadingBundles;
		/// <summary>
		/// Latest progress reported for each in-flight file, set only through UpdateProgress.
		/// </summary>
		private Dictionary<string, float> downloadProgress;

		public int TotalDownloadingBundles {
			get {
				return downloadingBundles.Count;
			}
		}

		/// <summary>
		/// The reported progress values are averaged over the number of in-flight downloads, and a
		/// download that has not reported yet counts as 0. For example, 0.4 plus one silent
		/// download gives 0.2. With nothing in flight the result is 1.
		/// </summary>
		public float TotalProgress {
			get {
				int count = TotalDownloadingBundles;
				if (count == 0) { return 1f; }
				float progress = 0f;
				foreach (float f in downloadProgress.Values) {
					progress += f;
				}

				return progress / count;
			}
		}

		public void Initialize(Conductor conductor)
		{
			bundles = new Dictionary<string, AssetBundle>();
			downloadingBundles = new Dictionary<string, Deferred>();
			downloadProgress = new Dictionary<string, float>();
		}

		public Deferred Stop()
		{
			return Deferred.Succeed(true);
		}

		public Deferred DownloadBundle (string filename, uint crc) {
			// A cached bundle is returned as an already succeeded Deferred, and the downloader is
			// not called again.
			if (bundles.ContainsKey(filename) == true) {
				return Deferred.Succeed(bundles[filename]);
			}

			// A second request during a download receives the same Deferred, not a new fetch.
			if (downloadingBundles.ContainsKey(filename) == true) {
				return downloadingBundles[filename];
			}

			Deferred def = bundleDownloader.AcquireBundle(filename, crc);
			downloadingBundles[filename] = def;

			// Only a bundle is stored under the file name. Loaded or failed, the download then
			// leaves the in-flight and progress totals, so a failed one can be asked again.
			def.AddBoth((res, p) => {
				AssetBundle bundle = res as AssetBundle;
				if (bundle != null) { bundles[filename] = bundle; }
				downloadingBundles.Remove(filename);
				downloadProgress.Remove(filename);
				return res;
			});

			return def;
		}

		public bool HaveBundle (string filename) {
			return bundles.ContainsKey(filename);
		}

		public AssetBundle GetBundle (string filename) {
			// Throws if the bundle is not cached; callers check HaveBundle first.
			return bundles[filename];
		}

		public bool UnloadBundle (string filename, bool unloadAllLoadedObjects = true) {
			if (HaveBundle(filename) == false) {
				return false;
			}

			bundles[filename].Unload (unloadAllLoadedObjects);
			return bundles.Remove(filename);
		}

		public void UnloadAllBundles (bool unloadAllLoadedObjects = true) {
			foreach (AssetBundle bundle in bundles.Values) {
				bundle.Unload(unloadAllLoadedObjects);
			}
			bundles.Clear();
		}

		/// <summary>
		/// Fires "ProgressChanged" with the recomputed total each time any file reports progress.
		/// </summary>
		public void UpdateProgress (string filename, float progress) {
			downloadProgress[filename] = progress;

			FireEvent("ProgressChanged", TotalProgress);
		}
    }
}
