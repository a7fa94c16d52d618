/*
 * Holds a ship's saved state in six dictionary-backed sections plus a techtree object, and moves
 * it between three forms: a versioned binary stream, a JSON mirror, and in-memory lookups.
 * ShipData.Serialize writes its own version tag and then has each section write itself in a fixed
 * order. Each section leads with its own tag and writes count-prefixed key/value pairs.
 * Deserialize reads that same order back, so the two must stay in step. ShipJson keeps each
 * section as lists of k/v entries, and its getters build typed dictionaries that ShipData.FromJson
 * copies into the sections. Lookups on missing keys return defaults instead of throwing, while
 * setters insert or overwrite.
 */
using System.Collections.Generic;
using aldetor.config;
using UnityEngine;

namespace aldetor.transaction.db
{
    public class ShipData
    {
        /// <summary>
        /// Each section owns its private storage and its wire format; ShipData only fixes the order
        /// in which the sections are written and read.
        /// </summary>
        public Upgrades upgrades = new Upgrades();
        public Fragments fragments = new Fragments();
        public Config config = new Config();
        public Techs techs = new Techs();
        public Markers markers = new Markers();
        public Boosts boosts = new Boosts();

        // Tech tree
        public ShipDataTechtree techtree = new ShipDataTechtree();

        /// <summary>
        /// Writes the container tag, then every section; the tag tells Deserialize that a techtree
        /// block follows the boosts block.
        /// </summary>
        public void Serialize(DataStream _stream)
        {
            // This value must match the Deserialize branch that reads the techtree; a new section
            // needs a new tag value and a matching branch.
            _stream.Write(2);

            upgrades.Serialize(_stream);
            fragments.Serialize(_stream);
            config.Serialize(_stream);
            techs.Serialize(_stream);
            markers.Serialize(_stream);
            boosts.Serialize(_stream);

            // Techtree tree
            techtree.Serialize(_stream);
        }

        /// <summary>
        /// Reads back what Serialize wrote. A tag 1 stream ends after the boosts section, so
        /// techtree keeps whatever value the object already held; tag 2 also reads techtree. Any
        /// other tag consumes only the tag itself and leaves every section unchanged.
        /// </summary>
        public void Deserialize(DataStream _stream)
        {
            var version = _stream.ReadInt();

            if(version == 1)
            {
                upgrades.Deserialize(_stream);
                fragments.Deserialize(_stream);
                config.Deserialize(_stream);
                techs.Deserialize(_stream);
                markers.Deserialize(_stream);
                boosts.Deserialize(_stream);
            }

            else if(version == 2)
            {
                // The stream carries no section names, only counts and values, so this order must
                // match Serialize exactly or every later read shifts.
                upgrades.Deserialize(_stream);
                fragments.Deserialize(_stream);
                config.Deserialize(_stream);
                techs.Deserialize(_stream);
                markers.Deserialize(_stream);
                boosts.Deserialize(_stream);

                // Techtree tree
                techtree.Deserialize(_stream);
            }
        }

        /// <summary>
        /// Replaces each section's contents with dictionaries built from the JSON mirror; the
        /// techtree is taken as a whole from _json rather than going through a section FromJson.
        /// </summary>
        public void FromJson(ShipJson _json)
        {
            upgrades.FromJson(_json.upgrades);
            fragments.FromJson(_json.fragments);
            config.FromJson(_json.config);
            techs.FromJson(_json.techs);
            markers.FromJson(_json.markers);
            boosts.FromJson(_json.boost);

            // Extras
            techtree = _json.techtree;
        }

        /// <summary>
        /// Maps each ship property to an upgrade level; a property that was never set reads as
        /// level 0.
        /// </summary>
        public class Upgrades
        {
            private Dictionary<ShipPropertyType, int> levels = new Dictionary<ShipPropertyType, int>();

            public int GetLevel(ShipPropertyType _type)
            {
                if (levels.ContainsKey(_type))
                {
                    return levels[_type];
                }

                return 0;
            }

            /// <summary>
            /// Overwrites any existing level, whereas IncLevel adds to it.
            /// </summary>
            public void SetLevel(ShipPropertyType _type, int _level)
            {
                if (levels.ContainsKey(_type))
                {
                    levels[_type] = _level;
                }
                else
                {
                    levels.Add(_type, _level);
                }
            }

