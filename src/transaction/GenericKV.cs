using System;

namespace aldetor.transaction
{
	/// <summary>
	/// One key/value pair of a JSON map. JsonUtility cannot write dictionaries, so the json
	/// classes keep a list of these, each through its own [Serializable] subclass.
	/// </summary>
	[Serializable]
	public class GenericKV<K, V>
	{
		public K k;
		public V v;
	}
}
