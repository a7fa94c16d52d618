/*
 * Estimates what the player would achieve over a span of seconds, based on ship damage per second
 * and sector balancing data: sectors reached, enemies killed, credits, upgrade levels and bosses
 * ahead. Each estimate reads the current sector and ship state from manager singletons.
 */
using System;
using aldetor.balancing;

namespace aldetor
{
    public class ProgressUtil
    {
        /// <summary>
        /// Each pass charges the time to kill every enemy of one sector, so the sector in which
        /// time runs out still counts. Example: 100 s with sectors of 60 s each gives current+2.
        /// The result is capped at the highest sector plus 10.
        /// </summary>
        public static double GetSectorProgression(double _seconds)
        {
            double remainingSeconds = _seconds;
            int currentSector = GameProgressManager.Instance.CurrentSector;
            
            var playerDPS = GetPlayerDPS();
            
            while (remainingSeconds > 0)
            {
                int missionsInSector = SectorBalancing.Instance.GetEnemyCountForSector(currentSector);
                
                var totalMissionHealth = missionsInSector * SectorBalancing.Instance.GetEnemyHealth(currentSector);

                remainingSeconds -= (totalMissionHealth / playerDPS);

                currentSector++;
            }

            return Math.Min(currentSector, GameProgressManager.Instance.HighestSector + 10);
        }

        public static double GetBossesInNextSectors(double _sectors)
        {
            var currentSector = GameProgressManager.Instance.CurrentSector;
            var bosses = 0;
            // A fractional _sectors adds one sector: 2.5 checks current, current+1 and current+2.
            // The result is at least 1.
            for (var i = currentSector; i < currentSector+_sectors; ++i)
            {
                if (SectorBalancing.Instance.HasBoss(i))
                {
                    bosses++;
                }
            }

            if (bosses == 0) bosses = 1;
            
            return bosses;
        }

        public static double GetEnemyProgression(double _seconds)
        {
            int currentSector = GameProgressManager.Instance.CurrentSector;
            
            var playerDPS = GetPlayerDPS();
            
            var enemyHealth = SectorBalancing.Instance.GetEnemyHealth(currentSector);
            
            var killedEnemies = _seconds * playerDPS / enemyHealth;

            // Random.Range with ints excludes its maximum, so the cap is a new value in 5000..9999
            // on each call.
            return Math.Min(killedEnemies, UnityEngine.Random.Range(5000, 10000));
        }

        public static double GetCreditsProgression(double _seconds)
        {
            var killedEnemies = GetEnemyProgression(_seconds);
            return killedEnemies * SectorBalancing.Instance.GetEnemyCredits(GameProgressManager.Instance.CurrentSector);
        }

        public static double GetUpgradeProgression(double _seconds, ShipPropertyType _type)
        {
            var progress = WalletManager.Instance.Credits + GetCreditsProgression(_seconds);

            var level = ShipManager.Instance.GetLevel(_type);
            var config = PlayerShipConfigManager.Instance.GetPropertyConfigByType(_type);
            
            // Each pass buys the next level at its own cost, so the last level may be bought with
            // too few credits. The result is never below the current level plus 5.
            while (progress > 0)
            {
                level++;
                progress -= config.Cost.CalculateValue(level);
            }

            return Math.Max(level, ShipManager.Instance.GetLevel(_type) + 5);
        }

        public static double GetPlayerDPS()
        {
            var mgDps = ShipManager.Instance.GetShipPropertyValue(ShipPropertyType.MachineGun) * ShipManager.Instance.GetShipPropertyBoost(ShipPropertyType.MachineGun, true);
            var mDps = ShipManager.Instance.GetShipPropertyValue(ShipPropertyType.Missile) * ShipManager.Instance.GetShipPropertyBoost(ShipPropertyType.Missile, true);

            // Missile damage counts four times as much as machine-gun damage.
            var playerDPS = mgDps + mDps * 4;
            return playerDPS;
        }
    }
}
