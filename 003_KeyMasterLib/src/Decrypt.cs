using System.IO;
using System.Security.Cryptography;

namespace KeyMasterLib
{
    public class Decrypt
    {
        public static string DoDecrypt(byte[] prmArray, byte[] key, byte[] iv)
        {
            ICryptoTransform ct = null;
            string ret;

            using(AesCryptoServiceProvider cs = new AesCryptoServiceProvider())
            {
                cs.IV = iv;
                cs.Padding = PaddingMode.PKCS7;
                ct = cs.CreateDecryptor(key, cs.IV);
                using(MemoryStream ms = new MemoryStream(prmArray))
                {
                    using(CryptoStream crytoSteam = new CryptoStream(ms, ct, CryptoStreamMode.Read))
                    {
                        using(StreamReader sr = new StreamReader(crytoSteam))
                        {
                            ret = sr.ReadToEnd();
                        }
                    }
                }
            }
            return ret;
        }
    }
}
