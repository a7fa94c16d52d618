/*
 * Resolves the type names read from a save game stream into types, first renaming three older
 * top-level save data names to types nested in ShipManager. It then checks the resolved type
 * against an allow-list and throws SerializationException for anything else. isSaveGameType walks
 * array elements and generic arguments recursively.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace aldetor.savegame
{
    public class CustomRefactorBinder : SerializationBinder 
    {
        Dictionary<string, string> typeMapping = new Dictionary<string, string>();

        public CustomRefactorBinder()
        {
            // The "+" is how Type.GetType names a nested type, so the old name now resolves to
            // ShipManager's nested SaveData_v01.
            typeMapping.Add("aldetor.SaveData_v01", "aldetor.ShipManager+SaveData_v01");
            typeMapping.Add("aldetor.SaveData_v02", "aldetor.ShipManager+SaveData_v02");
            typeMapping.Add("aldetor.SaveData_v03", "aldetor.ShipManager+SaveData_v03");
        }
     
        public override Type BindToType(string assemblyName, string typeName)
        {
            if (typeMapping.ContainsKey(typeName))
                return saveGameType(Type.GetType(string.Format("{0}, {1}", typeMapping[typeName], assemblyName)), typeName);
            
            return saveGameType(Type.GetType(string.Format("{0}, {1}", typeName, assemblyName)), typeName);
        }

        // Save games hold the game's own types, plain values and generic collections of these: the bytes may come from
        // the server, and any other type that they name is refused.
        private static Type saveGameType(Type _type, string _typeName)
        {
            if (_type == null || !isSaveGameType(_type))
                throw new SerializationException("Not a save game type: " + _typeName);

            return _type;
        }

        private static bool isSaveGameType(Type _type)
        {
            if (_type.IsArray)
                return isSaveGameType(_type.GetElementType());

            if (_type.IsGenericType)
            {
                Type definition = _type.GetGenericTypeDefinition();
                // For example, List<int> passes here and then at its argument, while
                // Dictionary<string, Uri> passes here but fails on Uri.
                if (definition.Assembly != typeof(CustomRefactorBinder).Assembly && definition.Namespace != "System.Collections.Generic" && definition != typeof(Nullable<>))
                    return false;

                foreach (Type argument in _type.GetGenericArguments())
                {
                    if (!isSaveGameType(argument))
                        return false;
                }
                return true;
            }

            return _type.Assembly == typeof(CustomRefactorBinder).Assembly || _type.IsPrimitive || _type.IsEnum || _type == typeof(string)
                || _type == typeof(DateTime) || _type == typeof(TimeSpan) || _type == typeof(decimal);
        }
    }
}
