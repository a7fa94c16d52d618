/*
 * Carries tutorial values as a JsonUtility-friendly list in which each entry tags its value with a
 * type code c and keeps bool and int payloads in separate fields. Items turns the list into the
 * boxed map that TutorialData.FromJson loads.
 */
using System.Collections.Generic;
using UnityEngine;

namespace aldetor.transaction.db
{
	[System.Serializable]
	public class TutorialJson
	{
		private bool open = false;
		public jsonlong v = new jsonlong();
		public Values values = new Values();


		public void Draw()
		{
		}

		[System.Serializable]
		public class Values
		{
			[System.Serializable]
			public class ValuesData
			{
				public int c;
				public bool vb;
				public int vi;
			}

			[System.Serializable]
			public class ValuesEntry : GenericKV<string, ValuesData>
			{

			}

			public List<ValuesEntry> data = new List<ValuesEntry>();
			private bool open = true;
			public Dictionary<string, object> Items
			{
				get
				{
					Dictionary<string, object> retVal = new Dictionary<string, object>();
					for(int i = 0; i < data.Count; ++i)
					{
						string key = data[i].k;
						int type = data[i].v.c;
						// Codes outside 1 to 3 are skipped. Code 3 reads vi as Unix seconds, so vi
						// 60 yields the epoch plus one minute. Duplicate keys make Add throw.
						switch(type)
						{
							case 1: // BOOL
								retVal.Add(key, data[i].v.vb);
								break;
							case 2: // INT
								retVal.Add(key, data[i].v.vi);
								break;
							case 3: // DATETIME
								retVal.Add(key, new System.DateTime(1970, 1, 1).AddSeconds(data[i].v.vi));
								break;
						}
					}
					return retVal;
				}
			}

			public void Draw()
			{
			}
		}
	}
}
