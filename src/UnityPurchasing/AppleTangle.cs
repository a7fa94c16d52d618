// The Apple root certificate class that Unity IAP's obfuscator generates into the game's Assets (missing from the source).
// The game has no certificate here: Data() returns empty data, so CrossPlatformValidator verifies no receipt.
namespace UnityEngine.Purchasing.Security
{
    public class AppleTangle
    {
        public static byte[] Data()
        {
            return new byte[0];
        }
    }
}
