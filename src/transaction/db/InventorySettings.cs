using System;
using System.Collections.Generic;
using System.Globalization;

namespace aldetor.transaction.db
{
	/// <summary>
	/// Player settings by key. Values are kept with the type they were set with: null, bool, int,
	/// float, double, string or DateTime, the types DataStream.WriteGenericObject takes.
	/// </summary>
	public class InventorySettings
	{
		private Dictionary<string, object> values = new Dictionary<string, object>();

		public void Set(string _key, object _val)
		{
			values[_key] = _val;
		}

		/// <summary>
		/// A value stored with another type than asked for is converted, because the stored type
		/// depends on who wrote it: MigrateSettingsTransaction stores the volumes as float, while
		/// SettingsManager reads them as double. A missing key or a stored null gives _default.
		/// </summary>
		public T Get<T>(string _key, T _default)
		{
			object val;
			if (!values.TryGetValue(_key, out val) || val == null)
			{
				return _default;
			}

			if (val is T)
			{
				return (T)val;
			}

			if (val is IConvertible && typeof(IConvertible).IsAssignableFrom(typeof(T)))
			{
				return (T)Convert.ChangeType(val, typeof(T), CultureInfo.InvariantCulture);
			}

			return _default;
		}

		public void Serialize(DataStream _stream)
		{
			_stream.Write(1);
			_stream.Write(values.Count);
			foreach (KeyValuePair<string, object> entry in values)
			{
				_stream.Write(entry.Key);
				_stream.WriteGenericObject(entry.Value);
			}
		}

		public void Deserialize(DataStream _stream)
		{
			int version = _stream.ReadInt();
			switch (version)
			{
				case 1:
					values.Clear();
					int count = _stream.ReadInt();
					for (int i = 0; i < count; i++)
					{
						string key = _stream.ReadString();
						values[key] = _stream.ReadGenericObject();
					}
					break;
			}
		}

		public void FromJson(InventoryJson.Settings _json)
		{
			values.Clear();
			for (int i = 0; i < _json.data.Count; i++)
			{
				values[_json.data[i].k] = _json.data[i].v.Value;
			}
		}
	}
}
