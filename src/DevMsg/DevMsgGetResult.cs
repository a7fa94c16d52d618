/*
 * Serializable data shapes for one developer-message result entry and its list of typed actions,
 * each carrying a string payload.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace aldetor.DevMsg {
	[Serializable]
	public class DevMsgGetResultEntry
	{
		public int created;

		public int ack;

		public string msgId;

		public string message;

		public List<DevMsgAction> actions;
	}

	[Serializable]
	public class DevMsgAction
	{
		public string type;
		public string payload;
	}

}
