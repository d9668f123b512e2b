/*
 * Derives a 16-byte AES-128 key by MD5-hashing the UTF-8 bytes of the given public string followed
 * by a fixed suffix, so equal inputs give equal keys.
 */
using System.Text;
using System.Security.Cryptography;

namespace KeyMasterLib
{
    public class PrivateKey
    {
        private static string privateKey = "PRIVATE_KEY_PLACEHOLDER";

        public static byte[] GetKey(string publicKey)
        {
            byte[] ret;
            string key = publicKey + privateKey;
            using(MD5 md = MD5.Create())
            {
                ret = md.ComputeHash(UTF8Encoding.UTF8.GetBytes(key));
            }
            return ret;
        }
    }
}
