/*
 * Serializable classes with only public fields and no behavior, in the shape JsonUtility writes,
 * so each can serve as the data payload of a tracking event. The boss fight, sector and ascension
 * events share nested ship-level and boost entry types. Most list fields start as empty lists, so
 * entries can be added without a null check.
 */
using System;
using System.Collections.Generic;

namespace aldetor.tracking
{
    [Serializable]
    public class SessionEndEvent
    {        
        public double duration;
    }

    /// <summary>
    /// Session start and install payloads carry no fields; only the record's header fields describe
    /// them.
    /// </summary>
    [Serializable]
    public class SessionStartEvent
    {        
        
    }

    [Serializable]
    public class InstallEvent
    {
        
    }

    [Serializable]
    public class ShipLevelData
    {
        public int mg, missile, shield, ability;
    }

    [Serializable]
    public class AbilityUsageEntry
    {
        public string ability;
        public int count;
    }

    /// <summary>
    /// Pairs a BoostType with a level.
    /// </summary>
    [Serializable]
    public class PermanantBoostEntry
    {
        public BoostType type;
        public int level;
    }    

    /// <summary>
    /// Has the same fields as SectorCompletedEvent plus a result flag and a repair count.
    /// </summary>
    [Serializable]
    public class BossFightEvent
    {
        public ShipLevelData shipLevel = new ShipLevelData();
        public List<AbilityUsageEntry> abilityUsage = new List<AbilityUsageEntry>();
        public List<PermanantBoostEntry> boosts = new List<PermanantBoostEntry>();

        public int sector;
        public int dimension;
        public double gameTime;
        public double realTime;
        public bool result;
        public int clicks;
        public int autoTaps;
        public int missileStorms;
        public int repairs;
    }

    [Serializable]
    public class SectorCompletedEvent
    {
        public ShipLevelData shipLevel = new ShipLevelData();
        public List<AbilityUsageEntry> abilityUsage = new List<AbilityUsageEntry>();
        public List<PermanantBoostEntry> boosts = new List<PermanantBoostEntry>();

        public int sector;
        public int dimension;
        public double gameTime;
        public double realTime;
        public int clicks;
        public int autoTaps;
        public int missileStorms;        
    }

    /// <summary>
    /// Has no ability usage or tap counts, and adds collectedDarkMatter.
    /// </summary>
    [Serializable]
    public class AscensionEvent
    {
        public ShipLevelData shipLevel = new ShipLevelData();        
        public List<PermanantBoostEntry> boosts = new List<PermanantBoostEntry>();

        public int dimension;
        public int sector;
        public double gameTime;
        public double realTime;        
        public double collectedDarkMatter;
    }

    [Serializable]
    public class PremiumAscensionEvent
    {
        public int dimension;
        public int sector;
        public string type;
    }

    [Serializable]
    public class AdViewEvent
    {
        public string context;
        public bool dismissed;
        public bool available;
        public bool successful;
        public bool gemsPayed;
    }

    [Serializable]
    public class CurrencyGivenEvent
    {
        public string context;
        public string currency;
        public float amount;
    }

    /// <summary>
    /// Adds the item field to the fields of CurrencyGivenEvent.
    /// </summary>
    [Serializable]
    public class CurrencySpentEvent
    {
        public string context;
        public string item;
        public string currency;
        public float amount;
    }

    [Serializable]
    public class PurchaseEvent
    {
        public string pid;
        public bool sandbox;
        public string currency;
        public float amount;
        public string orderId;
    }

    /// <summary>
    /// items has no initializer, unlike the other list fields, so it stays null until assigned.
    /// </summary>
    [Serializable]
    public class ShopEvent
    {        
        public int dimension;
        public int sector;
        public string context;
        public bool purchased;
        public bool premium;
        public List<string> items;
    }    

    [Serializable]
    public class RatingEvent
    {
        public string rating;
        public int count;
    }

    [Serializable]
    public class BetaUpgradeEvent
    {
        public bool succeed;
    }    

    [Serializable]
    public class DailyRaffleEvent
    {
        public int day;
        public string type;
        public double amount;
    }
}