            /// <summary>
            /// Adds _amount to the stored level and treats a missing property as level 0, so
            /// IncLevel(x, 2) on an empty map stores 2 and a second call stores 4. Negative amounts
            /// lower the level, and no bounds are enforced.
            /// </summary>
            public void IncLevel(ShipPropertyType _type, int _amount)
            {
                if (levels.ContainsKey(_type))
                {
                    levels[_type] += _amount;
                }
                else
                {
                    levels.Add(_type, _amount);
                }
            }

            /// <summary>
            /// Wire format: tag 1, the entry count, then an int property value and an int level for
            /// each entry.
            /// </summary>
            public void Serialize(DataStream _stream)
            {
                _stream.Write(1);

                _stream.Write(levels.Count);
                foreach (var item in levels)
                {
                    _stream.Write((int)item.Key);
                    _stream.Write(item.Value);
                }
            }

            /// <summary>
            /// Clears and refills only when the tag is 1. Add throws if the stream repeats a
            /// property, and the property ints are cast without checking that they name a defined
            /// ShipPropertyType.
            /// </summary>
            public void Deserialize(DataStream _stream)
            {
                var version = _stream.ReadInt();

                if(version == 1)
                {
                    var c = _stream.ReadInt();
                    levels.Clear();
                    for (int i = 0; i < c; i++)
                    {
                        // C# evaluates arguments left to right, so the key int is read before the
                        // level int, matching the write order in Serialize.
                        levels.Add((ShipPropertyType)_stream.ReadInt(), _stream.ReadInt());
                    }
                }
            }

            /// <summary>
            /// Copies the dictionary that the JSON getter builds, so entries whose keys did not
            /// parse as integers there are already gone.
            /// </summary>
            public void FromJson(ShipJson.Upgrades _json)
            {
                levels = new Dictionary<ShipPropertyType, int>(_json.Levels);
            }
        }

        /// <summary>
        /// Holds a count for each fragment id; an unknown id reads as 0.
        /// </summary>
        public class Fragments
        {
            private Dictionary<string, int> fragments = new Dictionary<string, int>();

            /// <summary>
            /// Adds to the existing count or starts a new id at _amount: Add("x", 3) then Add("x",
            /// 2) leaves 5.
            /// </summary>
            public void Add(string _id, int _amount)
            {
                if (fragments.ContainsKey(_id))
                {
                    fragments[_id] += _amount;
                }
                else
                {
                    fragments.Add(_id, _amount);
                }
            }

            public void Set(string _id, int _amount)
            {
                if (fragments.ContainsKey(_id))
                {
                    fragments[_id] = _amount;
                }
                else
                {
                    fragments.Add(_id, _amount);
                }
            }

            public int GetCount(string _id)
            {
                if (fragments.ContainsKey(_id))
                {
                    return fragments[_id];
                }

                return 0;
            }

            /// <summary>
            /// Gives the total number of fragments across all ids, not the number of distinct ids:
            /// {a: 3, b: 2} gives 5. The sum is recomputed over every entry on each read.
            /// </summary>
            public int Count
            {
                get
                {
                    int c = 0;
                    foreach (var item in fragments)
                    {
                        c += item.Value;
                    }
                    return c;
                }
            }

            /// <summary>
            /// Uses the same layout as Upgrades, with a string id in place of the enum int.
            /// </summary>
            public void Serialize(DataStream _stream)
            {
                _stream.Write(1);

                _stream.Write(fragments.Count);
                foreach (var item in fragments)
                {
                    _stream.Write(item.Key);
                    _stream.Write(item.Value);
                }
            }

            public void Deserialize(DataStream _stream)
            {
                var version = _stream.ReadInt();

                if(version == 1)
                {
                    var c = _stream.ReadInt();
                    fragments.Clear();
                    for (int i = 0; i < c; i++)
                    {
                        // The id is read before the count because arguments are evaluated left to
                        // right; a repeated id throws from Add.
                        fragments.Add(_stream.ReadString(), _stream.ReadInt());
                    }
                }
            }

            public void FromJson(ShipJson.Fragments _json)
            {
                fragments = new Dictionary<string, int>(_json.Items);
            }
        }

        /// <summary>
        /// For each part slot, stores the id of the installed part and its color style. The two
        /// maps are independent, so a slot can have a style without a part, or a part without a
        /// style.
        /// </summary>
        public class Config
        {
            private Dictionary<ShipPartType, string> assignedParts = new Dictionary<ShipPartType, string>();
            private Dictionary<ShipPartType, ShipColorStyle> assignedStyles = new Dictionary<ShipPartType, ShipColorStyle>();

