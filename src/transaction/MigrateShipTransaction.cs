/*
 * Moves a whole ship state into ShipData in one transaction: upgrade levels, techs per slot,
 * fragment counts, seen markers, and the selected part and colour style per part type. Callers
 * fill the seven collections through the Set and Add methods. The collections are stored as seven
 * count-prefixed sections in a DataStream, or as seven JSON lists of key/value pair objects. Apply
 * replays each collection into its ShipData area and then sets the "SHIP" migration flag.
 * CheckPreConditions checks that flag, so the transaction is accepted only before it is set.
 */
using System.Collections.Generic;
using aldetor.config;
using UnityEngine;

namespace aldetor.transaction {
    public class MigrateShipTransaction : TransactionV1 {
        /// <summary>
        /// The enum-keyed dictionaries here and below store their keys as ints in both the binary
        /// and JSON forms, and the keys are cast back to the enum on load.
        /// </summary>
        private Dictionary<ShipPropertyType, int> upgrades = new Dictionary<ShipPropertyType, int>();
        private Dictionary<int, string> techs = new Dictionary<int, string>();
        private Dictionary<string, int> fragments = new Dictionary<string, int>();
        /// <summary>
        /// A list rather than a dictionary. Only AddSeenTech filters out duplicates, while
        /// Deserialize and fromJson take the entries as stored.
        /// </summary>
        private List<string> seenTechs = new List<string>();
        private Dictionary<string, int> seenShipParts = new Dictionary<string, int>();
        private Dictionary<ShipPartType, string> selectedShipPart = new Dictionary<ShipPartType, string>();
        private Dictionary<ShipPartType, ShipColorStyle> selectedShipStyle = new Dictionary<ShipPartType, ShipColorStyle>();
        
        public MigrateShipTransaction() {
            
        }
        
        /// <summary>
        /// Each Set method here overwrites the earlier value for the same key, so the last call
        /// wins.
        /// </summary>
        public void SetShipUpgrade(ShipPropertyType _type, int _level) {
            if (upgrades.ContainsKey(_type)) {
                upgrades[_type] = _level;
            } else {
                upgrades.Add(_type, _level);
            }
        }
        
        /// <summary>
        /// A null or empty id is stored as the literal "&lt;empty&gt;". techs therefore never gets
        /// a null or empty id from this method, and that literal is what Serialize, ToJson and
        /// AssignTech receive. For example, SetTech(2, null) stores slot 2 as "&lt;empty&gt;".
        /// </summary>
        public void SetTech(int _slot, string _id) {
            if (string.IsNullOrEmpty(_id)) {
                _id = "<empty>";
            }
            
            if (techs.ContainsKey(_slot)) {
                techs[_slot] = _id;
            } else {
                techs.Add(_slot, _id);
            }
        }
        
        public void SetFragment(string _id, int _count) {
            if (fragments.ContainsKey(_id)) {
                fragments[_id] = _count;
            } else {
                fragments.Add(_id, _count);
            }
        }

        /// <summary>
        /// List.Contains scans the whole list, so each call costs time proportional to the number
        /// of seen techs, and an id added twice is kept once.
        /// </summary>
        public void AddSeenTech(string _id) {
            if (seenTechs.Contains(_id) == false) {
                seenTechs.Add(_id);
            }
        }
        
        public void SetSeenShipPart(string _id, int _tier) {
            if (seenShipParts.ContainsKey(_id)) {
                seenShipParts[_id] = _tier;
            } else {
                seenShipParts.Add(_id, _tier);
            }
        }
        
        public void SetSelectedShipPart(ShipPartType _type, string _id) {
            if (selectedShipPart.ContainsKey(_type)) {
                selectedShipPart[_type] = _id;
            } else {
                selectedShipPart.Add(_type, _id);
            }
        }
        
        public void SetSelectedShipStyle(ShipPartType _type, ShipColorStyle _style) {
            if (selectedShipStyle.ContainsKey(_type)) {
                selectedShipStyle[_type] = _style;
            } else {
                selectedShipStyle.Add(_type, _style);
            }
        }

        public override int DBIncrement {
            get { return 1; }
        }

