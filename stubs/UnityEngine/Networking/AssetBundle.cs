// Stand-in for Unity's AssetBundle: holds the downloaded bytes; nothing in them can be loaded without the engine.
namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private readonly byte[] data;

        internal AssetBundle(string url, byte[] bytes)
        {
            name = url;
            data = bytes;
        }

        // The downloaded file as it came (not a Unity member).
        internal byte[] Bytes
        {
            get { return data; }
        }

        // As Unity, the bundle object is gone afterwards (it compares equal to null).
        public void Unload(bool unloadAllLoadedObjects)
        {
            destroyed = true;
        }

        // The request completes at the start of the next frame with asset null: the bundle's
        // serialized objects cannot be rebuilt here.
        public AssetBundleRequest LoadAssetAsync(string name)
        {
            AssetBundleRequest request = new AssetBundleRequest();
            Engine.Schedule(request.Complete);
            return request;
        }
    }
}