            public void AssignPart(ShipPartType _type, string _id)
            {
                if (assignedParts.ContainsKey(_type))
                {
                    assignedParts[_type] = _id;
                }
                else
                {
                    assignedParts.Add(_type, _id);
                }
            }

            /// <summary>
            /// Returns null when no part has been assigned to the slot, so callers must handle
            /// null.
            /// </summary>
            public string GetAssignedPart(ShipPartType _type)
            {
                if(assignedParts.ContainsKey(_type))
                {
                    return assignedParts[_type];
                }

                return null;
            }

            public void AssignStyle(ShipPartType _type, ShipColorStyle _style)
            {
                if(assignedStyles.ContainsKey(_type))
                {
                    assignedStyles[_type] = _style;
                }
                else
                {
                    assignedStyles.Add(_type, _style);
                }
            }

            /// <summary>
            /// Falls back to the style of ShipPartManager's default color when the slot has none,
            /// so this depends on that singleton being available. Unlike GetAssignedPart, it never
            /// returns null for an unassigned slot.
            /// </summary>
            public ShipColorStyle GetAssignedStyle(ShipPartType _type)
            {
                if(assignedStyles.ContainsKey(_type))
                {
                    return assignedStyles[_type];
                }

                var part = ShipPartManager.Instance.GetDefaultColor();
                return part.Style;
            }

            /// <summary>
            /// Writes the parts block and then the styles block, each with its own count; the style
            /// enum is written as an int.
            /// </summary>
            public void Serialize(DataStream _stream)
            {
                _stream.Write(1);

                _stream.Write(assignedParts.Count);
                foreach (var item in assignedParts)
                {
                    _stream.Write((int)item.Key);
                    _stream.Write(item.Value);
                }

                _stream.Write(assignedStyles.Count);
                foreach (var item in assignedStyles)
                {
                    _stream.Write((int)item.Key);
                    _stream.Write((int)item.Value);
                }
            }

            public void Deserialize(DataStream _stream)
            {
                var version = _stream.ReadInt();

                if(version == 1)
                {
                    // Both maps are cleared only inside the tag 1 branch, so an unknown tag keeps
                    // the previous assignments.
                    var port_count = _stream.ReadInt();
                    assignedParts.Clear();
                    for (int i = 0; i < port_count; i++)
                    {
                        assignedParts.Add((ShipPartType)_stream.ReadInt(), _stream.ReadString());
                    }

                    var style_count = _stream.ReadInt();
                    assignedStyles.Clear();
                    for (int i = 0; i < style_count; i++)
                    {
                        assignedStyles.Add((ShipPartType)_stream.ReadInt(), (ShipColorStyle)_stream.ReadInt());
                    }
                }
            }

            /// <summary>
            /// Builds both maps from the JSON lists, where slot keys are numeric strings; keys that
            /// do not parse are skipped by the getters.
            /// </summary>
            public void FromJson(ShipJson.Config _json)
            {
                assignedParts = new Dictionary<ShipPartType, string>(_json.parts.Items);
                assignedStyles = new Dictionary<ShipPartType, ShipColorStyle>(_json.styles.Items);
            }
        }

        /// <summary>
        /// Maps slot numbers to tech ids and uses the string "&lt;empty&gt;" as a stored marker for
        /// a slot that was explicitly cleared.
        /// </summary>
        public class Techs
        {
            private Dictionary<int, string> assignedTechs = new Dictionary<int, string>();

            /// <summary>
            /// A null or empty id is stored as "&lt;empty&gt;", so the slot keeps an entry and the
            /// marker, not null, is the value that Serialize writes.
            /// </summary>
            public void AssignTech(int _slot, string _id)
            {
                if(string.IsNullOrEmpty(_id))
                {
                    _id = "<empty>";
                }

                if(assignedTechs.ContainsKey(_slot))
                {
                    assignedTechs[_slot] = _id;
                }
                else
                {
                    assignedTechs.Add(_slot, _id);
                }
            }

            /// <summary>
            /// Returns null both for slots that were never assigned and for slots holding the
            /// marker, so callers cannot tell the two apart through this method.
            /// </summary>
            public string GetAssignedTech(int _slot)
            {
                if(assignedTechs.ContainsKey(_slot))
                {
                    var id = assignedTechs[_slot];
                    if(id != "<empty>")
                    {
                        return id;
                    }
                }

                return null;
            }

            /// <summary>
            /// Wire format: tag 1, the count, then an int slot and a string id for each entry, with
            /// the marker written as an ordinary string.
            /// </summary>
            public void Serialize(DataStream _stream)
            {
                _stream.Write(1);

                _stream.Write(assignedTechs.Count);
                foreach (var item in assignedTechs)
                {
                    _stream.Write(item.Key);
                    _stream.Write(item.Value);
                }
            }

