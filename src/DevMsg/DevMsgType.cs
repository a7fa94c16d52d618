/*
 * Kinds of developer message, numbered 0 to 6 without gaps.
 */
using UnityEngine;

namespace aldetor.DevMsg
{
    public enum DevMsgType
    {
        GiveDiamonds = 0,
        GiveDarkMatter = 1,
        GiveItems = 2,
        ResetObjectives = 3,
        GivePremiumBoost = 4,
        GiveEnergy = 5,
        RestoreGameDB = 6
    }
}
