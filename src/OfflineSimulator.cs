/*
 * Simulates play over a span of offline seconds along the sector track. The caller sets sector,
 * ship and temporary-boost data, then calls Simulate or CalculateMaxProgress and reads the results
 * from the properties. Simulate alternates completeSector, which clears the remaining enemies and
 * fights a known boss, with sector advances, and spends any leftover time in grindSector on the
 * sector where it stopped. Temporary boosts are held as remaining seconds that each simulated
 * interval subtracts, and they double DPS or credits for the part of an interval they cover. A run
 * changes the sector and boost data it started from.
 */
using System;
using System.Collections.Generic;
using aldetor.config;
using aldetor.balancing;
using aldetor.objectives;
using UnityEngine;
using aldetor.util;

namespace aldetor
{
    public class OfflineSimulator
    {
        /// <summary>
        /// Multiplies both ship DPS and ship health in boss fights, so the same factor lengthens
        /// the player's survival and shortens the boss kill.
        /// </summary>
        private const float PLAYER_BONUS = 1.5f;

        public bool DebugMode;
        /// <summary>
        /// When true, every boss is fought; otherwise only bosses on sectors below highestSector
        /// are.
        /// </summary>
        public bool FightNewBosses;

        private int currentSector;
        private int enemiesKilled;
        private int bossesKilled;
        private int enemiesLeft;
        private int highestSector;

        /// <summary>
        /// Base ship values as given to SetShipData; temporary boosts are applied on top for each
        /// interval, not stored here.
        /// </summary>
        private double shipDps;
        private double shipHealth;
        /// <summary>
        /// Remaining seconds per temporary boost type. Values keep falling below zero as time is
        /// used, so readers check for a positive value or clamp at zero.
        /// </summary>
        private Dictionary<BoostManager.TemporaryBoostType, double> temporaryBoosts = new Dictionary<BoostManager.TemporaryBoostType, double>();

        public OfflineSimulator()
        {
            DebugMode = false;
            FightNewBosses = false;
        }

        public int CurrentSector
        {
            get { return currentSector; }
        }


        public int EnemiesKilled
        {
            get { return enemiesKilled; }
        }
        public int BossesKilled
        {
            get { return bossesKilled; }
        }
        public int EnemiesLeft
        {
            get { return enemiesLeft; }
        }

        public void SetSectorData(int _currentSector, int _highestSector, int _enemiesLeft)
        {
            currentSector = _currentSector;
            highestSector = _highestSector;
            enemiesLeft = _enemiesLeft;
        }

        public void SetShipData(double _dps, double _health)
        {
            shipDps = _dps;
            shipHealth = _health;
        }

        public void SetTemporaryBoostData(BoostManager.TemporaryBoostType _type, double _timeLeft)
        {
            if(temporaryBoosts.ContainsKey(_type))
            {
                temporaryBoosts[_type] = _timeLeft;
            }
            else
            {
                temporaryBoosts.Add(_type, _timeLeft);
            }
        }

        /// <summary>
        /// Each active DPS boost doubles independently, so MGDamage_x2 plus HyperDrive turns 100
        /// DPS into 400. A boost counts only while its remaining time is above zero at the moment
        /// of the call.
        /// </summary>
        private double getBoostedDPS(double _dps)
        {
            if (hasTempBoost(BoostManager.TemporaryBoostType.MGDamage_x2))
                _dps *= 2;

            if(hasTempBoost(BoostManager.TemporaryBoostType.HyperDrive))
                _dps *= 2;

            return _dps;
        }

        private bool hasTempBoost(BoostManager.TemporaryBoostType _type)
        {
            return temporaryBoosts.ContainsKey(_type) && temporaryBoosts[_type] > 0;
        }

        public double GetTempBoostTime(BoostManager.TemporaryBoostType _type)
        {
            if (temporaryBoosts.ContainsKey(_type))
            {
                return Math.Max(0, temporaryBoosts[_type]);
            }
            return 0;
        }

        /// <summary>
        /// Returns the share of an interval of _time seconds that the boost still covers, or 1 when
        /// it lasts the whole interval: 30 s left over a 120 s interval gives 0.25. A zero _time
        /// returns 1, because any non-negative boost time passes the first check, so no division by
        /// zero occurs.
        /// </summary>
        private double getTempBoostFactor(BoostManager.TemporaryBoostType _type, double _time)
        {
            double boostTime = GetTempBoostTime(_type);

            if (boostTime >= _time)
            {
                return 1;
            }

            return boostTime / _time;
        }

