using System;
using System.Collections.Generic;
using aldetor.balancing;
using aldetor.config;
using aldetor.objectives;
using aldetor.util;
using UnityEngine;

namespace aldetor
{
    public class OfflineProgressionHelper
    {
        public enum BossFightResult
        {
            Won,
            Failed,
            New
        }

        public OfflineProgressionHelper()
        {
        }

        /// <summary>
        /// Calculates when the next boss will be.
        /// </summary>
        /// <param name="_seconds">The time in seconds needed to reach the next boss.</param>
        /// <param name="_skippedBossCount">Number of bosses we skip.</param>
        public static void GetNextBoss(out double _seconds, out int _skippedBossCount, out BossFightResult _lastBossResult)
        {
            // Estimates how long the ship needs to reach the next boss it cannot beat, and how
            // many known bosses it beats on the way, stopping at MaxSkipableBosses.
            double dps;
            double health;
            getShipStats(out dps, out health);
            
            int currentSector = GameProgressManager.Instance.CurrentSector;

           
            int skippedBossCount = 0;
            double timeToBoss = 0;
            _lastBossResult = BossFightResult.Failed;
            // max number of bosses to skip
            int maxBosses = GlobalConfig.Instance.OfflineProgression.MaxSkipableBosses;

            while(skippedBossCount < maxBosses)
            {
                if (!SectorBalancing.Instance.HasBoss(currentSector))
                {
                    int nextBoss = SectorBalancing.Instance.GetNextBossSector(currentSector);
                    // Zero or less means no later boss sector exists, so the loop stops with the
                    // last result still Failed.
                    if(nextBoss<=0)
                    {
                        break;
                    }

                    for (int s = currentSector; s <= nextBoss; ++s)
                    {
                        // The kill time comes from the starting sector for every sector in the
                        // range, not from each sector s. The range includes the boss sector
                        // itself.
                        double timeToKill = getTimeToKillEnemy(currentSector, dps);
                        timeToBoss += SectorBalancing.Instance.GetEnemyCountForSector(s) * timeToKill;
                    }

                    currentSector = nextBoss;
                }

                double timeNeeded;
                var bossResult = getBossFightResult(currentSector, dps, health, out timeNeeded);
                _lastBossResult = bossResult;

                if (bossResult == BossFightResult.Won)
                {
                    ++skippedBossCount;
                    timeToBoss += timeNeeded;
                    // After a won boss the next pass starts on the following sector, which is
                    // checked for its own boss first.
                    ++currentSector;
                }
                else
                {
                    break;
                }
            }

            _seconds = timeToBoss;
            _skippedBossCount = skippedBossCount;
        }

        /// <summary>
        /// Spends the offline seconds on enemies sector by sector, adding boosted credits and
        /// stepping past won bosses. It stops when time runs out, a boss is new or lost, or
        /// MaxSkipableBosses bosses are beaten.
        /// </summary>
        public static void CalculateProgression(double _seconds, out double _credits, out int _sector, out int _enemiesLeft, out List<int> _bosses)
        {
            double dps;
            double health;
            getShipStats(out dps, out health);                        
            int currentSector = GameProgressManager.Instance.CurrentSector;
            int enemiesLeft = GameProgressManager.Instance.LeftEnemiesInSector;
            
            double collectedCredits = 0;
            List<int> bossFights = new List<int>();

            // max number of bosses to skip
            int maxBosses = GlobalConfig.Instance.OfflineProgression.MaxSkipableBosses;

            while(_seconds > 0.0)
            {                
                double timeToKill=getTimeToKillEnemy(currentSector, dps);
                // enemy credits for current sector
                double enemyCredits = SectorBalancing.Instance.GetEnemyCredits(currentSector);
                double boostedCredits = BoostHelper.CalculateBoostedValue(enemyCredits, BoostQueryType.CreditsDrop);

                double secToKill=enemiesLeft * timeToKill;

                // enough time to kill the remaining enemies
                if (secToKill <= _seconds)
                {
                    collectedCredits += boostedCredits * enemiesLeft;
                    enemiesLeft = 0;
                    _seconds -= secToKill;
                }
                else // not enough time for all remaining enemies
                {
                    // Only whole kills count here. With 10 s left and 4 s per kill, 2 enemies die
                    // and 2 s are dropped.
                    float killCount= (float)(_seconds / timeToKill);
                    killCount = Mathf.Floor(killCount); // number of enemies

                    collectedCredits += boostedCredits * killCount;
                    enemiesLeft -= (int)killCount;
                    _seconds = 0;
                }
                
                // sector not cleared yet
                if (enemiesLeft > 0)
                {
                    break;
                }

                // BossFightResult
                if (SectorBalancing.Instance.HasBoss(currentSector))
                {
                    double timeNeeded;
                    var bossResult = getBossFightResult(currentSector, dps, health, out timeNeeded);

                    // we won the boss and may still skip more bosses
                    if (bossResult == BossFightResult.Won && bossFights.Count < maxBosses)
                    {          
                        // The boss reward is the boosted per-enemy credit times BossRewardFactor.
                        collectedCredits += boostedCredits * GlobalConfig.Instance.SectorConfig.BossRewardFactor;
                        bossFights.Add(currentSector);
                        
                        // move to next sector
                        ++currentSector;
                        enemiesLeft = SectorBalancing.Instance.GetEnemyCountForSector(currentSector);
                    }
                    else // boss lost or already killed max number of bosses
                    {
                        // _seconds may already be 0 here, so this often adds nothing; it can also
                        // add a fraction of an enemy.
                        double killCount = _seconds / timeToKill;
                        collectedCredits += boostedCredits * killCount;
                       
                        _seconds = 0;
                        break; // no credits for boss rewards
                    }
                }
                else
                {
                    ++currentSector;
                    enemiesLeft = SectorBalancing.Instance.GetEnemyCountForSector(currentSector);
                }
            }

            _credits = collectedCredits;
            _sector = currentSector;
            _enemiesLeft = enemiesLeft;
            _bosses = bossFights;
            
        }


