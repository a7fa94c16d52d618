/*
 * Turns a numeric strength into localized text by finding the first configured range that contains
 * it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace aldetor.config
{
    [System.Serializable]
    public class StrengthDescription
    {
        /// <summary>
        /// From and To are both inclusive bounds.
        /// </summary>
        public float From;
        public float To;

        public LocalizableTextProperty Description;
    }

    [System.Serializable]
    public class StrengthDescriptionList
    {
        public List<StrengthDescription> Descriptions = new List<StrengthDescription>();

        /// <summary>
        /// Checks ranges in list order, so a value on a shared boundary gets the earlier range.
        /// Returns an empty string if no range matches. With the debug UI on, 0.456 gives the text
        /// followed by " - 46%".
        /// </summary>
        public string GetStrengthForValue(double _val)
        {
            for(int i=0; i<Descriptions.Count; ++i)
            {
                StrengthDescription d = Descriptions[i];
                if(d.From <= _val && d.To >= _val)
                {
                    if (ClientInfoManager.Instance.ShowDebugUI) return d.Description.LocalizedText + " - " + (_val * 100.0).ToString("0") + "%";
                    return d.Description.LocalizedText;
                }
            }
            return string.Empty;
        }
    }
}