            public void Deserialize(DataStream _stream)
            {
                var version = _stream.ReadInt();

                if(version == 1)
                {
                    var c = _stream.ReadInt();
                    assignedTechs.Clear();
                    for (int i = 0; i < c; i++)
                    {
                        assignedTechs.Add(_stream.ReadInt(), _stream.ReadString());
                    }
                }
            }

            /// <summary>
            /// Values are taken from JSON as given, so a "&lt;empty&gt;" value there also reads
            /// back as null from GetAssignedTech.
            /// </summary>
            public void FromJson(ShipJson.Techs _json)
            {
                assignedTechs = new Dictionary<int, string>(_json.Items);
            }
        }

        /// <summary>
        /// Records which ship parts the player has been shown, up to which tier, and which techs.
        /// </summary>
        public class Markers
        {
            private Dictionary<string, int> markedShipParts = new Dictionary<string, int>();
            private List<string> markedTechs = new List<string>();

            /// <summary>
            /// Keeps the highest tier seen for each part: marking tier 2 and then tier 1 leaves 2.
            /// A first call adds the id at 0 before comparing, so a tier of 0 or below still
            /// records the id, at tier 0.
            /// </summary>
            public void MarkShipPartSeen(string _id, int _tier)
            {
                if(!markedShipParts.ContainsKey(_id))
                {
                    markedShipParts.Add(_id, 0);
                }

                if(markedShipParts[_id] < _tier)
                {
                    markedShipParts[_id] = _tier;
                }
            }

            /// <summary>
            /// True only when the recorded tier is at least _tier: after marking tier 2, asking for
            /// 1 or 2 gives true and asking for 3 gives false. An unmarked id gives false for any
            /// tier, even 0 or below.
            /// </summary>
            public bool HasSeenShipPart(string _id, int _tier)
            {
                if(markedShipParts.ContainsKey(_id))
                {
                    return markedShipParts[_id] >= _tier;
                }

                return false;
            }

            /// <summary>
            /// Does a linear search over the list; MarkTechSeen adds an id only when it is not
            /// already present.
            /// </summary>
            public bool HasSeenTech(string _id)
            {
                if(markedTechs.Contains(_id))
                {
                    return true;
                }

                return false;
            }

            public void MarkTechSeen(string _id)
            {
                if(!markedTechs.Contains(_id))
                {
                    markedTechs.Add(_id);
                }
            }

            /// <summary>
            /// Parts are written as a string id and an int tier, techs as bare strings, and each
            /// list is prefixed by its count.
            /// </summary>
            public void Serialize(DataStream _stream)
            {
                _stream.Write(1);

                _stream.Write(markedShipParts.Count);
                foreach (var item in markedShipParts)
                {
                    _stream.Write(item.Key);
                    _stream.Write(item.Value);
                }

                _stream.Write(markedTechs.Count);
                foreach (var item in markedTechs)
                {
                    _stream.Write(item);
                }
            }

            public void Deserialize(DataStream _stream)
            {
                var version = _stream.ReadInt();

                if(version == 1)
                {
                    var part_count = _stream.ReadInt();
                    markedShipParts.Clear();
                    for (int i = 0; i < part_count; i++)
                    {
                        markedShipParts.Add(_stream.ReadString(), _stream.ReadInt());
                    }

                    var tech_count = _stream.ReadInt();
                    markedTechs.Clear();
                    for (int i = 0; i < tech_count; i++)
                    {
                        markedTechs.Add(_stream.ReadString());
                    }
                }
            }

            /// <summary>
            /// Replaces both collections; the tech list becomes a new list holding the JSON entries
            /// in their order.
            /// </summary>
            public void FromJson(ShipJson.Markers _json)
            {
                markedShipParts = new Dictionary<string, int>(_json.parts.Items);
                markedTechs = new List<string>(_json.tech);
            }
        }

        /// <summary>
        /// Holds permanent boost amounts, remaining temporary boost times, a bounty rush counter
        /// and premium boost flags. Tag 1 streams carry the first three, and tag 2 streams also
        /// carry the premium flags.
        /// </summary>
        public class Boosts
        {
            private Dictionary<BoostType, int> permanentBoosts = new Dictionary<BoostType, int>();
            private Dictionary<BoostManager.TemporaryBoostType, double> temporaryBoosts = new Dictionary<BoostManager.TemporaryBoostType, double>();
            public int BountyRushCount;
            private Dictionary<PermanentPremiumBoostType, bool> premiumBoosts = new Dictionary<PermanentPremiumBoostType, bool>();

