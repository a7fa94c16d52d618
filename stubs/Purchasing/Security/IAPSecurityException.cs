// Stand-in for Unity IAP's IAPSecurityException: thrown by CrossPlatformValidator.Validate for a receipt it cannot verify.
using System;

namespace UnityEngine.Purchasing.Security
{
    public class IAPSecurityException : Exception
    {
        public IAPSecurityException(string message) : base(message)
        {
        }
    }
}
