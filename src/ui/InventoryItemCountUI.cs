/*
 * Keeps the LocalizableText on the same object showing how many items of one consumable type the
 * wallet holds, refreshed in Awake and every frame, coloured EnabledColor when the count is above
 * zero and DisabledColor otherwise.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
    /// <summary>
    /// RequireComponent ensures that GetComponent in Awake finds the text.
    /// </summary>
    [RequireComponent(typeof(LocalizableText))]
    public class InventoryItemCountUI : MonoBehaviour
    {
        private LocalizableText text;
        public WalletManager.ConsumableItemType Type;

        public Color EnabledColor;
        public Color DisabledColor;

        private void Awake()
        {
            this.text = this.GetComponent<LocalizableText>();
            this.updateText();
        }

        private void Update()
        {
            this.updateText();
        }

        private void updateText()
        {
            int count = WalletManager.Instance.GetItemCount(this.Type);
            this.text.SetText(count);
            if (count > 0)
            {
                this.text.color = this.EnabledColor;
            }
            else
            {
                this.text.color = this.DisabledColor;
            }
        }
    }
}
