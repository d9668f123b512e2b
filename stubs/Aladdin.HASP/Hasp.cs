// Stand-in for the vendor's HASP key API (Aladdin.HASP). The key device and its vendor library
// cannot be had here, so this stand-in always answers that no key is present: every login, query,
// clock and memory access fails with KeyNotFound. Nothing may make it answer otherwise.
using System;

namespace Aladdin.HASP
{
    public enum HaspStatus
    {
        StatusOk = 0,
        KeyNotFound = 7
    }

    public enum HaspFileId
    {
        ReadWrite = 0xfff4
    }

    public class HaspFeature
    {
        public static readonly HaspFeature Default = new HaspFeature();
    }

    public class HaspFile
    {
        public HaspStatus Read(byte[] buffer, int offset, int length)
        {
            return HaspStatus.KeyNotFound;
        }

        public HaspStatus Write(byte[] buffer, int offset, int length)
        {
            return HaspStatus.KeyNotFound;
        }
    }

    public class Hasp
    {
        public const string SessionInfo = "<haspformat format=\"sessioninfo\"/>";
        public const string KeyInfo = "<haspformat format=\"keyinfo\"/>";

        public Hasp(HaspFeature feature)
        {
        }

        public HaspStatus Login(string vendorCode, string scope)
        {
            return HaspStatus.KeyNotFound;
        }

        public HaspStatus Logout()
        {
            return HaspStatus.KeyNotFound;
        }

        public HaspStatus GetSessionInfo(string format, ref string info)
        {
            return HaspStatus.KeyNotFound;
        }

        public HaspStatus GetRtc(ref DateTime time)
        {
            return HaspStatus.KeyNotFound;
        }

        public HaspFile GetFile(HaspFileId fileId)
        {
            return new HaspFile();
        }

        public static HaspStatus GetInfo(string scope, string format, string vendorCode, ref string info)
        {
            return HaspStatus.KeyNotFound;
        }
    }
}
