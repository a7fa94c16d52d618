using System;

namespace aldetor.util
{
	/// <summary>
	/// Unix seconds and day boundaries. The conversions take the date and time as they read and
	/// ignore DateTimeKind, like the hand-written "seconds since 1970-01-01" in the transactions:
	/// DateTime.Now and DateTime.UtcNow give values that differ by the device's UTC offset, and a
	/// stamp written from local time reads back as the same local time.
	/// </summary>
	public static class DateTimeUtil
	{
		private static readonly DateTime UNIX_EPOCH = new DateTime(1970, 1, 1);

		/// <summary>
		/// Whole seconds since 1970-01-01, fractions dropped. Dates outside the int range (such as
		/// DateTime.MinValue) give int.MinValue or int.MaxValue, so comparisons keep their order.
		/// </summary>
		public static int ToUnixtime(this DateTime _dateTime)
		{
			double seconds = Math.Truncate(_dateTime.Subtract(UNIX_EPOCH).TotalSeconds);
			if (seconds <= int.MinValue)
			{
				return int.MinValue;
			}
			if (seconds >= int.MaxValue)
			{
				return int.MaxValue;
			}
			return (int)seconds;
		}

		/// <summary>
		/// The inverse of ToUnixtime, with an unspecified DateTimeKind.
		/// </summary>
		public static DateTime FromUnixtime(this int _unixtime)
		{
			return UNIX_EPOCH.AddSeconds(_unixtime);
		}

		/// <summary>
		/// Midnight at the start of the day that contains _dateTime, in the same time zone.
		/// </summary>
		public static DateTime GetDayDateTime(this DateTime _dateTime)
		{
			return _dateTime.Date;
		}

		/// <summary>
		/// True when _a is strictly later than _b.
		/// </summary>
		public static bool IsLater(DateTime _a, DateTime _b)
		{
			return _a.CompareTo(_b) > 0;
		}
	}
}
