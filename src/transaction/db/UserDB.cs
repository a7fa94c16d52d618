/*
 * UserData keeps a user name and password and writes them to the binary stream after a format
 * number of 1. It reads them back only when that number matches. FromJson copies both from the
 * JsonUtility-shaped UserJson.
 */
using UnityEngine;
using System;

namespace aldetor.transaction.db
{
	public class UserData
	{
		public string UserName = string.Empty;
		public string Password = string.Empty;

		public UserData()
		{
		}

		public void Serialize(DataStream _stream)
		{
			_stream.Write(1);
			_stream.Write(UserName);
			_stream.Write(Password);
		}

		public void Deserialize(DataStream _stream)
		{
			int version = _stream.ReadInt();
			switch(version)
			{
				case 1:
					UserName = _stream.ReadString();
					Password = _stream.ReadString();
					break;
			}
		}

		public void FromJson(UserJson _json)
		{
			UserName = _json.userId;
			Password = _json.password;
		}
	}

	[System.Serializable]
	public class UserJson
	{
		public string userId;
		public string password;
	}
}
