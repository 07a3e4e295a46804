/*
 * Downloads an asset bundle from baseURL in a coroutine run on the conductor and returns a
 * Deferred at once. The Deferred is later fired with the bundle, or with an Exception on error.
 * While the request runs, progress is reported to the asset bundle service once per frame.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace EldeVia.AssetBundles
{
    [CreateAssetMenu(fileName = "WebBundleDownloader", menuName = "CAT/AssetBundles/Web Downloader", order = 1)]
    public class WebAssetBundleDownloader : AssetBundleDownloader
    {
        public string baseURL;

        public override Deferred AcquireBundle(string file, uint crc)
        {
            Deferred deferred = new Deferred();

            Conductor conductor = Conductor.GetConductor();
            // These checks throw rather than fail the Deferred, so the caller gets the exception
            // directly.
            if (conductor == null)
            {
                throw new System.Exception("A conductor is required to download bundles!");
            }
            IAssetBundleService service = conductor.GetLocalServiceByInterface<IAssetBundleService>();
            if (service == null)
            {
                throw new System.Exception("An AssetBundleService is required to download bundles!");
            }

            conductor.StartCoroutine(this.DownloadBundle(file, crc, deferred, service));

            return deferred;
        }

        private IEnumerator DownloadBundle(string file, uint crc, Deferred dfrd, IAssetBundleService svc)
        {
            // The URL joins baseURL and file with "/", so "bundles" and "ui" give "bundles/ui";
            // crc is handed to Unity.
            UnityWebRequest req = UnityWebRequest.GetAssetBundle(this.baseURL + "/" + file, crc);
            req.SendWebRequest();
            while (!req.isDone)
            {
                yield return new WaitForEndOfFrame();
                svc.UpdateProgress(file, req.downloadProgress);
            }

            if (req.isNetworkError || req.isHttpError)
            {
                // An Exception, so the failure stays one through callbacks that hand the result on.
                dfrd.Errback(new System.Exception(req.error));
                yield break;
            }

            dfrd.Callback(DownloadHandlerAssetBundle.GetContent(req));
        }

    }
}
