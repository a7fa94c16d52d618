/*
 * Fills the panel for an event reward that includes a ship part. It loads the icon of the first
 * ship-part entry synchronously through the asset cache, shows it, and sets the reward's localized
 * description as text.
 */
using UnityEngine;
using UnityEngine.UI;
using aldetor.config;

namespace aldetor.ui
{
    public class HalloweenShipRewardUI : MonoBehaviour
    {
        public Image Image;
        public Text Text;

        public void SetShipPart(EventReward _reward)
        {
            for (int i=0; i<_reward.Rewards.Count; ++i)
            {
                if (_reward.Rewards[i].Type == EventRewardType.UnlockedShipPart)
                {
                    ShipPartConfig part = _reward.Rewards[i].ShipPart;
                    AssetCache.Instance.EnsureSync(part.PartIcon);
                    Image.sprite = AssetCache.Instance.GetObject<Sprite>(part.PartIcon);
                    break;
                }
            }
            // The text is set even when no ship-part entry exists; the sprite then keeps its
            // earlier value.
            Text.text = _reward.Description.LocalizedText;
        }
    }
}
