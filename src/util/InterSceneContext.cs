using System.Collections.Generic;

namespace aldetor.util
{
	/// <summary>
	/// Keyed values handed from one scene to the next (the scene to load after clearScene, the
	/// event a boss fight belongs to, ...). A plain singleton that no scene owns, so the values
	/// outlive every scene load until a reader clears them.
	/// </summary>
	public class InterSceneContext
	{
		private static InterSceneContext instance;

		private Dictionary<string, object> values = new Dictionary<string, object>();

		private InterSceneContext()
		{
		}

		public static InterSceneContext Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new InterSceneContext();
				}
				return instance;
			}
		}

		/// <summary>
		/// Replaces any value already stored under _key.
		/// </summary>
		public void Set(string _key, object _value)
		{
			this.values[_key] = _value;
		}

		public void Set<T>(string _key, T _value)
		{
			this.values[_key] = _value;
		}

		/// <summary>
		/// _default when nothing is stored under _key or the stored value is not a T.
		/// </summary>
		public T Get<T>(string _key, T _default)
		{
			object value;
			if (this.values.TryGetValue(_key, out value) && value is T)
			{
				return (T)value;
			}
			return _default;
		}

		public bool Has(string _key)
		{
			return this.values.ContainsKey(_key);
		}

		/// <summary>
		/// True only when the value under _key is a T.
		/// </summary>
		public bool Has<T>(string _key)
		{
			object value;
			return this.values.TryGetValue(_key, out value) && value is T;
		}

		public void Clear(string _key)
		{
			this.values.Remove(_key);
		}
	}
}
