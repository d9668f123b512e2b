/*
 * Round-trip and argument checks for KeyMasterLib's Encrypt and Decrypt, using a key from
 * PrivateKey.GetKey and the same IV in both directions.
 */
using System;
using KeyMasterLib;
using Xunit;

namespace TalleNia.Tests
{
    public class KeyMasterTests
    {
        private static readonly byte[] Iv = new byte[16];

        [Fact]
        public void EncryptedTextDecryptsBackUnderTheSameKey()
        {
            byte[] key = PrivateKey.GetKey("BOX-0042");
            byte[] cipher = Encrypt.DoEncrypt("gatekeeper text", key, Iv);

            // Read as UTF-8, the cipher must differ from the plain text, so the text was really
            // transformed.
            Assert.NotEqual("gatekeeper text", System.Text.Encoding.UTF8.GetString(cipher));
            Assert.Equal("gatekeeper text", Decrypt.DoDecrypt(cipher, key, Iv));
        }

        [Theory]
        [InlineData(null, 16, 16)]
        [InlineData("", 16, 16)]
        [InlineData("text", 0, 16)]
        [InlineData("text", 16, 0)]
        public void EncryptRefusesMissingTextKeyOrIv(string text, int keyLength, int ivLength)
        {
            Assert.Throws<ArgumentNullException>(() => Encrypt.DoEncrypt(text, new byte[keyLength], new byte[ivLength]));
        }

        [Fact]
        public void EncryptRefusesNullKeyAndIv()
        {
            Assert.Throws<ArgumentNullException>(() => Encrypt.DoEncrypt("text", null, Iv));
            Assert.Throws<ArgumentNullException>(() => Encrypt.DoEncrypt("text", new byte[16], null));
        }
    }
}