            /// <summary>
            /// Returns a copy, so changes a caller makes do not reach the stored amounts;
            /// AddPermanentBoost and SetPermanentBoost change them.
            /// </summary>
            public Dictionary<BoostType, int> PermanentBoosts
            {
                get
                {
                    return new Dictionary<BoostType, int>(permanentBoosts);
                }
            }

            /// <summary>
            /// Adds to the existing amount or starts the type at _amount: adding 1 twice to a new
            /// type leaves 2.
            /// </summary>
            public void AddPermanentBoost(BoostType _type, int _amount)
            {
                if(permanentBoosts.ContainsKey(_type))
                {
                    permanentBoosts[_type] += _amount;
                }
                else
                {
                    permanentBoosts.Add(_type, _amount);
                }
            }

            public void SetPermanentBoost(BoostType _type, int _amount)
            {
                if(permanentBoosts.ContainsKey(_type))
                {
                    permanentBoosts[_type] = _amount;
                }
                else
                {
                    permanentBoosts.Add(_type, _amount);
                }
            }

            public int GetPermanentBoost(BoostType _type)
            {
                if(permanentBoosts.ContainsKey(_type))
                {
                    return permanentBoosts[_type];
                }

                return 0;
            }

            /// <summary>
            /// Gives the sum of all permanent boost amounts rather than the number of boost types:
            /// {A: 2, B: 1} gives 3.
            /// </summary>
            public int PermanentBoostCount
            {
                get
                {
                    int count = 0;
                    foreach (var item in permanentBoosts.Values)
                    {
                        count += item;
                    }

                    return count;
                }
            }

            /// <summary>
            /// Extends the remaining time of a temporary boost, starting from 0 when none is
            /// active: two calls with 60 leave 120.
            /// </summary>
            public void AddTemporaryBoost(BoostManager.TemporaryBoostType _type, double _amount)
            {
                if(temporaryBoosts.ContainsKey(_type))
                {
                    temporaryBoosts[_type] += _amount;
                }
                else
                {
                    temporaryBoosts.Add(_type, _amount);
                }
            }

            /// <summary>
            /// Returns 0 for an absent boost, including one removed after its time ran out.
            /// </summary>
            public double GetTemporaryBoostTime(BoostManager.TemporaryBoostType _type)
            {
                if (temporaryBoosts.ContainsKey(_type))
                {
                    return temporaryBoosts[_type];
                }

                return 0;
            }

            /// <summary>
            /// Dictionary.Remove returns false for a missing key instead of throwing, so discarding
            /// an inactive boost does nothing.
            /// </summary>
            public void DiscardTemporaryBoost(BoostManager.TemporaryBoostType _type)
            {
                temporaryBoosts.Remove(_type);
            }

            /// <summary>
            /// Subtracts the elapsed time from every temporary boost and drops those that run out.
            /// Keys are gathered first and changed afterwards, so the dictionary is not modified
            /// while its Keys are being enumerated. Example: {A: 30, B: 10} with _time 10 leaves
            /// {A: 20}. B is removed because its time is not strictly greater than 10, so a stored
            /// time never reaches exactly 0.
            /// </summary>
            public void ReduceTemporaryBoostTime(double _time)
            {
                var discard_keys = new List<BoostManager.TemporaryBoostType>();
                var reduce_keys = new List<BoostManager.TemporaryBoostType>();

                foreach (var key in temporaryBoosts.Keys)
                {
                    var amount = temporaryBoosts[key];
                    if (amount > _time)
                    {
                        reduce_keys.Add(key);
                    }
                    else
                    {
                        discard_keys.Add(key);
                    }
                }

                foreach (var key in reduce_keys)
                {
                    temporaryBoosts[key] -= _time;
                }

                foreach (var key in discard_keys)
                {
                    temporaryBoosts.Remove(key);
                }
            }


            /// <summary>
            /// Returns a copy, like PermanentBoosts, so callers cannot change the stored flags
            /// through it.
            /// </summary>
            public Dictionary<PermanentPremiumBoostType, bool> PremiumBoosts
            {
                get
                {
                    return new Dictionary<PermanentPremiumBoostType, bool>(premiumBoosts);
                }
            }

