using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace aldetor.savegame
{
    /// <summary>
    /// Maps type names written by older builds onto their current nested names under ShipManager,
    /// so existing save files still deserialize after those types moved.
    /// </summary>
    public class CustomRefactorBinder : SerializationBinder 
    {
        Dictionary<string, string> typeMapping = new Dictionary<string, string>();

        public CustomRefactorBinder()
        {
            typeMapping.Add("aldetor.SaveData_v01", "aldetor.ShipManager+SaveData_v01");
            typeMapping.Add("aldetor.SaveData_v02", "aldetor.ShipManager+SaveData_v02");
            typeMapping.Add("aldetor.SaveData_v03", "aldetor.ShipManager+SaveData_v03");
        }
     
        public override Type BindToType(string assemblyName, string typeName)
        {
            if (typeMapping.ContainsKey(typeName))
                return Type.GetType(string.Format("{0}, {1}", typeMapping[typeName], assemblyName));
            
            // Names without a mapping resolve unchanged against the assembly recorded in the
            // stream.
            return Type.GetType(string.Format("{0}, {1}", typeName, assemblyName));
        }
    }
}
