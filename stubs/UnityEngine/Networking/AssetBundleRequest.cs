// Stand-in for Unity's AssetBundleRequest: an asynchronous load from an AssetBundle, which here always gives no asset.
namespace UnityEngine
{
    public class AssetBundleRequest : AsyncOperation
    {
        // Always null here (see AssetBundle.LoadAssetAsync).
        public Object asset
        {
            get { return null; }
        }
    }
}