            /// <summary>
            /// Always stores true for the type, whether or not it was already present.
            /// </summary>
            public void SetPremiumBoost(PermanentPremiumBoostType _type)
            {
                if(premiumBoosts.ContainsKey(_type))
                {
                    premiumBoosts[_type] = true;
                }
                else
                {
                    premiumBoosts.Add(_type, true);
                }
            }

            /// <summary>
            /// True only when the type is present and its flag is true; a false flag loaded from
            /// the stream or from JSON counts as not owned.
            /// </summary>
            public bool HasPremiumBoost(PermanentPremiumBoostType _type)
            {
                bool equal = true;
                return premiumBoosts.ContainsKey(_type) && premiumBoosts[_type] == equal;
            }

            /// <summary>
            /// Tag 2 layout: the permanent block (int key, int amount), the temporary block (int
            /// key, double time), the bounty rush int, then the premium block (int key, bool flag).
            /// The tag 2 branch of Deserialize reads these in the same order.
            /// </summary>
            public void Serialize(DataStream _stream)
            {
                _stream.Write(2);

                _stream.Write(permanentBoosts.Count);
                foreach (var item in permanentBoosts)
                {
                    _stream.Write((int)item.Key);
                    _stream.Write(item.Value);
                }

                _stream.Write(temporaryBoosts.Count);
                foreach (var item in temporaryBoosts)
                {
                    _stream.Write((int)item.Key);
                    _stream.Write(item.Value);
                }

                _stream.Write(BountyRushCount);

                _stream.Write(premiumBoosts.Count);
                foreach (var item in premiumBoosts)
                {
                    _stream.Write((int)item.Key);
                    _stream.Write(item.Value);
                }
            }

            /// <summary>
            /// A tag 1 stream holds everything except the premium block, so loading one leaves
            /// premiumBoosts as it was. Tag 2 reads all four parts, and any other tag reads nothing
            /// further.
            /// </summary>
            public void Deserialize(DataStream _stream)
            {
                var version = _stream.ReadInt();

                if(version == 1)
                {
                    var c1 = _stream.ReadInt();
                    permanentBoosts.Clear();
                    for (int i = 0; i < c1; i++)
                    {
                        permanentBoosts.Add((BoostType)_stream.ReadInt(), _stream.ReadInt());
                    }

                    var c2 = _stream.ReadInt();
                    temporaryBoosts.Clear();
                    for(int i = 0; i < c2; i++)
                    {
                        temporaryBoosts.Add((BoostManager.TemporaryBoostType)_stream.ReadInt(), _stream.ReadDouble());
                    }

                    BountyRushCount = _stream.ReadInt();
                }

                if(version == 2)
                {
                    var c1 = _stream.ReadInt();
                    permanentBoosts.Clear();
                    for (int i = 0; i < c1; i++)
                    {
                        permanentBoosts.Add((BoostType)_stream.ReadInt(), _stream.ReadInt());
                    }

                    var c2 = _stream.ReadInt();
                    temporaryBoosts.Clear();
                    for(int i = 0; i < c2; i++)
                    {
                        temporaryBoosts.Add((BoostManager.TemporaryBoostType)_stream.ReadInt(), _stream.ReadDouble());
                    }

                    BountyRushCount = _stream.ReadInt();

                    var c3 = _stream.ReadInt();
                    premiumBoosts.Clear();
                    for(int i = 0; i < c3; i++)
                    {
                        // Reading a bool here must match the bool write in Serialize, or the sizes
                        // disagree and every later value in the stream shifts.
                        premiumBoosts.Add((PermanentPremiumBoostType)_stream.ReadInt(), _stream.ReadBool());
                    }
                }
            }

            /// <summary>
            /// Replaces all three maps from the JSON mirror and takes bountyRushCount as given.
            /// </summary>
            public void FromJson(ShipJson.Boost _json)
            {
                permanentBoosts = new Dictionary<BoostType, int>(_json.permanent.Data);
                temporaryBoosts = new Dictionary<BoostManager.TemporaryBoostType, double>(_json.temporary.Data);
                premiumBoosts = new Dictionary<PermanentPremiumBoostType, bool>(_json.premium.Data);

                BountyRushCount = _json.bountyRushCount;
            }
        }
    }

    /// <summary>
    /// Mirrors ShipData in a shape a serializer can store. Every map is a list of entry objects
    /// with k and v members, and the keys of enum-indexed maps are kept as numeric strings.
    /// </summary>
    [System.Serializable]
    public class ShipJson
    {
        public jsonlong v = new jsonlong();
        public Upgrades upgrades = new Upgrades();
        public Fragments fragments = new Fragments();
        public Config config = new Config();
        public Techs techs = new Techs();
        public Markers markers = new Markers();
        public Boost boost = new Boost();

