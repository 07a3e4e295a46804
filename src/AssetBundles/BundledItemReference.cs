/*
 * Serializable pointer to an asset inside a named bundle, with the crc used when downloading. It
 * offers three ways in: start or join the download, download and then load the asset, or load it
 * synchronously from a bundle that is already cached. Missing conductor or service gives a failed
 * Deferred or a logged null.
 */
using System;

using UnityEngine;

using EldeVia.CAT;

namespace EldeVia.AssetBundles
{
	[Serializable]
	public class BundledItemReference
	{
		public string assetBundleName;
		public string assetName;
		public uint crc;

		public Deferred DownloadBundle () {
			Conductor cond = Conductor.GetConductor();
			if (cond == null) {
				// Returns a Deferred that has already failed, so callers handle this like a failed
				// download.
				return Deferred.Fail(new Exception("A conductor is required!"));
			}

			IAssetBundleService svc = cond.GetLocalServiceByInterface<IAssetBundleService>();
			if (svc == null) {
				return Deferred.Fail(new Exception("An AssetBundleService is required!"));
			}

			return svc.DownloadBundle(assetBundleName, crc);
		}

		public Deferred DownloadAndLoad<T>()
			where T : UnityEngine.Object
		{
			Conductor cond = Conductor.GetConductor();
			if (cond == null) {
				return Deferred.Fail(new Exception("A conductor is required!"));
			}

			IAssetBundleService svc = cond.GetLocalServiceByInterface<IAssetBundleService>();
			if (svc == null) {
				return Deferred.Fail(new Exception("An AssetBundleService is required!"));
			}

			// The download's Deferred is shared by every request for the bundle, so this request
			// gets its own, handed the download's result; its callback loads the named asset from
			// the bundle, so its result becomes the asset.
			Deferred asset = new Deferred();
			svc.DownloadBundle(assetBundleName, crc).AddBoth((res, p) => { asset.Callback(res); return res; });
			return asset.AddCallback((res, p) => {

				AssetBundle bundle = res as AssetBundle;
				
				// Loads the asset of type T by name from the downloaded bundle.
				return bundle.LoadAsset<T>(assetName);
			});
		}

		/// <summary>
		/// Synchronous and never downloads; it returns null with a warning unless the bundle is
		/// already cached.
		/// </summary>
		public T Load<T>()
			where T : UnityEngine.Object
		{
			Conductor cond = Conductor.GetConductor();
			if (cond == null) {
				Debug.LogError("A conductor is required!");
				return null;
			}

			IAssetBundleService svc = cond.GetLocalServiceByInterface<IAssetBundleService>();
			if (svc == null) {
				Debug.LogError("An AssetBundleService is required!");
				return null;
			}

			if (svc.HaveBundle(assetBundleName) == false) {
				Debug.LogWarning("Bundle " + assetBundleName + " not downloaded.");
				return null;
			}

			AssetBundle bundle = svc.GetBundle(assetBundleName);
			return bundle.LoadAsset<T>(assetName);
		}
	}
}
