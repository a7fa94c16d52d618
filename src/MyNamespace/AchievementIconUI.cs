/*
 * Shows an achievement's sprite on an image by loading the config's sprite asset synchronously
 * through the asset cache, then assigning it.
 */
using UnityEngine;
using UnityEngine.UI;
using aldetor.config;

namespace MyNamespace
{
    public class AchievementIconUI : MonoBehaviour
    {
        public Image image;

        public void SetConfig(AchievementConfig _config)
        {
            aldetor.AssetCache.Instance.EnsureSync(_config.Sprite);
            image.sprite = aldetor.AssetCache.Instance.GetObject<Sprite>(_config.Sprite);
        }
    }
}
