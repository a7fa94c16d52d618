// Stand-in for Unity's DownloadHandlerAssetBundle: turns a successful download into an AssetBundle holding the bytes.
namespace UnityEngine.Networking
{
    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        private readonly string bundleUrl;
        private readonly Hash128 bundleHash;
        private readonly uint bundleCrc;
        private AssetBundle bundle;

        // The hash and CRC are kept but not checked: Unity's CRC covers the unpacked bundle
        // content, which cannot be read here, and there is no bundle cache.
        public DownloadHandlerAssetBundle(string url, Hash128 hash, uint crc)
        {
            bundleUrl = url;
            bundleHash = hash;
            bundleCrc = crc;
        }

        // Null until the request is done, and after a connection failure, a non-2xx status or an
        // empty body; otherwise the same bundle each time.
        public AssetBundle assetBundle
        {
            get
            {
                if (bundle == null)
                {
                    HttpResult reply = Reply;
                    if (reply != null && !reply.Failed && reply.StatusCode >= 200 && reply.StatusCode < 300 && reply.Body.Length > 0)
                    {
                        bundle = new AssetBundle(bundleUrl, reply.Body);
                    }
                }
                return bundle;
            }
        }
    }
}