        // Techtree entry
        public ShipDataTechtree techtree = new ShipDataTechtree();

        #region
        bool open = false;
        public void Draw()
        {
        }
        #endregion

        [System.Serializable]
        public class Upgrades
        {
            /// <summary>
            /// Holds the entries as stored; the Levels getter turns them into a dictionary.
            /// </summary>
            public List<UpgradesEntry> data = new List<UpgradesEntry>();
            /// <summary>
            /// Builds a new dictionary on each call by parsing each key as an int and casting it to
            /// ShipPropertyType. Keys that are not integers are skipped without error. Keys "3" and
            /// "03" both parse to 3, so the second Add throws.
            /// </summary>
            public Dictionary<ShipPropertyType, int> Levels
            {
                get
                {
                    Dictionary<ShipPropertyType, int> levels = new Dictionary<ShipPropertyType, int>();
                    for (int i = 0; i < data.Count; i++)
                    {
                        if(int.TryParse(data[i].k, out int index))
                        {
                            var ship_property = (ShipPropertyType)index;
                            levels.Add(ship_property, data[i].v);
                        }
                    }

                    return levels;
                }
            }

            #region
            bool open = false;
            public void Draw()
            {
            }
            #endregion

            [System.Serializable]
            public class UpgradesEntry : GenericKV<string, int> { }
        }

        [System.Serializable]
        public class Fragments
        {
            public List<FragmentsEntry> data = new List<FragmentsEntry>();
            /// <summary>
            /// Ids are used as keys without parsing, so every entry is kept; a repeated id throws
            /// from Add.
            /// </summary>
            public Dictionary<string, int> Items
            {
                get
                {
                    Dictionary<string, int> items = new Dictionary<string, int>();
                    for (int i = 0; i < data.Count; i++)
                    {
                        items.Add(data[i].k, data[i].v);
                    }

                    return items;
                }
            }

            #region
            bool open = true;
            public void Draw()
            {
            }
            #endregion

            [System.Serializable]
            public class FragmentsEntry : GenericKV<string, int> { }
        }

        [System.Serializable]
        public class Config
        {
            public Parts parts = new Parts();
            public Styles styles = new Styles();

            #region
            bool open = true;
            public void Draw()
            {
            }
            #endregion

            [System.Serializable]
            public class Parts
            {
                public List<PartsEntry> data = new List<PartsEntry>();
                /// <summary>
                /// Parses the same way as Upgrades.Levels: numeric string keys become ShipPartType,
                /// other keys are dropped, and the values are the part ids.
                /// </summary>
                public Dictionary<ShipPartType, string> Items
                {
                    get
                    {
                        Dictionary<ShipPartType, string> items = new Dictionary<ShipPartType, string>();
                        for (int i = 0; i < data.Count; i++)
                        {
                            if(int.TryParse(data[i].k, out int part_type))
                            {
                                var p = (ShipPartType)part_type;
                                items.Add(p, data[i].v);
                            }
                        }

                        return items;
                    }
                }

                #region
                bool open = true;
                public void Draw()
                {
                }
                #endregion

                [System.Serializable]
                public class PartsEntry : GenericKV<string, string> { }
            }

            [System.Serializable]
            public class Styles
            {
                public List<StylesEntry> data = new List<StylesEntry>();
                /// <summary>
                /// Converts both key and value: the key from a numeric string, and the int value by
                /// a cast to ShipColorStyle with no check that it names a defined style.
                /// </summary>
                public Dictionary<ShipPartType, ShipColorStyle> Items
                {
                    get
                    {
                        Dictionary<ShipPartType, ShipColorStyle> items = new Dictionary<ShipPartType, ShipColorStyle>();
                        for (int i = 0; i < data.Count; i++)
                        {
                            if (int.TryParse(data[i].k, out int part_type))
                            {
                                var p = (ShipPartType)part_type;
                                items.Add(p, (ShipColorStyle)data[i].v);
                            }
                        }

                        return items;
                    }
                }

                #region
                bool open = true;
                public void Draw()
                {
                }
                #endregion

                [System.Serializable]
                public class StylesEntry : GenericKV<string, int> { }
            }
        }

        [System.Serializable]
        public class Techs
        {
            public List<TechEntry> data = new List<TechEntry>();
            /// <summary>
            /// Slot keys are already ints here, so no entry is skipped; a repeated slot throws from
            /// Add.
            /// </summary>
            public Dictionary<int, string> Items
            {
                get
                {
                    Dictionary<int, string> assigned = new Dictionary<int, string>();
                    for (int i = 0; i < data.Count; i++)
                    {
                        assigned.Add(data[i].k, data[i].v);
                    }

                    return assigned;
                }
            }

