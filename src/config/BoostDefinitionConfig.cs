/*
 * Asset describing one permanent boost: its BoostType plus an image and a localizable name and
 * description.
 */
using UnityEngine;

namespace aldetor.config
{
    [CreateAssetMenu(menuName = "AldeTor/Permanent Boost Definition")]
    public class BoostDefinitionConfig : ScriptableObject {
        public BoostType Type;

        public Sprite Image;
        public LocalizableTextProperty Name;
        public LocalizableTextProperty Description;
    }
}
