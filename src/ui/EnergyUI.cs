/*
 * Each frame, shows the whole amount of one energy type against its maximum, the fraction toward
 * the next unit as a progress bar, and, if a timer label is set, the seconds left until that unit.
 * A count of 3.25 with a 600-second regeneration time shows 3, a quarter-full bar and 450 s left.
 */
using System;
using aldetor.config;
using aldetor.util;
using aldetor.transaction;
using aldetor.transaction.db;
using UnityEngine;

namespace aldetor.ui
{
    public class EnergyUI : MonoBehaviour
    {
        public LocalizableText EnergyCount;
        public ProgressBar EnergyProgress;
        public InventoryEnergy.EnergyTypes EnergyType;
        public UnityEngine.UI.Text Timer;

        void Update()
        {
            EnergyConfig energyConfig = ItemManager.Instance.GetConfigByType(EnergyType);
            
            DateTime now = DateTime.UtcNow;
            float count = TransactionDBManager.Instance.Inventory.energy.GetEnergyCount(EnergyType, now);
            EnergyCount.SetText(Mathf.FloorToInt(count), energyConfig.Maximum);
            float progress = count - Mathf.FloorToInt(count);
            EnergyProgress.SetProgress(progress, 0, SplineEasing.Linear, null);
            // The bar shows only while that energy type is generating.
            EnergyProgress.gameObject.SetActive(TransactionDBManager.Instance.Inventory.energy.IsGenerating(EnergyType, now));

            if (Timer != null)
            {
                float timeLeft = energyConfig.RegenerationTime * (1f - progress);
                Timer.text = GameUtil.TimeSpanToShortCountdown(TimeSpan.FromSeconds(timeLeft));
            }
        }
    }
}
