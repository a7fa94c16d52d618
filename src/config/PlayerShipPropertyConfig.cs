/*
 * Configures one upgradeable ship property: an UnlockSector, images, balancing formulas for value
 * and cost, a localized name and description, and a property name string. DoSanityCheck loads
 * every PlayerShipPropertyConfig under Resources and fails when two of them share a
 * ShipPropertyType.
 */
using System.Collections.Generic;
using aldetor.balancing;
using aldetor.debug;
using UnityEngine;

namespace aldetor.config
{
    [CreateAssetMenu( menuName = "AldeTor/Player Ship Property" )]
    public class PlayerShipPropertyConfig : ScriptableObject, ISanityCheck
    {
        public ShipPropertyType Type;

        public int UnlockSector;

        public Sprite Image;
        public Sprite LockedImage;

        public BalancingFormula Value;

        public BalancingFormula Cost;

        public LocalizableTextProperty Name;
        public LocalizableTextProperty Description;

        public string PropertyName;

        public bool DoSanityCheck()
        {
            var result = true;
            var configs = Resources.LoadAll<PlayerShipPropertyConfig>( string.Empty );

            // The first config seen for each type is kept. Each later duplicate is logged with
            // itself and the kept config as context objects, so both can be found from the
            // console.
            var dic = new Dictionary<ShipPropertyType, PlayerShipPropertyConfig>();
            for (var i = 0; i < configs.Length; i++)
            {
                var config = configs[i];
                if (!dic.ContainsKey(config.Type))
                {
                    dic.Add(config.Type, config);
                }
                else
                {
                    Debug.Log("Found duplicate for ship property type: " + config.Type);
                    Debug.Log("Firt instance: ", dic[config.Type]);
                    Debug.Log("Second instance: ", config);

                    result = false;
                }
            }

            return result;
        }
    }
}
