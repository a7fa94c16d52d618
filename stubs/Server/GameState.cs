// Stand-in for the game's backend: the part of a player's game DB that can be read off the transactions the game
// uploads. The server cannot run the game's C# transactions and no request uploads a partition, so each transaction's
// JSON fields are applied here the way the transaction's Apply (src/transaction/*Transaction*.cs) changes the same
// values: the wallet, the sector progress, the player name and install meta, the tutorial keys, the friend lists, and
// the ids of handled queue messages, dev messages and viewed broadcasts. Everything else (items, ship, research,
// events, achievements, statistics counters) is not derived and restores as a fresh DB has it.
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Server
{
    public class GameState
    {
        // InventoryCurrencies
        public double Credits;
        public double Crystals;
        public double DarkMatter;
        public double CollectedDarkMatter;

        // Statistics.Progress and Statistics.Meta
        public int Sector;
        public int HighestSector;
        public int Dimension;
        public string InstallVersion = string.Empty;
        public string AbGroup = string.Empty;
        public string Name = string.Empty;
        public bool DsvgoAccepted;

        // TutorialData: key -> {c: 1 bool, 2 int, 3 unix seconds; vb; vi}
        private List<string> tutorialKeys = new List<string>();
        private Dictionary<string, JsonObject> tutorial = new Dictionary<string, JsonObject>();

        // InventoryFriends: friend ids; pending invites as {id, ts}
        public List<string> Friends = new List<string>();
        public List<KeyValuePair<string, int>> Outgoing = new List<KeyValuePair<string, int>>();
        public List<KeyValuePair<string, int>> Incoming = new List<KeyValuePair<string, int>>();

        // MQMessages, Messages.devMessages, Messages.broadcast
        public List<string> MqAcks = new List<string>();
        public List<string> DevMsgAcks = new List<string>();
        public List<string> BroadcastsViewed = new List<string>();

        /// <summary>
        /// The version steps a transaction takes (its DBIncrement): the merge count that mergeable transactions carry in
        /// "dbi", the number of used techs for UseTech, 1 otherwise.
        /// </summary>
        public static ulong Increment(int _cmd, JsonElement _t)
        {
            if (_cmd == 21)
            {
                return (ulong)Json.ArrayLength(_t, "te");
            }
            if (Json.Has(_t, "dbi"))
            {
                return (ulong)Json.Int(_t, "dbi");
            }
            return 1;
        }

        public void Apply(int _cmd, JsonElement _t)
        {
            switch (_cmd)
            {
                case 1:   // InitGame
                case 66:  // InitGame_v2
                case 104: // InitGame_v3
                    InstallVersion = Json.String(_t, "gv") ?? string.Empty;
                    if (_cmd != 1)
                    {
                        AbGroup = Json.String(_t, "ab") ?? string.Empty;
                    }
                    if (Json.Int(_t, "v") == 1)
                    {
                        setSector(1);
                        Dimension = 1;
                    }
                    break;
                case 2:   // KillLevelEnemy
                    Credits += Json.Double(_t, "cr");
                    break;
                case 3:   // UpgradeShipProperty: all or nothing, as in its Apply
                    if (Credits >= Json.Double(_t, "co"))
                    {
                        Credits -= Json.Double(_t, "co");
                    }
                    break;
                case 4:   // SetTutorial
                    setTutorial(Json.String(_t, "key"), Json.Int(_t, "c"), Json.Bool(_t, "vb"), Json.Int(_t, "vi"));
                    break;
                case 5:   // CompleteSector
                case 59:  // CompleteSector_v2
                    Credits += Json.Double(_t, "cr");
                    CollectedDarkMatter += Json.Double(_t, "dm");
                    setSector(Sector + 1);
                    break;
                case 6:   // UseRepairKit: crystals only when no item was used
                    if (!Json.Bool(_t, "wi"))
                    {
                        Crystals -= Json.Double(_t, "co");
                    }
                    break;
                case 9:   // DailyReward: type 1 = Crystals
                    if (Json.Int(_t, "t") == 1)
                    {
                        Crystals += Json.Double(_t, "co");
                    }
                    break;
                case 13:  // BuyShopBundle: cost in currency cu
                    addCurrency(Json.Int(_t, "cu"), -Json.Double(_t, "co"));
                    break;
                case 18:  // OfflineProgression
                case 62:  // OfflineProgression_v2
                    Credits += Json.Double(_t, "cr");
                    CollectedDarkMatter += Json.Double(_t, "dm");
                    setSector(Json.Int(_t, "se"));
                    break;
                case 20:  // ObjectiveReward
                    Crystals += Json.Double(_t, "co");
                    break;
                case 22:  // OpenChest
                case 88:  // OpenChest_v2: reward type 0 = currency
                    if (Json.Int(_t, "t") == 0)
                    {
                        addCurrency(Json.Int(_t, "cu"), Json.Double(_t, "co"));
                    }
                    break;
                case 24:  // DimensionJump
                    Credits = 0;
                    DarkMatter += Json.Double(_t, "dm") * Json.Double(_t, "fa");
                    CollectedDarkMatter = 0;
                    setSector(1);
                    Dimension++;
                    break;
                case 25:  // BuyDarkMatterUpgrade
                    DarkMatter -= Json.Double(_t, "dm");
                    break;
                case 27:  // FreeCrystalsAdViewed
                    Crystals += Json.Double(_t, "cr");
                    break;
                case 28:  // MigrateWallet: overwrites
                    Credits = Json.Double(_t, "cr");
                    Crystals = Json.Double(_t, "cy");
                    DarkMatter = Json.Double(_t, "dm");
                    CollectedDarkMatter = Json.Double(_t, "cdm");
                    break;
                case 29:  // MigrateTutorial
                    foreach (JsonElement entry in Json.Array(_t, "da"))
                    {
                        setTutorial(Json.String(entry, "key"), Json.Int(entry, "c"), Json.Bool(entry, "vb"), Json.Int(entry, "vi"));
                    }
                    break;
                case 30:  // MigrateProgress
                    setSector(Json.Int(_t, "se"));
                    HighestSector = Json.Int(_t, "hs");
                    Dimension = Json.Int(_t, "di");
                    break;
                case 39:  // TakeAchievement
                    Crystals += Json.Double(_t, "cr");
                    break;
                case 41:  // DevMsg
                case 63:  // DevMsg_v2
                case 92:  // DevMsg_v3
                    Crystals += Json.Double(_t, "cr");
                    DarkMatter += Json.Double(_t, "dm");
                    addOnce(DevMsgAcks, Json.String(_t, "id"));
                    break;
                case 42:  // MigrateDevMsg
                    foreach (JsonElement id in Json.Array(_t, "msg"))
                    {
                        addOnce(DevMsgAcks, id.GetString());
                    }
                    break;
                case 49:  // ViewBroadcast
                    foreach (JsonElement id in Json.Array(_t, "me"))
                    {
                        addOnce(BroadcastsViewed, id.GetString());
                    }
                    break;
                case 53:  // OneTimeReward: its id is also set as a tutorial key
                    setTutorial(Json.String(_t, "id"), 1, true, 0);
                    Crystals += Json.Double(_t, "cr");
                    break;
                case 55:  // SetPlayerName
                    Name = Json.String(_t, "na") ?? string.Empty;
                    break;
                case 60:  // TakeEventReward
                case 83:  // TakeEventReward_v2: currencies as [{k: currency, v: amount}]
                    foreach (JsonElement pair in Json.Array(_t, "cu"))
                    {
                        addCurrency(Json.Int(pair, "k"), Json.Double(pair, "v"));
                    }
                    break;
                case 65:  // WheelOfFortune: reward type 0 = currency
                    if (Json.Int(_t, "rt") == 0)
                    {
                        addCurrency(Json.Int(_t, "rc"), Json.Double(_t, "ra"));
                    }
                    break;
                case 67:  // InviteFriend
                    addInvite(Outgoing, Json.String(_t, "id"), Json.Int(_t, "time"));
                    break;
                case 68:  // MQFriendsMgmtInvite
                    addInvite(Incoming, Json.String(_t, "id"), Json.Int(_t, "time"));
                    addOnce(MqAcks, Json.String(_t, "msg"));
                    break;
                case 69:  // AcceptFriendInvite
                case 80:  // AcceptFriendInvite_v2: the incoming invite stays, as in its Apply
                    addOnce(Friends, Json.String(_t, "id"));
                    addOnce(MqAcks, Json.String(_t, "msg"));
                    break;
                case 70:  // DenyFriendInvite
                    removeInvite(Incoming, Json.String(_t, "id"));
                    Friends.Remove(Json.String(_t, "id"));
                    break;
                case 81:  // DenyFriendInvite_v2
                    Friends.Remove(Json.String(_t, "id"));
                    addOnce(MqAcks, Json.String(_t, "msg"));
                    break;
                case 71:  // MQFriendsMgmtInviteAccepted: a friend only if the invite was sent
                    if (removeInvite(Outgoing, Json.String(_t, "id")))
                    {
                        addOnce(Friends, Json.String(_t, "id"));
                    }
                    addOnce(MqAcks, Json.String(_t, "msg"));
                    break;
                case 72:  // MQFriendsMgmtInviteDenied
                    removeInvite(Outgoing, Json.String(_t, "id"));
                    Friends.Remove(Json.String(_t, "id"));
                    addOnce(MqAcks, Json.String(_t, "msg"));
                    break;
                case 73:  // AbortFriendInvite
                case 75:  // CancelFriendship
                    removeInvite(Outgoing, Json.String(_t, "id"));
                    Friends.Remove(Json.String(_t, "id"));
                    break;
                case 74:  // MQFriendsMgmtInviteAborted
                case 76:  // MQFriendsMgmtFriendshipCanceled
                    removeInvite(Incoming, Json.String(_t, "id"));
                    Friends.Remove(Json.String(_t, "id"));
                    addOnce(MqAcks, Json.String(_t, "msg"));
                    break;
                case 78:  // TakeFriendGift
                    addOnce(MqAcks, Json.String(_t, "msg"));
                    break;
                case 79:  // RemoveExpiredMQMessages: ids are "<unix seconds>_...", read from their first ten characters
                    int before = Json.Int(_t, "time");
                    MqAcks.RemoveAll(delegate(string _id) {
                        int seconds;
                        return _id.Length >= 10 && int.TryParse(_id.Substring(0, 10), out seconds) && seconds < before;
                    });
                    break;
                case 86:  // RefillEnergy
                    Crystals -= Json.Double(_t, "cr");
                    break;
                case 97:  // BuyMineralChest
                case 102: // BuyMineralChest_v2: payment type 2 = Crystals
                    if (Json.Int(_t, "pt") == 2)
                    {
                        Crystals -= Json.Double(_t, "ca");
                    }
                    break;
                case 100: // SpeedupResearch: cost type 1 = currency, currency 1 = Crystals
                    if (Json.Int(_t, "ct") == 1 && Json.Int(_t, "cu") == 1)
                    {
                        Crystals -= Json.Double(_t, "co");
                    }
                    break;
                case 106: // AcceptDSGVO: accepted whatever it carries, as in its Apply
                    DsvgoAccepted = true;
                    break;
                // PremiumPurchase (17, 57, 64, 91, 101) grants only for a receipt that validates, and the server stand-in
                // validates none; the CHEAT_ transactions change nothing in their Apply. Neither touches the state here.
            }
        }

        private void setSector(int _sector)
        {
            Sector = _sector;
            if (HighestSector < _sector)
            {
                HighestSector = _sector;
            }
        }

        /// <summary>
        /// WalletManager.Currency: 0 Credits, 1 Crystals, 2 DarkMatter.
        /// </summary>
        private void addCurrency(int _currency, double _amount)
        {
            switch (_currency)
            {
                case 0: Credits += _amount; break;
                case 1: Crystals += _amount; break;
                case 2: DarkMatter += _amount; break;
            }
        }

        private void setTutorial(string _key, int _c, bool _vb, int _vi)
        {
            if (_key == null)
            {
                return;
            }
            if (!tutorial.ContainsKey(_key))
            {
                tutorialKeys.Add(_key);
            }
            tutorial[_key] = new JsonObject { ["c"] = _c, ["vb"] = _vb, ["vi"] = _vi };
        }

        private static void addOnce(List<string> _list, string _id)
        {
            if (_id != null && !_list.Contains(_id))
            {
                _list.Add(_id);
            }
        }

        private static void addInvite(List<KeyValuePair<string, int>> _invites, string _id, int _time)
        {
            if (_id != null && _invites.FindIndex(p => p.Key == _id) < 0)
            {
                _invites.Add(new KeyValuePair<string, int>(_id, _time));
            }
        }

        private static bool removeInvite(List<KeyValuePair<string, int>> _invites, string _id)
        {
            return _invites.RemoveAll(p => p.Key == _id) > 0;
        }

        public bool IsFriendOrInvited(string _userId)
        {
            return Friends.Contains(_userId) || Outgoing.FindIndex(p => p.Key == _userId) >= 0;
        }

        /// <summary>
        /// The partition as the game's *Json class reads it (SyncDownContext parses it with JsonUtility and hands it to
        /// TransactionDBManager.Overwrite*Data); only the derived fields are written, the rest keep the class defaults.
        /// </summary>
        public JsonObject Partition(string _partitionId, ulong _version)
        {
            JsonObject partition = new JsonObject { ["partitionId"] = _partitionId, ["v"] = Json.Long(_version) };
            switch (_partitionId)
            {
                case "inventory":
                    partition["currencies"] = new JsonObject
                    {
                        ["credits"] = Json.Number(Credits),
                        ["crystals"] = Json.Number(Crystals),
                        ["darkMatter"] = Json.Number(DarkMatter),
                        ["collectedDarkMatter"] = Json.Number(CollectedDarkMatter)
                    };
                    partition["friends"] = new JsonObject
                    {
                        ["friends"] = strings(Friends),
                        ["outgoing"] = invites(Outgoing),
                        ["incoming"] = invites(Incoming)
                    };
                    break;
                case "tutorial":
                    JsonArray data = new JsonArray();
                    foreach (string key in tutorialKeys)
                    {
                        data.Add(new JsonObject { ["k"] = key, ["v"] = tutorial[key].DeepClone() });
                    }
                    partition["values"] = new JsonObject { ["data"] = data };
                    break;
                case "statistics":
                    partition["progress"] = new JsonObject
                    {
                        ["sector"] = Sector,
                        ["highestSector"] = HighestSector,
                        ["dimension"] = Dimension
                    };
                    partition["meta"] = new JsonObject
                    {
                        ["installVersion"] = InstallVersion,
                        ["abGroup"] = AbGroup,
                        ["name"] = Name,
                        ["dsvgoAccepted"] = DsvgoAccepted
                    };
                    break;
                case "messages":
                    partition["devMessages"] = strings(DevMsgAcks);
                    partition["broadcast"] = strings(BroadcastsViewed);
                    break;
                case "mqMessages":
                    partition["ack"] = strings(MqAcks);
                    break;
            }
            return partition;
        }

        private static JsonArray strings(List<string> _list)
        {
            JsonArray array = new JsonArray();
            foreach (string s in _list)
            {
                array.Add(s);
            }
            return array;
        }

        private static JsonArray invites(List<KeyValuePair<string, int>> _invites)
        {
            JsonArray array = new JsonArray();
            foreach (KeyValuePair<string, int> invite in _invites)
            {
                array.Add(new JsonObject { ["id"] = invite.Key, ["ts"] = invite.Value });
            }
            return array;
        }
    }
}
