using System;

namespace aldetor.util
{
    /// <summary>
    /// A span of time as it is entered on a config asset (FlyingChestConfig.Cooldown).
    /// </summary>
    [Serializable]
    public class Duration
    {
        public int Days;
        public int Hours;
        public int Minutes;
        public int Seconds;

        public TimeSpan GetDuration()
        {
            return new TimeSpan(Days, Hours, Minutes, Seconds);
        }
    }
}