        /// <summary>
        /// The seven sections are always written in this order: upgrades, techs, fragments,
        /// seenTechs, seenShipParts, selectedShipPart, selectedShipStyle. Each starts with its
        /// count. For example, one upgrade at level 3 and no other data writes 1, the enum int and
        /// 3, followed by six zero counts. Deserialize must keep the same order and the same value
        /// types.
        /// </summary>
        public override void Serialize(DataStream _stream) {
            base.Serialize(_stream);

            _stream.Write(upgrades.Count);
            foreach (KeyValuePair<ShipPropertyType,int> entry in upgrades) {
                _stream.Write((int)entry.Key);
                _stream.Write(entry.Value);
            }
            
            _stream.Write(techs.Count);
            foreach (KeyValuePair<int,string> entry in techs) {
                _stream.Write(entry.Key);
                _stream.Write(entry.Value);
            }
            
            _stream.Write(fragments.Count);
            foreach (KeyValuePair<string,int> entry in fragments) {
                _stream.Write(entry.Key);
                _stream.Write(entry.Value);
            }
            
            _stream.Write(seenTechs.Count);
            for (int index = 0; index < seenTechs.Count; index++) {
                _stream.Write(seenTechs[index]);
            }
            
            _stream.Write(seenShipParts.Count);
            foreach (KeyValuePair<string,int> entry in seenShipParts) {
                _stream.Write(entry.Key);
                _stream.Write(entry.Value);
            }
            
            _stream.Write(selectedShipPart.Count);
            foreach (KeyValuePair<ShipPartType,string> entry in selectedShipPart) {
                _stream.Write((int)entry.Key);
                _stream.Write(entry.Value);
            }
            
            _stream.Write(selectedShipStyle.Count);
            // Both the part type and the colour style are enums and are written as plain ints.
            foreach (KeyValuePair<ShipPartType,ShipColorStyle> entry in selectedShipStyle) {
                _stream.Write((int)entry.Key);
                _stream.Write((int)entry.Value);
            }
        }

        /// <summary>
        /// Each section clears its collection before filling it, so loading replaces earlier
        /// contents instead of merging with them. A key repeated within a dictionary section makes
        /// Dictionary.Add throw.
        /// </summary>
        public override void Deserialize(DataStream _stream) {
            base.Deserialize(_stream);

            int count = _stream.ReadInt();
            upgrades.Clear();
            for (var i = 0; i < count; i++) {
                // The enum cast does not check that the int names a defined member; it keeps
                // whatever value was stored.
                ShipPropertyType type = (ShipPropertyType) _stream.ReadInt();
                int lvl = _stream.ReadInt();
                upgrades.Add(type, lvl);
            }
            
            int techCount = _stream.ReadInt();
            techs.Clear();
            for (var i = 0; i < techCount; i++) {
                int slot = _stream.ReadInt();
                string techId = _stream.ReadString();
                techs.Add(slot, techId);
            }

            int fragmentCount = _stream.ReadInt();
            fragments.Clear();
            for (var i = 0; i < fragmentCount; i++) {
                string id = _stream.ReadString();
                int amount = _stream.ReadInt();
                fragments.Add(id, amount);
            }
            
            int seenTechCount = _stream.ReadInt();
            seenTechs.Clear();
            for (var i = 0; i < seenTechCount; i++) {
                seenTechs.Add(_stream.ReadString());
            }
            
            int seenShipPartsCount = _stream.ReadInt();
            seenShipParts.Clear();
            for (var i = 0; i < seenShipPartsCount; i++) {
                string id = _stream.ReadString();
                int tier = _stream.ReadInt();
                seenShipParts.Add(id, tier);
            }
            
            int selectedShipPartCount = _stream.ReadInt();
            selectedShipPart.Clear();
            for (var i = 0; i < selectedShipPartCount; i++) {
                ShipPartType type = (ShipPartType)_stream.ReadInt();
                string id = _stream.ReadString();
                selectedShipPart.Add(type, id);
            }
            
            int selectedShipStyleCount = _stream.ReadInt();
            selectedShipStyle.Clear();
            for (var i = 0; i < selectedShipStyleCount; i++) {
                ShipPartType type = (ShipPartType)_stream.ReadInt();
                ShipColorStyle style = (ShipColorStyle)_stream.ReadInt();
                selectedShipStyle.Add(type, style);
            }
        }

        /// <summary>
        /// JsonUtility cannot serialize dictionaries, so each collection becomes a list of pair
        /// objects with k and v fields. The keys map as follows: up is upgrades, te is techs, fr is
        /// fragments, st is seenTechs, ssp is seenShipParts, sp is selectedShipPart, ss is
        /// selectedShipStyle.
        /// </summary>
        [System.Serializable]
        public class json : TransactionV1Json {
            public List<jsonIntInt> up = new List<jsonIntInt>();
            public List<jsonIntString> te = new List<jsonIntString>();
            public List<jsonStringInt> fr = new List<jsonStringInt>();
            public List<string> st = new List<string>();
            public List<jsonStringInt> ssp = new List<jsonStringInt>();
            public List<jsonIntString> sp = new List<jsonIntString>();
            public List<jsonIntInt> ss = new List<jsonIntInt>();
            public json(TransactionV1 _transaction) : base(_transaction) {
            }
        }

