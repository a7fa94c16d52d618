/*
 * Serializable wheel segment pairing a relative draw weight with the spin clip and reward it
 * yields.
 */
using System;
using UnityEngine;

namespace aldetor.config
{
    [System.Serializable]
    public class WheelOfFortuneEntry
    {
        public float Chance;
        public AnimationClip AnimationClip;
        public aldetor.data.GenericRewardEntry Reward;
    }
}
