// The Google Play key class that Unity IAP's obfuscator generates into the game's Assets (missing from the source).
// The game has no store key here: Data() returns empty key data, so CrossPlatformValidator verifies no receipt.
namespace UnityEngine.Purchasing.Security
{
    public class GooglePlayTangle
    {
        public static byte[] Data()
        {
            return new byte[0];
        }
    }
}
