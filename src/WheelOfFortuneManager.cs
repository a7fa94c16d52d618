/*
 * Decides whether the wheel with a given id has a free spin and how long until the next one. It
 * compares the last-use time stored in the transaction statistics with a day slot derived from
 * local now. Both methods run the same check, so they agree on availability. The lazily created
 * singleton keeps no state of its own.
 */
using UnityEngine;
using aldetor.transaction;
using aldetor.util;

namespace aldetor
{
    public class WheelOfFortuneManager
    {
        private static WheelOfFortuneManager instance;
        /// <summary>
        /// Created on first access; the class has no fields, so the instance only groups the two
        /// queries.
        /// </summary>
        public static WheelOfFortuneManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new WheelOfFortuneManager();
                }
                return instance;
            }
        }

        public bool IsFreeSpinavailable(string _id)
        {
            System.DateTime _lastUsed = TransactionDBManager.Instance.Statistics.wheelOfFortune.Get(_id).lastUsed;

            System.DateTime _now = System.DateTime.Now;
            System.DateTime nextAvailableFreeSlot = DateTimeUtil.GetDayDateTime(_now);

            return DateTimeUtil.IsLater(nextAvailableFreeSlot, _lastUsed);
        }

        /// <summary>
        /// Returns zero in exactly the cases where IsFreeSpinavailable returns true. Otherwise it
        /// returns the span from local now to one day after the slot, which a caller can show
        /// directly as a countdown.
        /// </summary>
        public System.TimeSpan GetTimeTillNextFreeSpin(string _id)
        {
            System.DateTime _lastUsed = TransactionDBManager.Instance.Statistics.wheelOfFortune.Get(_id).lastUsed;

            System.DateTime _now = System.DateTime.Now;
            System.DateTime nextAvailableFreeSlot = DateTimeUtil.GetDayDateTime(_now);

            if (DateTimeUtil.IsLater(nextAvailableFreeSlot, _lastUsed))
            {
                return System.TimeSpan.Zero;
            }
            else
            {
                // Measured to the next day boundary, counted from local now.
                return nextAvailableFreeSlot.AddDays(1).Subtract(_now);
            }
        }
    }
}
