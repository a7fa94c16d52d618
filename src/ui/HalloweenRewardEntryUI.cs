/*
 * Shows one reward milestone as reached once the token count is at least NeededTokens, switching
 * on the reached icon and glow and hiding the not-reached icon. With NeededTokens 50, a count of
 * 50 is reached and 49 is not; the label shows the threshold and localized description.
 */
using System;
using aldetor.config;
using aldetor.transaction;
using aldetor.transaction.db;
using aldetor.util;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace aldetor.ui
{
    public class HalloweenRewardEntryUI : MonoBehaviour
    {
        public GameObject NotReachedIcon;
        public GameObject ReachedIcon;
        public GameObject BackgroundGlow;

        public Text TokenCount;
        public Text Description;
    
        public void SetReward(EventReward _reward, int _tokenCount)
        {
            NotReachedIcon.SetActive(_reward.NeededTokens > _tokenCount);
            ReachedIcon.SetActive(_reward.NeededTokens <= _tokenCount);
            BackgroundGlow.SetActive(_reward.NeededTokens <= _tokenCount);

            TokenCount.text = _reward.NeededTokens.ToString();
            Description.text = _reward.Description.LocalizedText;
        }
    }
}