        /// <summary>
        /// Keys are copied to a list first, because assigning into the dictionary while enumerating
        /// its own Keys collection can invalidate the enumerator. Every boost, active or not, is
        /// reduced by the same time.
        /// </summary>
        private void useTempBoost(double _time)
        {
            List<BoostManager.TemporaryBoostType> boostKeys = new List<BoostManager.TemporaryBoostType>(temporaryBoosts.Keys);
            foreach(var key in boostKeys)
            {
                temporaryBoosts[key] -= _time;
            }
        }

        private void discardTempBoost(BoostManager.TemporaryBoostType _type)
        {
            temporaryBoosts.Remove(_type); 
        }

        /// <summary>
        /// _factor weights _val1 and is clamped to 0..1, so 1 returns _val1 and 0 returns _val2:
        /// factor 0.25 with 200 and 100 gives 125. Callers pass the doubled value first.
        /// </summary>
        private double lerp(double _factor, double _val1, double _val2)
        {
            if (_factor > 1) _factor = 1;

            if (_factor < 0) _factor = 0;

            return (_factor * _val1) + ((1 - _factor) * _val2);
        }

        /// <summary>
        /// Each enemy takes at least 4 s, or 2 s while HyperDrive is active: 1000 health at 500 DPS
        /// gives 2 s, which is raised to 4 s without HyperDrive.
        /// </summary>
        private double getTimeForLevelEnemy(double _shipDps, double _enemyHealth)
        {
            double timeNeeded = _enemyHealth / _shipDps;

            if(hasTempBoost(BoostManager.TemporaryBoostType.HyperDrive))
                return Math.Max(timeNeeded, 2);

            return Math.Max(timeNeeded, 4);
        }


        /// <summary>
        /// Seconds still to spend in Simulate; CalculateMaxProgress instead uses it to sum the
        /// seconds its run needs.
        /// </summary>
        private double timeLeft;
        private double collectedCredits;
        private double collectedDarkMatter;
        private bool lastBossFailed;
        public double TimeLeft
        {
            get { return timeLeft; }
        }
        public double CollectedCredits
        {
            get { return collectedCredits; }
        }
        public double CollectedDarkMatter
        {
            get { return collectedDarkMatter; }
        }
        public bool LastBossFailed
        {
            get { return lastBossFailed; }
        }
        private List<int> bossFights;
        public List<int> BossFights
        {
            get { return bossFights; }
        }
        

