using System.IO;
using UnityEngine;

namespace EldeVia.AssetBundles
{
    [CreateAssetMenu(fileName = "LocalBundleDownloader", menuName = "CAT/AssetBundles/Local Downloader", order = 1)]
    public class LocalAssetBundleDownloader : AssetBundleDownloader
    {
        public string basePath = "Assets/StreamingAssets";

        /// <summary>
        /// Loads synchronously from basePath joined with file, so the returned Deferred has already
        /// succeeded, or failed when the file could not be loaded.
        /// </summary>
        public override Deferred AcquireBundle(string file, uint crc)
        {
            AssetBundle bundle = AssetBundle.LoadFromFile(Path.Combine(this.basePath, file));
            if (bundle == null)
            {
                return Deferred.Fail(new System.Exception("Unable to load the bundle " + file));
            }
            return Deferred.Succeed(bundle);
        }
    }
}
