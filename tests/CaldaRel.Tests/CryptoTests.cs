using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace CaldaRel.Tests
{
    public class CryptoTests
    {
        [Fact]
        public void RsaRoundTripAndSignature()
        {
            using (var rsa = new RSACryptoServiceProvider(2048))
            {
                byte[] plain = Encoding.UTF8.GetBytes("topic data");
                byte[] enc = RSACrypting.RSAEncrypt(plain, rsa.ExportParameters(false), true);
                Assert.Equal(plain, RSACrypting.RSADecrypt(enc, rsa.ExportParameters(true), true));

                string signature = RSACrypting.SignData("licence text", rsa);
                Assert.True(RSACrypting.VerifySignature(rsa, "licence text", signature));
                Assert.False(RSACrypting.VerifySignature(rsa, "licence text!", signature));
            }
        }

        [Fact]
        public void TripleDesRoundTrip()
        {
            var des = new TripleDESCrypting("a key of the caller");
            string enc = des.Encrypt("secret text");
            Assert.NotEqual("secret text", enc);
            Assert.Equal("secret text", new TripleDESCrypting("a key of the caller", des.Vector).Decrypt(enc));
        }

        [Fact]
        public void TripleDesTakesNewVectorForEachEncryption()
        {
            var des = new TripleDESCrypting("a key of the caller");
            string first = des.Encrypt("same text");
            string second = des.Encrypt("same text");
            Assert.NotEqual(first, second);
            Assert.Equal("same text", des.Decrypt(second));
            // A decrypted string's vector is not taken for the next encryption.
            Assert.NotEqual(second.Substring(0, 11), des.Encrypt("same text").Substring(0, 11));
            Assert.Equal("same text", des.Decrypt(first));
        }
    }
}