        /// <summary>
        /// Only timeLeft, collectedCredits and bossFights are reset here; collectedDarkMatter,
        /// enemiesKilled and bossesKilled keep adding up across calls on the same instance.
        /// </summary>
        public void Simulate(double _seconds)
        {
            timeLeft = _seconds;
            collectedCredits = 0;
            bossFights = new List<int>();

            while(true)
            {
                // true means the sector is cleared and any boss beaten, so the next sector starts
                // with its full enemy count. false means time ran out, a boss was lost, or an
                // unknown boss blocks the way.
                bool sectorEndReached = completeSector();

                if(sectorEndReached)
                {
                    ++currentSector;
                    enemiesLeft = SectorBalancing.Instance.GetEnemyCountForSector(currentSector);
                }
                else
                {
                    // Only the unknown-boss and lost-boss cases can leave time here; grinding
                    // spends all of it on the current sector.
                    if(timeLeft > 0)
                    {
                        grindSector();
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Walks forward without a time limit until the first unknown boss or the first lost boss,
        /// summing in timeLeft the seconds needed to get there. It moves currentSector and
        /// enemiesLeft and uses up boost time, but collects no credits.
        /// </summary>
        public void CalculateMaxProgress()
        {
            timeLeft = 0;

            while (true)
            {
                // step through sectors till we lost
                double _shipDps = getBoostedDPS(shipDps);
                double enemyHealth = SectorBalancing.Instance.GetEnemyHealth(currentSector);

                // The DPS boosts active at the start of the sector apply to all of its enemies.
                double secToKillEnemy = getTimeForLevelEnemy(_shipDps, enemyHealth) ;
                double secToKillEnemies = secToKillEnemy * enemiesLeft;

                timeLeft += secToKillEnemies;
                useTempBoost(secToKillEnemies);

                // boss sector
                if (SectorBalancing.Instance.HasBoss(currentSector))
                {
                    // if we know the boss just skip him
                    bool isKnownBossSector = FightNewBosses || currentSector < highestSector;
                    // An unknown boss stops the walk before any fight time is added.
                    if (!isKnownBossSector)
                    {
                        // break loop and get next boss
                        break;
                    }

                    // check if won the fight
                    _shipDps = getBoostedDPS(shipDps);
                    // Boss kill time against player survival time: boss health 3000 against 100
                    // DPS gives 3000/150 = 20 s, and ship health 600 against boss DPS 30 gives
                    // 900/30 = 30 s, so the fight is won after 20 s.
                    double bossTimeForWin = SectorBalancing.Instance.GetBossHealth(currentSector) / (_shipDps * PLAYER_BONUS);
                    double playerTimeForWin = (shipHealth * PLAYER_BONUS) / SectorBalancing.Instance.GetBossDPS(currentSector);
                    if (playerTimeForWin >= bossTimeForWin)
                    {
                        // won
                        lastBossFailed = false;

                        timeLeft += bossTimeForWin;
                        ++currentSector;
                        enemiesLeft = SectorBalancing.Instance.GetEnemyCountForSector(currentSector);
                    }
                    else // lost
                    {
                        lastBossFailed = true;
                        discardTempBoost(BoostManager.TemporaryBoostType.HyperDrive);

                        // A lost fight adds the time until the ship falls, and HyperDrive has
                        // already been dropped for any later call.
                        timeLeft += playerTimeForWin;
                        break;
                    }

                }
                else
                {
                    ++currentSector;
                    enemiesLeft = SectorBalancing.Instance.GetEnemyCountForSector(currentSector);
                }
            }
        }

        /// <summary>
        /// Kills as many enemies of currentSector as timeLeft allows, adds their credits and spends
        /// the time, then decides whether the sector can be left. Returns true to move on, the
        /// fight result when a known boss waits, and false otherwise.
        /// </summary>
        private bool completeSector()
        {
            double health = SectorBalancing.Instance.GetEnemyHealth(currentSector);
            double _shipDps = getBoostedDPS(shipDps);
            double secToKillEnemy = getTimeForLevelEnemy(_shipDps, health);
            double secToKillEnemies = secToKillEnemy * enemiesLeft;

            double credits = SectorBalancing.Instance.GetEnemyCredits(currentSector);
            double collected = 0;
            double useTime = 0;

            // In a partial sector, kills are floored and the leftover fraction of an enemy's time
            // is spent anyway, so timeLeft always ends at zero in that branch.
            if (secToKillEnemies <= timeLeft)
            {
                // complete sector
                enemiesKilled += enemiesLeft;
                collected = credits * enemiesLeft;
                useTime = secToKillEnemies;
                enemiesLeft = 0;
            }
            else
            {
                int killCount = (int)Math.Floor(timeLeft / secToKillEnemy);
                enemiesKilled += killCount;
                collected = credits * killCount;
                useTime = timeLeft;
                enemiesLeft = Mathf.Max(0, enemiesLeft - killCount);
            }

            // The factor is read before useTempBoost below, so it reflects the boost time at the
            // start of this interval: 1000 credits over 100 s with 25 s of Credits_x2 left gives
            // 0.25·2000 + 0.75·1000 = 1250.
            double factor = getTempBoostFactor(BoostManager.TemporaryBoostType.Credits_x2, useTime);
            collectedCredits += lerp(factor, collected * 2, collected);
            
            if (DebugMode)
            {
                Debug.Log("## " + currentSector + "  DPS:" + aldetor.util.GameUtil.DoubleToFormatedString(_shipDps) + "  Time left: " + timeLeft + "s  needed: " + secToKillEnemies + "s  Credits: " + aldetor.util.GameUtil.DoubleToFormatedString(collectedCredits));
            }

            // finish sector  
            useTempBoost(useTime);           
            timeLeft -= useTime;
            
            // enemiesLeft reaches zero only when the whole remaining group fit into timeLeft.
            if (enemiesLeft <= 0)
            {
                // is boss level?
                bool isBossLevel = SectorBalancing.Instance.HasBoss(currentSector);
                if(isBossLevel)
                {
                    // if we know the boss just skip him
                    bool isKnownBossSector = FightNewBosses || currentSector < highestSector;
                    // An unknown boss returns false with time possibly left, which makes Simulate
                    // grind this sector.
                    if(isKnownBossSector)
                    {
                        return fightBoss();
                    }
                    // break loop and get next boss
                    return false;
                }
                // next sector!!
                return true;
            }
            // stay on current sector and kill another enemy
            return false;
        }

        /// <summary>
        /// Resolves the boss of currentSector with the boosted DPS at this moment. The fight lasts
        /// until the first side falls, which is the shorter of the two times. If less time remains
        /// than that, the fight counts as lost without reward and all remaining time is spent.
        /// </summary>
        private bool fightBoss()
        {
            // check for the result of the boss fight
            double _shipDps = getBoostedDPS(shipDps);
            double bossTimeForWin = SectorBalancing.Instance.GetBossHealth(currentSector) / (_shipDps * PLAYER_BONUS);
            double playerTimeForWin = (shipHealth * PLAYER_BONUS) / SectorBalancing.Instance.GetBossDPS(currentSector);
            double sectorNeededTime = Math.Min(bossTimeForWin, playerTimeForWin);
            // lost!!
            if (timeLeft < sectorNeededTime)
            {
                lastBossFailed = true;
                useTempBoost(timeLeft);
                timeLeft = 0;

                if (DebugMode)
                {
                    Debug.Log("## " + currentSector + "  Boss Time left: " + timeLeft + "s  needed: " + sectorNeededTime + "s");
                }
                return false;
            }

            // Time and boost duration are used before the reward check, so Credits_x2 doubles the
            // reward only if it still has time left after the fight.
            timeLeft -= sectorNeededTime;
            useTempBoost(sectorNeededTime);

            if (playerTimeForWin >= bossTimeForWin)
            {
                // won!
                ++bossesKilled;
                lastBossFailed = false;
                // The boss pays the sector's per-enemy credits times BossRewardFactor, plus the
                // sector's dark matter.
                double boostedBossReward = SectorBalancing.Instance.GetEnemyCredits(currentSector) * GlobalConfig.Instance.SectorConfig.BossRewardFactor;
                if (GetTempBoostTime(BoostManager.TemporaryBoostType.Credits_x2) > 0)
                {
                    boostedBossReward *= 2;
                }
                collectedCredits += boostedBossReward;
                collectedDarkMatter += SectorBalancing.Instance.GetBossDarkMatter(currentSector);
                bossFights.Add(currentSector);

                if (DebugMode)
                {
                    Debug.Log("## " + currentSector + "  Boss won");
                }
                return true;
            }

            // lost!

            lastBossFailed = true;
            // Dropping HyperDrive here means a following grindSector neither doubles DPS for it
            // nor uses the 2 s minimum kill time.
            discardTempBoost(BoostManager.TemporaryBoostType.HyperDrive);

            if (DebugMode)
            {
                Debug.Log("## " + currentSector + "  Boss failed");
            }
            return false;
        }

        /// <summary>
        /// Spends all of timeLeft killing enemies of currentSector. Unlike completeSector, the DPS
        /// boosts are blended by how much of the remaining time each still covers: 100 DPS with
        /// MGDamage_x2 covering half gives 150.
        /// </summary>
        private void grindSector()
        {            
            double _shipDps = shipDps;
            double factor = getTempBoostFactor(BoostManager.TemporaryBoostType.MGDamage_x2, timeLeft);
            _shipDps = lerp(factor, 2 * _shipDps, _shipDps);

            factor = getTempBoostFactor(BoostManager.TemporaryBoostType.HyperDrive, timeLeft);
            _shipDps = lerp(factor, 2 * _shipDps, _shipDps);

            double enemyHealth = SectorBalancing.Instance.GetEnemyHealth(currentSector);
            double secToKillEnemy = getTimeForLevelEnemy(_shipDps, enemyHealth);

            // The kill count stays fractional for credits, while enemiesKilled is truncated to
            // whole enemies.
            double killCount = timeLeft / secToKillEnemy;
            enemiesKilled += (int)killCount;
            double collected = killCount * SectorBalancing.Instance.GetEnemyCredits(currentSector);

            factor = getTempBoostFactor(BoostManager.TemporaryBoostType.Credits_x2, timeLeft);
            collectedCredits += lerp(factor, 2 * collected, collected);

            useTempBoost(timeLeft);

            if (DebugMode)
            {
                Debug.Log("## " + currentSector + "  grind Time left: " + timeLeft + "s  Credits: " + collectedCredits);
            }

            timeLeft = 0;
        }
    }
}
