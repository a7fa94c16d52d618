/*
 * Holds the wheel's weighted entries and picks one from a random fraction by cumulative weight.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace aldetor.data
{
    [System.Serializable]
    public class WheelOfFortuneEntryList
    {
        public List<aldetor.config.WheelOfFortuneEntry> Entries = new List<config.WheelOfFortuneEntry>();

        public aldetor.config.WheelOfFortuneEntry Draw(float _rnd)
        {
            float _max = 0f;
            for (int i = 0; i < Entries.Count; i++)
            {
                _max += Entries[i].Chance;
            }
            // With weights 1 and 3 the total is 4, so _rnd 0.5 gives 2: past 1 but under 4, and
            // the second entry wins. _rnd of exactly 1 fails every strict test and falls to the
            // last entry; an empty list throws there.
            float _actValue = _rnd * _max;
            _max = 0f;
            for (int i = 0; i < Entries.Count; i++)
            {
                _max += Entries[i].Chance;
                if (_actValue < _max)
                {
                    return Entries[i];
                }
            }

            return Entries[Entries.Count - 1];
        }
    }
}
