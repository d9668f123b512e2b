/*
 * Reverses Encrypt.DoEncrypt by AES-decrypting a byte array with the given key and IV and reading
 * the resulting plaintext back as one string.
 */
using System.IO;
using System.Security.Cryptography;

namespace KeyMasterLib
{
    public class Decrypt
    {
        public static string DoDecrypt(byte[] prmArray, byte[] key, byte[] iv)
        {
            string ret;

            using(AesCryptoServiceProvider csp = new AesCryptoServiceProvider())
            {
                csp.IV = iv;
                csp.Padding = PaddingMode.PKCS7;
                // The key goes directly to CreateDecryptor instead of csp.Key, and it must be the
                // same bytes used to encrypt, such as a 16-byte PrivateKey.GetKey hash.
                ICryptoTransform ct = csp.CreateDecryptor(key, csp.IV);
                using(MemoryStream ms = new MemoryStream(prmArray))
                {
                    using(CryptoStream cryptoStream = new CryptoStream(ms, ct, CryptoStreamMode.Read))
                    {
                        using(StreamReader sr = new StreamReader(cryptoStream))
                        {
                            // ReadToEnd pulls every block through the decryptor. A wrong key or IV
                            // usually fails the PKCS7 padding check and throws here.
                            ret = sr.ReadToEnd();
                        }
                    }
                }
            }
            return ret;
        }
    }
}
