/*
 * Stores a UTC timestamp and measures the seconds elapsed since it, never returning a negative
 * duration.
 */
using System;

namespace aldetor.util
{
	public class CheatPreventingTimestamp
	{
		/// <summary>
		/// The MinValue default makes the first reading very large.
		/// </summary>
		private DateTime timestamp = DateTime.MinValue;

		public CheatPreventingTimestamp()
		{
		}

		public CheatPreventingTimestamp(DateTime _dateTime)
		{
			this.timestamp = _dateTime;
		}

		public DateTime GetTimestamp()
		{
			return this.timestamp;
		}

		public double GetSecondsTillNow()
		{
			DateTime utcNow = DateTime.UtcNow;
			double result = Math.Max(utcNow.Subtract(this.timestamp).TotalSeconds, 0.0);
			return result;
		}

		/// <summary>
		/// Returns the elapsed seconds and moves the stored time to now only when it is not in the
		/// future, so setting the clock back cannot move the timestamp earlier. Example: with 10:00
		/// stored and the clock at 09:50, it returns 0 and keeps 10:00.
		/// </summary>
		public double UpdateTimeStamp()
		{
			DateTime utcNow = DateTime.UtcNow;
			double result = Math.Max(utcNow.Subtract(this.timestamp).TotalSeconds, 0.0);
			if (this.timestamp.CompareTo(utcNow) <= 0)
			{
				this.timestamp = utcNow;
			}
			return result;
		}
	}
}
