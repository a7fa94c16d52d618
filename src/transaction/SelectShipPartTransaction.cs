/*
 * Records the chosen ship part id and colour style for each part type, and writes them into the
 * ship config of TransactionDB when applied. Callers fill it through SelectShipPart and
 * SelectShipColor, where a later choice for the same type replaces the earlier one. The two maps
 * and mergeCount go through the binary stream or through JSON and are rebuilt on reading.
 * Consecutive selections can be merged into one: the other transaction's choices override ours and
 * the counts add up. DBIncrement reports that count, so a merged transaction still counts as every
 * selection it absorbed.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using aldetor.config;

namespace aldetor.transaction {
	public class SelectShipPartTransaction : TransactionV1 {
		/// <summary>
		/// Keyed by part type, so only one part id per type is kept; Serialize, ToJson, Merge and
		/// Apply all walk this map.
		/// </summary>
		private Dictionary<ShipPartType, string> selectedParts = new Dictionary<ShipPartType, string>();
		private Dictionary<ShipPartType, ShipColorStyle> selectedColors = new Dictionary<ShipPartType, ShipColorStyle>();
		/// <summary>
		/// Counts how many selections this transaction stands for. It starts at 1 and grows by the
		/// other's count on each Merge, so three merged selections report 3 through DBIncrement;
		/// being a byte, CanBeMerged caps it at 255.
		/// </summary>
		private byte mergeCount = 1;

		public SelectShipPartTransaction() : base() { }

		public override int DBIncrement {
			get {
				return mergeCount;
			}
		}

		/// Data access
		public void SelectShipPart(ShipPartConfig _part) {
			// Overwrites an existing choice for the same type, so selecting two parts of one type
			// in a row keeps only the second id.
			if (selectedParts.ContainsKey(_part.Type)) {
				selectedParts[_part.Type] = _part.Id;
			} else {
				selectedParts.Add(_part.Type, _part.Id);
			}
		}

		/// <summary>
		/// Same replace-or-add rule as parts, kept in a separate map so a colour can change without
		/// a part change.
		/// </summary>
		public void SelectShipColor(ShipPartType _type, ShipColorStyle _style) {
			if (selectedColors.ContainsKey(_type)) {
				selectedColors[_type] = _style;
			} else {
				selectedColors.Add(_type, _style);
			}
		}

		/// Datastream
		public override void Serialize(DataStream _stream) {
			base.Serialize(_stream);
			// Each count is written before its entries so Deserialize knows how many pairs to
			// read; parts must stay before colours, and the merge count last, in both methods.
			_stream.Write(selectedParts.Count);
			foreach (KeyValuePair<ShipPartType, string> entry in selectedParts) {
				_stream.Write((int)entry.Key);
				_stream.Write(entry.Value);
			}
			_stream.Write(selectedColors.Count);
			foreach (KeyValuePair<ShipPartType, ShipColorStyle> entry in selectedColors) {
				_stream.Write((int)entry.Key);
				_stream.Write((int)entry.Value);
			}
			_stream.Write(mergeCount);
		}

		public override void Deserialize(DataStream _stream) {
			base.Deserialize(_stream);
			int partCount = _stream.ReadInt();
			// Cleared before filling so reading into a reused instance does not mix old entries
			// with the stream's; Add throws if the stream repeats a type.
			selectedParts.Clear();
			for (int i = 0; i < partCount; ++i) {
				ShipPartType type = (ShipPartType)_stream.ReadInt();
				string id = _stream.ReadString();
				selectedParts.Add(type, id);
			}
			int styleCount = _stream.ReadInt();
			selectedColors.Clear();
			for (int i = 0; i < styleCount; ++i) {
				ShipPartType type = (ShipPartType)_stream.ReadInt();
				ShipColorStyle style = (ShipColorStyle)_stream.ReadInt();
				selectedColors.Add(type, style);
			}
			mergeCount = _stream.ReadByte();
		}

		public override string ToJson() {
			// JsonUtility cannot write a Dictionary, so both maps are flattened into the pa and st
			// lists of type/value pairs, with the enums stored as ints.
			json data = new json(this);
			foreach (KeyValuePair<ShipPartType, string> entry in selectedParts) {
				jsonPartData partData = new jsonPartData();
				partData.t = (int)entry.Key;
				partData.id = entry.Value;
				data.pa.Add(partData);
			}
			foreach (KeyValuePair<ShipPartType,ShipColorStyle> entry in selectedColors) {
				jsonStyleData styleData = new jsonStyleData();
				styleData.t = (int)entry.Key;
				styleData.s = (int)entry.Value;
				data.st.Add(styleData);
			}
			data.dbi = mergeCount;
			return JsonUtility.ToJson(data);
		}

		[Serializable]
		public class jsonPartData {
			public int t;
			public string id;
		}

		[Serializable]
		public class jsonStyleData {
			public int t;
			public int s;
		}

		[Serializable]
		public class json : TransactionV1Json {
			public byte dbi;
			public List<jsonPartData> pa = new List<jsonPartData>();
			public List<jsonStyleData> st = new List<jsonStyleData>();
			public json(TransactionV1 _transaction) : base(_transaction) { }
		}

		public override void fromJson(string _json) {
			json data = JsonUtility.FromJson<json>(_json);
			// Restores the base fields from the parsed object before the lists are copied back
			// into the maps.
			fromJson(data);
			mergeCount = data.dbi;
			selectedParts.Clear();
			for (int i = 0; i < data.pa.Count; ++i) {
				selectedParts.Add((ShipPartType)data.pa[i].t, data.pa[i].id);
			}
			selectedColors.Clear();
			for (int i = 0; i < data.st.Count; ++i) {
				selectedColors.Add((ShipPartType)data.st[i].t, (ShipColorStyle)data.st[i].s);
			}
		}

		/// Merging
		public override bool CanBeMerged(TransactionV1 _other) {
			SelectShipPartTransaction other = _other as SelectShipPartTransaction;
			if (other == null) { return false; }
			// The byte sum must fit: 200 + 55 = 255 is accepted and 200 + 56 is refused, so the
			// addition in Merge stays within a byte.
			if (other.mergeCount + mergeCount > Byte.MaxValue) { return false; }
			return true;
		}

		public override void Merge(TransactionV1 _other) {
			SelectShipPartTransaction other = _other as SelectShipPartTransaction;
			if (other != null) {
				// The other transaction's entries replace ours type by type, while types only we
				// hold stay; ours {A:a, B:b} merged with theirs {A:c} gives {A:c, B:b}.
				mergeCount += other.mergeCount;
				foreach (KeyValuePair<ShipPartType, string> entry in other.selectedParts) {
					if (selectedParts.ContainsKey(entry.Key)) {
						selectedParts[entry.Key] = entry.Value;
					} else {
						selectedParts.Add(entry.Key, entry.Value);
					}
				}
				foreach(KeyValuePair<ShipPartType, ShipColorStyle> entry in other.selectedColors) {
					if (selectedColors.ContainsKey(entry.Key)) {
						selectedColors[entry.Key] = entry.Value;
					} else {
						selectedColors.Add(entry.Key, entry.Value);
					}
				}
			}
		}

		/// DB
		public override bool CheckPreConditions(TransactionDB _db) {
			// Selections are accepted without looking at the DB.
			return true;
		}

		/// This will also be called when reloading the transactions
		public override void Apply(TransactionDB _db, bool _reApply) {
			// Writes every stored choice, so applying the same maps again gives the same config.
			foreach (KeyValuePair<ShipPartType, string> entry in selectedParts) {
				_db.ShipData.config.AssignPart(entry.Key, entry.Value);
			}
			foreach (KeyValuePair<ShipPartType, ShipColorStyle> entry in selectedColors) {
				_db.ShipData.config.AssignStyle(entry.Key, entry.Value);
			}
		}

		/// Debug info
		public override void Draw() { }
	}
}
