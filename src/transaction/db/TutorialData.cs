/*
 * Holds tutorial flags as a string-keyed map of boxed values, set and read by key with a type
 * chosen by the caller. The map is persisted to the binary stream with a leading format number of
 * 1, or loaded from TutorialJson. Deserialize rebuilds the map only when that number is 1; any
 * other number leaves the existing data untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace aldetor.transaction.db
{
	public class TutorialData
	{
		private Dictionary<string, object> tutorialData = new Dictionary<string, object>();

		public TutorialData()
		{
		}

		public void Serialize(DataStream _stream)
		{
			_stream.Write(1);
			_stream.Write(tutorialData.Count);
			foreach(KeyValuePair<string, object> kv in tutorialData)
			{
				_stream.Write(kv.Key);
				_stream.WriteGenericObject(kv.Value);
			}
		}

		public void Deserialize(DataStream _stream)
		{
			int version = _stream.ReadInt();
			switch(version)
			{
				case 1:
					{
						int count = _stream.ReadInt();
						tutorialData.Clear();
						for(int i = 0; i < count; ++i)
						{
							string key = _stream.ReadString();
							object obj = _stream.ReadGenericObject();
							tutorialData.Add(key, obj);
						}
					}
					break;
			}
		}

		public void SetTutorialKey(string _key, object _val)
		{
			if(tutorialData.ContainsKey(_key))
			{
				tutorialData[_key] = _val;
			}
			else
			{
				tutorialData.Add(_key, _val);
			}
		}

		public T GetTutorialKey<T>(string _key, T _default)
		{
			if(tutorialData.ContainsKey(_key))
			{
				// The cast is not checked first: a stored value of another type, such as a boxed
				// int read as long, throws InvalidCastException. ExistsTutorialKey<T> can test the
				// type beforehand.
				return (T)tutorialData[_key];
			}
			return _default;
		}

		public bool ExistsTutorialKey<T>(string _key)
		{
			return tutorialData.ContainsKey(_key) && tutorialData[_key] is T;
		}

		public bool ExistsTutorialKey(string _key)
		{
			return tutorialData.ContainsKey(_key);
		}

		public void FromJson(TutorialJson _json)
		{
			// Replaces the whole map rather than merging into it.
			tutorialData = new Dictionary<string, object>(_json.values.Items);
		}
	}
}