            #region
            bool open = true;
            public void Draw()
            {
            }
            #endregion

            [System.Serializable]
            public class TechEntry : GenericKV<int, string> { }
        }

        [System.Serializable]
        public class Markers
        {
            public Parts parts = new Parts();
            /// <summary>
            /// Markers.FromJson copies these seen tech ids as a list, so any duplicates here stay
            /// duplicates there.
            /// </summary>
            public List<string> tech = new List<string>();

            #region
            bool open = true;
            bool openTech = true;
            public void Draw()
            {
            }
            #endregion

            [System.Serializable]
            public class Parts
            {
                public List<PartsEntry> data = new List<PartsEntry>();
                /// <summary>
                /// Like Fragments.Items, keeps every entry with its string id as given and throws
                /// on a repeated id.
                /// </summary>
                public Dictionary<string, int> Items
                {
                    get
                    {
                        Dictionary<string, int> items = new Dictionary<string, int>();
                        for (int i = 0; i < data.Count; i++)
                        {
                            items.Add(data[i].k, data[i].v);
                        }

                        return items;
                    }
                }

                #region
                bool open = true;
                public void Draw()
                {
                }
                #endregion

                [System.Serializable]
                public class PartsEntry : GenericKV<string, int> { }
            }
        }

        [System.Serializable]
        public class Boost
        {
            /// <summary>
            /// FromJson copies this straight into Boosts.BountyRushCount.
            /// </summary>
            public int bountyRushCount;
            public Permanent permanent = new Permanent();
            public Temporary temporary = new Temporary();
            public Premium premium = new Premium();

            #region
            bool open = true;
            public void Draw()
            {
            }
            #endregion

            [System.Serializable]
            public class Permanent
            {
                public List<entry> data = new List<entry>();
                /// <summary>
                /// Parses each key as an int into BoostType and skips non-numeric keys; index is
                /// reset for each entry but used only when parsing succeeds.
                /// </summary>
                public Dictionary<BoostType, int> Data
                {
                    get
                    {
                        Dictionary<BoostType, int> items = new Dictionary<BoostType, int>();

                        foreach(var item in data)
                        {
                            int index = 0;
                            if(int.TryParse(item.k, out index))
                            {
                                items.Add((BoostType)index, item.v);
                            }
                        }

                        return items;
                    }
                }

                #region
                bool open = true;
                public void Draw()
                {
                }
                #endregion

                [System.Serializable]
                public class entry : GenericKV<string, int> { }
            }
            [System.Serializable]
            public class Temporary
            {
                public List<entry> data = new List<entry>();
                /// <summary>
                /// Works like Permanent.Data but with double values, which are the remaining times
                /// that ReduceTemporaryBoostTime counts down.
                /// </summary>
                public Dictionary<BoostManager.TemporaryBoostType, double> Data
                {
                    get
                    {
                        Dictionary<BoostManager.TemporaryBoostType, double> items = new Dictionary<BoostManager.TemporaryBoostType, double>();

                        foreach (var item in data)
                        {
                            int index = 0;
                            if (int.TryParse(item.k, out index))
                            {
                                items.Add((BoostManager.TemporaryBoostType)index, item.v);
                            }
                        }

                        return items;
                    }
                }

                #region
                bool open = true;
                public void Draw()
                {
                }
                #endregion

                [System.Serializable]
                public class entry : GenericKV<string, double> { }
            }

            [System.Serializable]
            public class Premium
            {
                public List<entry> data = new List<entry>();
                /// <summary>
                /// Parses keys the same way for the premium flags; an entry whose v is false is
                /// kept and reads as not owned through HasPremiumBoost.
                /// </summary>
                public Dictionary<PermanentPremiumBoostType, bool> Data
                {
                    get
                    {
                        Dictionary<PermanentPremiumBoostType, bool> items = new Dictionary<PermanentPremiumBoostType, bool>();

                        foreach(var item in data)
                        {
                            int index = 0;
                            if(int.TryParse(item.k, out index))
                            {
                                items.Add((PermanentPremiumBoostType)index, item.v);
                            }
                        }

                        return items;
                    }
                }

                #region
                bool open = true;
                public void Draw()
                {
                }
                #endregion

                [System.Serializable]
                public class entry : GenericKV<string, bool> { }
            }
        }
    }
}