        /// <summary>
        /// Calculates the credits for the given sector and the seconds the player gets.
        /// </summary>
        /// <param name="_sector"></param>
        /// <param name="_seconds"></param>
        /// <returns></returns>
        public static double GetTimedCredits(int _sector, double _seconds)
        {
            // Whole kills on a single sector for the given time, with the credits boost applied to
            // the total. Fewer than one kill's worth of time gives 0.
            double dps;
            double health;
            getShipStats(out dps, out health);

            double timeToKill = getTimeToKillEnemy(_sector, dps);

            double killCount = Math.Floor(_seconds / timeToKill);
            double credits = SectorBalancing.Instance.GetEnemyCredits(_sector) * killCount;
            double boostedCredits = BoostHelper.CalculateBoostedValue(credits, BoostQueryType.CreditsDrop);

            return boostedCredits;
        }

        /// <summary>
        /// Gets the dps and health for the current player ship.
        /// </summary>
        /// <param name="_dps"></param>
        /// <param name="_health"></param>
        private static void getShipStats(out double _dps, out double _health)
        {
            double dps = ShipManager.Instance.GetShipPropertyValue(ShipPropertyType.MachineGun);

            // only the machine gun counts
            double boostedDPS = BoostHelper.CalculateBoostedValue(dps, BoostQueryType.MachineGunDamage);
            _dps = boostedDPS;

            double health = ShipManager.Instance.GetShipPropertyValue(ShipPropertyType.Hull);
            _health = BoostHelper.CalculateBoostedValue(health, BoostQueryType.Hull);
        }

        /// <summary>
        /// Calculates how many seconds we need to kill the enemy on the given sector with the given dps.
        /// </summary>
        /// <param name="_sector"></param>
        /// <param name="_dps"></param>
        /// <returns></returns>
        private static double getTimeToKillEnemy(int _sector, double _dps)
        {
            // how long the player needs to kill the next enemy on his current sector
            double enemyHealth = SectorBalancing.Instance.GetEnemyHealth(_sector);
            // Each enemy takes at least 4 s. With 100 health and 50 dps the raw 2 s is raised to 4
            // s. The float cast drops precision on very large ratios.
            float secToKillEnemy = (float)(enemyHealth / _dps);
            secToKillEnemy = Mathf.Max(4f, secToKillEnemy);
            return secToKillEnemy;
        }

        /// <summary>
        /// Calculates the result of the boss fight with the given dps and health.
        /// </summary>
        /// <param name="_sector"></param>
        /// <param name="_dps"></param>
        /// <param name="_health"></param>
        /// <param name="_fightTime"></param>
        /// <returns></returns>
        private static BossFightResult getBossFightResult(int _sector, double _dps, double _health, out double _fightTime)
        {
            // Only sectors below the highest reached count as known; the highest sector itself
            // counts as a new boss and gets a zero fight time.
            bool isKnownSector = GameProgressManager.Instance.HighestSector > _sector;
            _fightTime = 0;
            
            if (!isKnownSector)
            {
                return BossFightResult.New;
            }

            // How much time does the player needs to kill the boss?
            double bossHealth = SectorBalancing.Instance.GetBossHealth(_sector);
            double bossDPS = SectorBalancing.Instance.GetBossDPS(_sector);

            // Both sides are scaled by 1.5 in the ship's favour: its damage in the first line and
            // its health in the second.
            double bossHeavy = 1.5;

            // A dps of zero gives infinity here, so the fight is never won.
            double bossTimeNeeded = bossHealth / (_dps * bossHeavy);
            double playerTimeNeeded = (_health * bossHeavy) / bossDPS;
            // The fight lasts until whichever side falls first.
            _fightTime = Math.Min(playerTimeNeeded, bossTimeNeeded);

            if (playerTimeNeeded > bossTimeNeeded)
            {
                // we got enough time
                return BossFightResult.Won;
            }
            // player lost
            return BossFightResult.Failed;
        }
    }
}
