/*
 * Abstract asset for fetching a named bundle, returning a Deferred.
 */
using UnityEngine;

namespace EldeVia.AssetBundles
{
    public abstract class AssetBundleDownloader : ScriptableObject
    {
		public abstract Deferred AcquireBundle (string file, uint crc);
    }
}
