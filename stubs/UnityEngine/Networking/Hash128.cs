// Stand-in for Unity's Hash128: a 128-bit value written as 32 hex digits, used as an asset bundle's version.
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Hash128 : IEquatable<Hash128>
    {
        private readonly ulong high;
        private readonly ulong low;

        private Hash128(ulong high, ulong low)
        {
            this.high = high;
            this.low = low;
        }

        // Takes exactly 32 hex digits (either case) and throws FormatException on anything else,
        // as the project's RemoteAssetBundleIdentifier documents; ToString gives them back in lower case.
        public static Hash128 Parse(string hashString)
        {
            if (hashString == null)
            {
                throw new ArgumentNullException(nameof(hashString));
            }
            ulong high;
            ulong low;
            if (hashString.Length != 32
                || !ulong.TryParse(hashString.AsSpan(0, 16), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out high)
                || !ulong.TryParse(hashString.AsSpan(16, 16), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out low))
            {
                throw new FormatException("Hash128 text must be 32 hex digits: '" + hashString + "'");
            }
            return new Hash128(high, low);
        }

        public override string ToString()
        {
            return high.ToString("x16", CultureInfo.InvariantCulture) + low.ToString("x16", CultureInfo.InvariantCulture);
        }

        public bool Equals(Hash128 other)
        {
            return high == other.high && low == other.low;
        }

        public override bool Equals(object obj)
        {
            return obj is Hash128 other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(high, low);
        }

        public static bool operator ==(Hash128 a, Hash128 b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(Hash128 a, Hash128 b)
        {
            return !a.Equals(b);
        }
    }
}
