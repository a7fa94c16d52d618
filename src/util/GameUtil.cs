using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;

namespace aldetor.util
{
	/// <summary>
	/// Small helpers used all over the game: number and time texts for the UI, on-screen tests
	/// against a camera, version parsing and save game copying.
	/// </summary>
	public static class GameUtil
	{
		/// <summary>
		/// Suffixes for each power of 1000; past T come two letters: aa, ab, ... az, ba, ...
		/// </summary>
		private static readonly string[] NUMBER_SUFFIXES = { "", "K", "M", "B", "T" };

		/// <summary>
		/// How far outside the viewport (in viewport units) a projectile may fly before it is
		/// released, so it leaves the screen fully first.
		/// </summary>
		private const float OUT_OF_SCREEN_MARGIN = 0.1f;

		// -------------------------------------------------------------------------------------
		// data
		// -------------------------------------------------------------------------------------

		/// <summary>
		/// True when both arrays hold the same bytes; two nulls are equal, a null and an array
		/// are not.
		/// </summary>
		public static bool CompareByteArray(byte[] _a, byte[] _b)
		{
			if (ReferenceEquals(_a, _b))
			{
				return true;
			}
			if (_a == null || _b == null || _a.Length != _b.Length)
			{
				return false;
			}
			for (int i = 0; i < _a.Length; ++i)
			{
				if (_a[i] != _b[i])
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Copies every instance field of _from (public or not, base classes included) into the
		/// field of the same name in _to when the value fits that field's type. Fields that _from
		/// lacks keep the value _to already has, so a newer save game format converted from an
		/// older one keeps its defaults for the new fields.
		/// </summary>
		public static void CopyData(object _from, object _to)
		{
			if (_from == null || _to == null)
			{
				return;
			}
			Dictionary<string, FieldInfo> sourceFields = new Dictionary<string, FieldInfo>();
			foreach (FieldInfo field in getInstanceFields(_from.GetType()))
			{
				if (!sourceFields.ContainsKey(field.Name))
				{
					sourceFields.Add(field.Name, field);
				}
			}
			HashSet<string> copied = new HashSet<string>();
			foreach (FieldInfo target in getInstanceFields(_to.GetType()))
			{
				FieldInfo source;
				if (copied.Contains(target.Name) || !sourceFields.TryGetValue(target.Name, out source))
				{
					continue;
				}
				object value = source.GetValue(_from);
				if (value == null ? !target.FieldType.IsValueType : target.FieldType.IsInstanceOfType(value))
				{
					target.SetValue(_to, value);
					copied.Add(target.Name);
				}
			}
		}

		/// <summary>
		/// The instance fields of _type and its base classes, the most derived first.
		/// </summary>
		private static List<FieldInfo> getInstanceFields(Type _type)
		{
			List<FieldInfo> fields = new List<FieldInfo>();
			for (Type t = _type; t != null && t != typeof(object); t = t.BaseType)
			{
				fields.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
			}
			return fields;
		}

		/// <summary>
		/// Reads the leading dotted numbers of a version text ("1.4.6", "1.5", "2.0.1b"), at
		/// least major.minor.build, so "1.5" and "1.5.0" compare as equal. Null when the text
		/// holds no version.
		/// </summary>
		public static Version ParseVersion(string _version)
		{
			if (string.IsNullOrEmpty(_version))
			{
				return null;
			}
			string text = _version.Trim();
			if (text.StartsWith("v", StringComparison.OrdinalIgnoreCase))
			{
				text = text.Substring(1);
			}
			int end = 0;
			while (end < text.Length && (char.IsDigit(text[end]) || text[end] == '.'))
			{
				++end;
			}
			string[] parts = text.Substring(0, end).Split('.');
			List<int> numbers = new List<int>();
			for (int i = 0; i < parts.Length && numbers.Count < 4; ++i)
			{
				int number;
				if (!int.TryParse(parts[i], NumberStyles.None, CultureInfo.InvariantCulture, out number))
				{
					break;
				}
				numbers.Add(number);
			}
			if (numbers.Count == 0)
			{
				return null;
			}
			while (numbers.Count < 3)
			{
				numbers.Add(0);
			}
			if (numbers.Count == 4)
			{
				return new Version(numbers[0], numbers[1], numbers[2], numbers[3]);
			}
			return new Version(numbers[0], numbers[1], numbers[2]);
		}

		// -------------------------------------------------------------------------------------
		// time
		// -------------------------------------------------------------------------------------

		/// <summary>
		/// True when _a is the same moment as _b or later.
		/// </summary>
		public static bool IsLaterOrEqual(DateTime _a, DateTime _b)
		{
			return _a.CompareTo(_b) >= 0;
		}

		// -------------------------------------------------------------------------------------
		// screen
		// -------------------------------------------------------------------------------------

		/// <summary>
		/// True when _position lies in front of the camera and inside its view. Without a camera
		/// there is nothing to test against, and every position counts as visible.
		/// </summary>
		public static bool IsVisible(Camera _camera, Vector3 _position)
		{
			if (_camera == null)
			{
				return true;
			}
			Vector3 viewport = _camera.WorldToViewportPoint(_position);
			return viewport.z > 0f
				&& viewport.x >= 0f && viewport.x <= 1f
				&& viewport.y >= 0f && viewport.y <= 1f;
		}

		/// <summary>
		/// True once _position is behind the camera or more than a tenth of the view outside its
		/// edges. Without a camera nothing is out of the screen.
		/// </summary>
		public static bool IsOutOfScreenDestroyable(Camera _camera, Vector3 _position)
		{
			if (_camera == null)
			{
				return false;
			}
			Vector3 viewport = _camera.WorldToViewportPoint(_position);
			return viewport.z <= 0f
				|| viewport.x < -OUT_OF_SCREEN_MARGIN || viewport.x > 1f + OUT_OF_SCREEN_MARGIN
				|| viewport.y < -OUT_OF_SCREEN_MARGIN || viewport.y > 1f + OUT_OF_SCREEN_MARGIN;
		}

		/// <summary>
		/// A random point of the view on the level plane (y = 0), where the ships fly. If the view
		/// misses the plane, the point lies as far in front of the camera as the world origin.
		/// </summary>
		public static Vector3 GetRandomScreenPosition(Camera _camera)
		{
			if (_camera == null)
			{
				return Vector3.zero;
			}
			Vector3 viewport = new Vector3(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f), 0f);
			Ray ray = _camera.ViewportPointToRay(viewport);
			Plane levelPlane = new Plane(Vector3.up, Vector3.zero);
			float distance;
			if (levelPlane.Raycast(ray, out distance))
			{
				return ray.GetPoint(distance);
			}
			float depth = _camera.transform.position.magnitude;
			viewport.z = depth > 0f ? depth : 10f;
			return _camera.ViewportToWorldPoint(viewport);
		}

		// -------------------------------------------------------------------------------------
		// number texts
		// -------------------------------------------------------------------------------------

		/// <summary>
		/// The game's short form for big numbers: below 1000 the whole number ("999"), above it
		/// three significant digits and a suffix per power of 1000 ("1.23K", "45.6M", "789B",
		/// "1T", then "1aa", "1ab", ...), trailing zeros dropped. _roundDown cuts the digits that
		/// are not shown, so an amount the player holds never reads higher than it is; false
		/// rounds to the nearest instead (costs, percentages, counts computed in floating point).
		/// </summary>
		public static string DoubleToFormatedString(this double _value, bool _roundDown = true)
		{
			if (double.IsNaN(_value) || double.IsInfinity(_value))
			{
				return _value.ToString(CultureInfo.InvariantCulture);
			}
			string sign = _value < 0 ? "-" : string.Empty;
			double abs = Math.Abs(_value);
			if (abs < 1000.0)
			{
				double whole = roundDigits(abs, _roundDown);
				if (whole < 1000.0)
				{
					return (whole == 0 ? string.Empty : sign) + whole.ToString("0", CultureInfo.InvariantCulture);
				}
			}

			int group = (int)Math.Floor(Math.Log10(abs) / 3.0);
			if (group < 1)
			{
				group = 1;
			}
			double mantissa = abs / Math.Pow(1000.0, group);
			if (mantissa >= 1000.0)
			{
				++group;
				mantissa /= 1000.0;
			}
			else if (mantissa < 1.0 && group > 1)
			{
				--group;
				mantissa *= 1000.0;
			}
			int decimals = mantissa < 10.0 ? 2 : (mantissa < 100.0 ? 1 : 0);
			double factor = Math.Pow(10.0, decimals);
			double shown = roundDigits(mantissa * factor, _roundDown) / factor;
			if (shown >= 1000.0)
			{
				++group;
				shown = 1.0;
			}
			return sign + shown.ToString("0.##", CultureInfo.InvariantCulture) + getNumberSuffix(group);
		}

		/// <summary>
		/// DoubleToFormatedString for whole numbers such as token counts.
		/// </summary>
		public static string DoubleToFormatedString(this int _value, bool _roundDown = true)
		{
			return DoubleToFormatedString((double)_value, _roundDown);
		}

		/// <summary>
		/// A multiplier such as a bonus factor: up to two decimals, rounded, trailing zeros
		/// dropped ("1.5", "2", "1.25"); from 1000 on the short form of DoubleToFormatedString.
		/// </summary>
		public static string DoubleFactorToFormatedstring(double _factor)
		{
			if (double.IsNaN(_factor) || double.IsInfinity(_factor) || Math.Abs(_factor) >= 1000.0)
			{
				return DoubleToFormatedString(_factor, false);
			}
			double rounded = Math.Round(_factor, 2, MidpointRounding.AwayFromZero);
			return rounded.ToString("0.##", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Rounds to a whole number, down or to the nearest. Rounding down allows a relative
		/// error of 1e-9, so 14.999999999999998 from a floating point product still reads 15.
		/// </summary>
		private static double roundDigits(double _value, bool _roundDown)
		{
			if (_roundDown)
			{
				return Math.Floor(_value + _value * 1e-9);
			}
			return Math.Round(_value, MidpointRounding.AwayFromZero);
		}

		private static string getNumberSuffix(int _group)
		{
			if (_group < NUMBER_SUFFIXES.Length)
			{
				return NUMBER_SUFFIXES[_group];
			}
			int index = _group - NUMBER_SUFFIXES.Length;
			return new string(new char[] { (char)('a' + index / 26 % 26), (char)('a' + index % 26) });
		}

		// -------------------------------------------------------------------------------------
		// time texts
		// -------------------------------------------------------------------------------------

		/// <summary>
		/// A countdown: "05:03:01", and with whole days left "2d 05:03:01". Seconds are rounded
		/// up, so the text reads "00:00:00" only once no time is left; negative times read as
		/// zero.
		/// </summary>
		public static string TimeSpanToCountdownString(this TimeSpan _timeSpan)
		{
			return formatCountdown(countdownSeconds(_timeSpan.TotalSeconds));
		}

		/// <summary>
		/// TimeSpanToCountdownString for a number of seconds.
		/// </summary>
		public static string DoubleToCountdownString(double _seconds)
		{
			return formatCountdown(countdownSeconds(_seconds));
		}

		/// <summary>
		/// A countdown with hours as the largest unit: "49:03:01" for two days and one hour.
		/// </summary>
		public static string TimeSpanToHourCountdownString(TimeSpan _timeSpan)
		{
			long seconds = countdownSeconds(_timeSpan.TotalSeconds);
			return string.Format(CultureInfo.InvariantCulture, "{0:00}:{1:00}:{2:00}", seconds / 3600, seconds / 60 % 60, seconds % 60);
		}

		/// <summary>
		/// A compact countdown of the two largest units: "1d 03h", "2h 05m", "7m 30s", "45s".
		/// Seconds are rounded up; negative times read "0s".
		/// </summary>
		public static string TimeSpanToShortCountdown(TimeSpan _timeSpan)
		{
			long seconds = countdownSeconds(_timeSpan.TotalSeconds);
			long days = seconds / 86400;
			long hours = seconds / 3600 % 24;
			long minutes = seconds / 60 % 60;
			long rest = seconds % 60;
			if (days > 0)
			{
				return string.Format(CultureInfo.InvariantCulture, "{0}d {1:00}h", days, hours);
			}
			if (hours > 0)
			{
				return string.Format(CultureInfo.InvariantCulture, "{0}h {1:00}m", hours, minutes);
			}
			if (minutes > 0)
			{
				return string.Format(CultureInfo.InvariantCulture, "{0}m {1:00}s", minutes, rest);
			}
			return string.Format(CultureInfo.InvariantCulture, "{0}s", rest);
		}

		/// <summary>
		/// A duration in its non-zero units, rounded to the second: "1h 30m", "45s", "2d 4h",
		/// "0s" for none; negative durations read "0s".
		/// </summary>
		public static string TimeSpanToString(TimeSpan _timeSpan)
		{
			double total = _timeSpan.TotalSeconds;
			long seconds = total > 0 ? (long)Math.Min(Math.Round(total, MidpointRounding.AwayFromZero), long.MaxValue / 2) : 0;
			long[] values = { seconds / 86400, seconds / 3600 % 24, seconds / 60 % 60, seconds % 60 };
			string[] units = { "d", "h", "m", "s" };
			List<string> parts = new List<string>();
			for (int i = 0; i < values.Length; ++i)
			{
				if (values[i] > 0)
				{
					parts.Add(values[i].ToString(CultureInfo.InvariantCulture) + units[i]);
				}
			}
			if (parts.Count == 0)
			{
				return "0s";
			}
			return string.Join(" ", parts.ToArray());
		}

		/// <summary>
		/// A span of seconds in hours and minutes, such as the time spent offline: "8h 00m",
		/// "0h 45m". Seconds are cut, so a counter running up to the span reads the full span
		/// only at its end.
		/// </summary>
		public static string DoubleToFormatedTimeString(double _seconds)
		{
			long seconds = 0;
			if (_seconds > 0)
			{
				seconds = (long)Math.Min(Math.Floor(_seconds), long.MaxValue / 2);
			}
			return string.Format(CultureInfo.InvariantCulture, "{0}h {1:00}m", seconds / 3600, seconds / 60 % 60);
		}

		/// <summary>
		/// Whole seconds left, rounded up; zero for negative or invalid values.
		/// </summary>
		private static long countdownSeconds(double _seconds)
		{
			if (double.IsNaN(_seconds) || _seconds <= 0)
			{
				return 0;
			}
			return (long)Math.Min(Math.Ceiling(_seconds), long.MaxValue / 2);
		}

		private static string formatCountdown(long _seconds)
		{
			long days = _seconds / 86400;
			long hours = _seconds / 3600 % 24;
			long minutes = _seconds / 60 % 60;
			long seconds = _seconds % 60;
			if (days > 0)
			{
				return string.Format(CultureInfo.InvariantCulture, "{0}d {1:00}:{2:00}:{3:00}", days, hours, minutes, seconds);
			}
			return string.Format(CultureInfo.InvariantCulture, "{0:00}:{1:00}:{2:00}", hours, minutes, seconds);
		}
	}
}
