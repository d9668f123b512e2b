/*
 * AES-encrypts a non-empty string with the caller's key and IV. It writes the text through a
 * StreamWriter into a memory-backed CryptoStream and returns the ciphertext bytes that
 * Decrypt.DoDecrypt turns back into the string.
 */
using System;
using System.Linq;
using System.IO;
using System.Security.Cryptography;

namespace KeyMasterLib
{
    public class Encrypt
    {
        public static byte[] DoEncrypt(string prmText, byte[] key, byte[] iv)
        {
            // An empty string is rejected along with null, so it can never be encrypted.
            if (prmText == null || prmText.Length <= 0) throw new ArgumentNullException("plainText");
            if (key == null || key.Length <= 0) throw new ArgumentNullException("Key");
            if (iv == null || iv.Length <= 0) throw new ArgumentNullException("Key");

            byte[] ret;

            using (AesCryptoServiceProvider csp = new AesCryptoServiceProvider())
            {
                // The key must be 16, 24 or 32 bytes long, or this setter throws.
                csp.Key = key;
                csp.IV = iv;

                ICryptoTransform ct = csp.CreateEncryptor(csp.Key, csp.IV);
                using (var ms = new MemoryStream())
                {
                    using (var cs = new CryptoStream(ms, ct, CryptoStreamMode.Write))
                    {
                        using (var writer = new StreamWriter(cs))
                        {
                            writer.Write(prmText);
                        }

                        // The bytes are copied only after the writer is disposed, because that
                        // closes the CryptoStream and writes the final padded block.
                        ret = ms.ToArray();
                    }
                }
            }

            return ret;
        }
    }
}
