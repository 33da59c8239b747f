using System;
using System.Security.Cryptography;
using System.Text;

namespace SoftwareUpdateUtility
{
    /// <summary>
    /// Protects the proxy credentials kept in the registry, for the current user (DPAPI).
    /// </summary>
    internal static class Crypto
    {
        /// <summary>Encrypt text into Base64
        /// </summary>
        public static string Encrypt(string text)
        {
            byte[] data = ProtectedData.Protect(Encoding.UTF8.GetBytes(text), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(data);
        }

        /// <summary>Decrypt the Base64 that Encrypt made
        /// </summary>
        public static string Decrypt(string text)
        {
            byte[] data = ProtectedData.Unprotect(Convert.FromBase64String(text), null, DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(data);
        }
    }
}
