/*
 * Service contract for fetching asset bundles by filename and CRC, tracking how many are
 * downloading and overall progress, looking bundles up, and unloading one or all of them,
 * optionally with their loaded objects.
 */
using UnityEngine;

using EldeVia.CAT;

namespace EldeVia.AssetBundles {
	public interface IAssetBundleService : IService {
		int TotalDownloadingBundles { get; }
		float TotalProgress { get; }

		Deferred DownloadBundle(string filename, uint crc);
		bool HaveBundle(string filename);

		AssetBundle GetBundle(string filename);
		bool UnloadBundle(string filename, bool unloadAllLoadedObjects = true);
		void UnloadAllBundles(bool unloadAllLoadedObjects = true);
		void UpdateProgress(string filename, float progress);
	}
}
