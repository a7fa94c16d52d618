/*
 * Rewrites the text each frame with the wallet's count of currently available free gifts.
 */
using aldetor.util;

using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
	public class FreeCrystalCountUI : MonoBehaviour
    {
        public LocalizableText Text;

		private void Update()
        {
            Text.SetText(WalletManager.Instance.GetFreeGiftAvailableCount());
		}
	}
}
