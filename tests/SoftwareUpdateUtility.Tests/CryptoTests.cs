/*
 * Checks that Crypto.Encrypt hides the user name in its Base64 output and that Decrypt gives back
 * the exact text, newline included.
 */
using Xunit;

namespace SoftwareUpdateUtility.Tests
{
    public class CryptoTests
    {
        [Fact]
        public void EncryptedCredentials_DecryptBack()
        {
            string plain = "proxyuser\npass word";
            string stored = Crypto.Encrypt(plain);

            Assert.DoesNotContain("proxyuser", stored);
            Assert.Equal(plain, Crypto.Decrypt(stored));
        }
    }
}
