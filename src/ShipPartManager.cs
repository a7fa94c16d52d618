using System.Collections;
using System.Collections.Generic;
using aldetor.config;
using aldetor.util;

namespace aldetor
{
    /// <summary>
    /// Holds the ship part, colour style and modifier description configs after InitCo has run;
    /// before that every lookup finds nothing. Lists are returned as new lists, so callers may add
    /// to them.
    /// </summary>
    public class ShipPartManager
    {
        private static ShipPartManager instance;

        private ShipPartManager()
        {
        }

        public static ShipPartManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ShipPartManager();
                }
                return instance;
            }
        }

        private List<ShipPartConfig> parts = new List<ShipPartConfig>();
        private List<ShipColorStyleConfig> colors = new List<ShipColorStyleConfig>();
        private Dictionary<ShipPartModifierType, ShipPartModifierDescriptionConfig> descriptions = new Dictionary<ShipPartModifierType, ShipPartModifierDescriptionConfig>();

        public IEnumerator InitCo()
        {
            var partLoader = new AsyncConfigLoader<ShipPartConfig>();
            yield return partLoader.LoadCo();
            parts = new List<ShipPartConfig>(partLoader.Data);
            // Lists and the hangar show parts and colours in their configured Order.
            parts.Sort((_a, _b) => _a.Order.CompareTo(_b.Order));

            var colorLoader = new AsyncConfigLoader<ShipColorStyleConfig>();
            yield return colorLoader.LoadCo();
            colors = new List<ShipColorStyleConfig>(colorLoader.Data);
            colors.Sort((_a, _b) => _a.Order.CompareTo(_b.Order));

            var descriptionLoader = new AsyncConfigLoader<ShipPartModifierDescriptionConfig>();
            yield return descriptionLoader.LoadCo();
            descriptions.Clear();
            for (int i = 0; i < descriptionLoader.Data.Length; ++i)
            {
                // On a duplicate type the first description wins.
                if (!descriptions.ContainsKey(descriptionLoader.Data[i].Type))
                {
                    descriptions.Add(descriptionLoader.Data[i].Type, descriptionLoader.Data[i]);
                }
            }
        }

        /// <summary>
        /// Linear search; an unknown or null id returns null.
        /// </summary>
        public ShipPartConfig GetById(string _id)
        {
            for (int i = 0; i < parts.Count; ++i)
            {
                if (parts[i].Id == _id)
                {
                    return parts[i];
                }
            }
            return null;
        }

        public List<ShipPartConfig> GetByType(ShipPartType _type)
        {
            var res = new List<ShipPartConfig>();
            for (int i = 0; i < parts.Count; ++i)
            {
                if (parts[i].Type == _type)
                {
                    res.Add(parts[i]);
                }
            }
            return res;
        }

        public List<ShipPartConfig> GetByTypeAndRarity(ShipPartType _type, ShipPartRarity _rarity)
        {
            var res = new List<ShipPartConfig>();
            for (int i = 0; i < parts.Count; ++i)
            {
                if (parts[i].Type == _type && parts[i].Rarity == _rarity)
                {
                    res.Add(parts[i]);
                }
            }
            return res;
        }

        /// <summary>
        /// The id of the part marked IsDefault for this type, or null when the type has none.
        /// </summary>
        public string GetDefaultPartId(ShipPartType _type)
        {
            for (int i = 0; i < parts.Count; ++i)
            {
                if (parts[i].Type == _type && parts[i].IsDefault)
                {
                    return parts[i].Id;
                }
            }
            return null;
        }

        /// <summary>
        /// The prefab of the part with this id, or null for an unknown id.
        /// </summary>
        public Prefetchable GetPrefetchable(string _id)
        {
            var part = GetById(_id);
            if (part == null)
            {
                return null;
            }
            return part.Prefab;
        }

        public List<ShipColorStyleConfig> GetColors()
        {
            return new List<ShipColorStyleConfig>(colors);
        }

        public ShipColorStyleConfig GetByStyle(ShipColorStyle _style)
        {
            for (int i = 0; i < colors.Count; ++i)
            {
                if (colors[i].Style == _style)
                {
                    return colors[i];
                }
            }
            return null;
        }

        /// <summary>
        /// The colour style marked IsDefault, or null when none is.
        /// </summary>
        public ShipColorStyleConfig GetDefaultColor()
        {
            for (int i = 0; i < colors.Count; ++i)
            {
                if (colors[i].IsDefault)
                {
                    return colors[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Parts of this type whose current tier the player has not seen yet, each with that tier.
        /// Like the badge on ShipPartEntryUI, a part counts only once tier 0 is unlocked, and the
        /// default part at tier 0 never counts.
        /// </summary>
        public List<KeyValuePair<ShipPartConfig, int>> GetNewParts(ShipPartType _type)
        {
            var res = new List<KeyValuePair<ShipPartConfig, int>>();
            for (int i = 0; i < parts.Count; ++i)
            {
                var part = parts[i];
                if (part.Type != _type)
                {
                    continue;
                }

                int fragments = ShipManager.Instance.GetCollectedFragments(part.Id);
                bool isUnlocked = part.Modifier.IsTierUnlocked(fragments, 0);
                int tier = part.Modifier.GetTier(fragments);
                bool isDefaultTier1 = tier == 0 && part.IsDefault;

                if (isUnlocked && tier >= 0 && !ShipManager.Instance.HasSeenShipPart(part.Id, tier) && !isDefaultTier1)
                {
                    res.Add(new KeyValuePair<ShipPartConfig, int>(part, tier));
                }
            }
            return res;
        }

        public bool HasNewPart(ShipPartType _type)
        {
            return GetNewParts(_type).Count > 0;
        }

        /// <summary>
        /// The description of the modifier's type with "##1##" replaced by its amount (times 100
        /// for percent types); a locked modifier shows "???" in place of the amount. A type without
        /// a description gives an empty string.
        /// </summary>
        public string GetModifierDescription(ShipPartModifier _modifier, bool _unlocked)
        {
            if (!descriptions.ContainsKey(_modifier.Type))
            {
                return string.Empty;
            }

            var description = descriptions[_modifier.Type];
            string value = "???";
            if (_unlocked)
            {
                double amount = description.IsPercent ? _modifier.Amount * 100.0 : _modifier.Amount;
                value = GameUtil.DoubleFactorToFormatedstring(amount);
            }
            return description.Description.LocalizedText.Replace("##1##", value);
        }
    }
}
