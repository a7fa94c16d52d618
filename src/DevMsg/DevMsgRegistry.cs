/*
 * Maps developer-message type names to concrete IDevMsg classes and builds a fresh instance of the
 * matching class by reflection on each Get call. GiveDiamondsDevMsg reads its payload from JSON
 * and, when applied, adds the payload amount as crystals to the given transaction. FromJson should
 * run before Apply, since the default payload amount is 0.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace aldetor.DevMsg {
	public class DevMsgRegistry
	{

		private static Dictionary<DevMsgType, Type> registry = new Dictionary<DevMsgType, Type>();
		static DevMsgRegistry() {
			registry.Add( DevMsgType.GiveDiamonds, typeof( GiveDiamondsDevMsg ) );
			registry.Add( DevMsgType.GiveDarkMatter, typeof(GiveDarkMatterDevMsg) );
			registry.Add( DevMsgType.GiveItems, typeof( GiveItemsDevMsg ) );
			registry.Add( DevMsgType.ResetObjectives, typeof( ResetObjectivesDevMsg ) );
			registry.Add( DevMsgType.GivePremiumBoost, typeof( GivePremiumBoostDevMsg ) );
			registry.Add( DevMsgType.GiveEnergy, typeof( GiveEnergyDevMsg ) );
			registry.Add( DevMsgType.RestoreGameDB, typeof( RestoreGameDBDevMsg ) );
		}

		public static IDevMsg Get( string _type ) {
			var type = DevMsgType.GiveDiamonds;
			bool parse = false;
			try {
				// Enum.Parse throws on names that match no DevMsgType member, so such strings end
				// up returning null. A numeric string also parses, but it only yields an instance
				// if that value is registered.
				type = (DevMsgType)Enum.Parse(typeof(DevMsgType), _type);
				parse = true;
			} catch ( Exception ) {
				//ignore
			}

			// The parse flag keeps the GiveDiamonds default from being used when parsing failed.
			if( parse && registry.ContainsKey( type ) ) {
				return Activator.CreateInstance( registry[ type ] ) as IDevMsg;
			}
			return null;
		}
	}

	public class GiveDiamondsDevMsg : IDevMsg {

		/// <summary>
		/// Starts with Amount 0, so Apply before FromJson adds nothing.
		/// </summary>
		private Payload p = new Payload();

		public DevMsgType Type {
			get {
				return DevMsgType.GiveDiamonds;
			}
		}

		public void Apply( aldetor.transaction.DevMsgTransaction_v3 _transaction ) {
			_transaction.AddCrystals( p.Amount );
		}

		public string GetJson() {
			return JsonUtility.ToJson( p );
		}

		public void FromJson( string _json ) {
			p = JsonUtility.FromJson<Payload>(_json);
		}

		[Serializable]
		public class Payload {
			public double Amount;
		}
	}
}
