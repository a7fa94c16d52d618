using System.Collections.Generic;

namespace aldetor.transaction.db
{
	/// <summary>
	/// JSON form of the messages partition the server sends on a recovery, read through
	/// JsonUtility.
	/// </summary>
	[System.Serializable]
	public class MessagesJson
	{
		public jsonlong v = new jsonlong();
		public List<string> devMessages = new List<string>();
		public List<string> broadcast = new List<string>();
	}
}
