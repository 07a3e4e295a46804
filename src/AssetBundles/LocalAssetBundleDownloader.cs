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
        /// succeeded.
        /// </summary>
        public override Deferred AcquireBundle(string file, uint crc)
        {
            return Deferred.Succeed(AssetBundle.LoadFromFile(Path.Combine(this.basePath, file)));
        }
    }
}