        /// <summary>
        /// Enum keys and the colour style are cast to int so they fit the int slots of jsonIntInt
        /// and jsonIntString. fromJson casts them back.
        /// </summary>
        public override string ToJson() {
            json js = new json(this);

            //upgrades
            foreach (KeyValuePair<ShipPropertyType, int> entry in upgrades) {
                js.up.Add(new jsonIntInt((int) entry.Key, entry.Value));
            }
            
            //techs
            foreach (KeyValuePair<int,string> entry in techs) {
                js.te.Add(new jsonIntString(entry.Key, entry.Value));
            }
            
            //fragments
            foreach (KeyValuePair<string,int> entry in fragments) {
                js.fr.Add(new jsonStringInt(entry.Key, entry.Value));
            }
            
            //technology seen
            foreach (string entry in seenTechs) {
                js.st.Add(entry);
            }
            
            //ship part seen
            foreach (KeyValuePair<string,int> entry in seenShipParts) {
                js.ssp.Add(new jsonStringInt(entry.Key, entry.Value));
            }
            
            //selected part
            foreach (KeyValuePair<ShipPartType,string> entry in selectedShipPart) {
                js.sp.Add(new jsonIntString((int) entry.Key, entry.Value));
            }
            
            //selected style
            foreach (KeyValuePair<ShipPartType,ShipColorStyle> entry in selectedShipStyle) {
                js.ss.Add(new jsonIntInt((int) entry.Key, (int) entry.Value));
            }
            
            return JsonUtility.ToJson(js);
        }

        /// <summary>
        /// After the shared fields are restored, each dictionary and the list is cleared and
        /// refilled from its JSON list. A JSON list with a repeated key makes Dictionary.Add throw,
        /// just as a repeated key does in Deserialize.
        /// </summary>
        public override void fromJson(string _json) {
            json js = JsonUtility.FromJson<json>(_json);
            fromJson(js);

            upgrades.Clear();
            foreach (jsonIntInt entry in js.up) {
                upgrades.Add((ShipPropertyType) entry.k, entry.v);
            }

            techs.Clear();
            foreach (jsonIntString entry in js.te) {
                techs.Add(entry.k, entry.v);
            }
            
            fragments.Clear();
            foreach (jsonStringInt entry in js.fr) {
                fragments.Add(entry.k, entry.v);
            }
            
            seenTechs.Clear();
            foreach (string entry in js.st) {
                seenTechs.Add(entry);
            }

            seenShipParts.Clear();
            foreach (jsonStringInt entry in js.ssp) {
                seenShipParts.Add(entry.k, entry.v);
            }

            selectedShipPart.Clear();
            foreach (jsonIntString entry in js.sp) {
                selectedShipPart.Add((ShipPartType) entry.k, entry.v);
            }
            
            selectedShipStyle.Clear();
            foreach (jsonIntInt entry in js.ss) {
                selectedShipStyle.Add((ShipPartType) entry.k, (ShipColorStyle) entry.v);
            }
        }

        public override bool CanBeMerged(TransactionV1 _other) {
            return false;
        }

        public override void Merge(TransactionV1 _other) {
        }

        public override bool CheckPreConditions(TransactionDB _db) {
            return !_db.Statistics.migration.IsMigrated("SHIP");
        }

        /// <summary>
        /// The collections are applied in the same order they are serialized. An "&lt;empty&gt;"
        /// tech id from SetTech is passed to AssignTech as it is. _reApply is not read.
        /// </summary>
        public override void Apply(TransactionDB _db, bool _reApply) {
            foreach (KeyValuePair<ShipPropertyType,int> upgrade in upgrades) {
                _db.ShipData.upgrades.SetLevel(upgrade.Key, upgrade.Value);
            }
            
            foreach (KeyValuePair<int,string> tech in techs) {
                _db.ShipData.techs.AssignTech(tech.Key, tech.Value);
            }
            
            foreach (KeyValuePair<string,int> fragment in fragments) {
                _db.ShipData.fragments.Set(fragment.Key, fragment.Value);
            }
            
            foreach (string id in seenTechs) {
                _db.ShipData.markers.MarkTechSeen(id);
            }
            
            foreach (KeyValuePair<string,int> entry in seenShipParts) {
                _db.ShipData.markers.MarkShipPartSeen(entry.Key, entry.Value);
            }
            
            foreach (KeyValuePair<ShipPartType,string> entry in selectedShipPart) {
                _db.ShipData.config.AssignPart(entry.Key, entry.Value);
            }
            
            foreach (KeyValuePair<ShipPartType,ShipColorStyle> entry in selectedShipStyle) {
                _db.ShipData.config.AssignStyle(entry.Key, entry.Value);

            }
            
            // The flag is set last, after all ShipData writes, and is set even if every collection
            // is empty.
            _db.Statistics.migration.SetMigrated("SHIP");
        }
    }
}
