/*
 * Carries an XRT information response under opcode 67, with version, key, reboot, talkpath and
 * failover fields, and hands itself to a visitor through Accept. XrtVersion is a packed 64-bit
 * value. GetXrtVersion slices it into bit fields, and GetNtiVersion puts the version-type name in
 * front of XrtVersionParser's text. Role starts as STAND_ALONE and State as Active.
 */
namespace NnmMessaging {
    using System;
    using NnmMessaging.Failover;
    using NnmMessaging.Util.Xrt;

    public class NnmXrtInfoResp : NtiNetMsg {
        public enum VersionType { A = 0, B = 1, C = 2, D = 3, R = 4, S = 5 };

        public const int OP_CODE = 67;
        public VersionType XrtVersionType = VersionType.D;
        public long XrtVersion = 0;
        public string NtiKey = "";
        public ulong NtiReboots = 0;
        public int NtiVersionTypeNum = 0;
        public int AdccNoTalkpaths = 0;
        public string WindRiverVersion = "";

        private FailoverRole role = FailoverRole.STAND_ALONE;
        private FailoverState state = FailoverState.Active;

        public NnmXrtInfoResp() {
        }

        #region Role

        public FailoverRole Role {
            get { return role; }
            set { role = value; }
        }

        #endregion

        #region GetXrtVersion

        public long GetXrtVersionLong {
            get { return XrtVersion; }
            set { XrtVersion = value; }
        }

        public string GetXrtVersion {
            get {
                // Bits 40 and up give Version, bits 32–39 Revision, 24–31 Release, 16–23
                // MinorVersion and the low 16 bits MinorRelease. Only Version, Revision and
                // MinorRelease reach the output, so 0x020304000005 yields "2.3.5".
                int Version = (int)(XrtVersion >> 40);
                int Revision = (int) ((XrtVersion >> 32) & 0xff);
                int Release = (int) ((XrtVersion >> 24) & 0xff);
                int MinorVersion = (int) ((XrtVersion >> 16) & 0xff);
                int MinorRelease = (int) (XrtVersion & 0xffff);
                return String.Format("{0}.{1}.{2}", Version, Revision, MinorRelease);
            }
        }

        public string GetNtiVersion {
            // The enum name, for example D, is written directly before the parser's text.
            get { return String.Format("{0}{1}", XrtVersionType, new XrtVersionParser(XrtVersion).ToString()); }
        }

        /// <summary>
        /// Maps 1 to "0A", 2 to "1", and every other value, including 0 and negatives, to "0".
        /// </summary>
        public static String ConvertVersionMinor(int version) {
            String versionString = "";

            switch (version) {
                case 1:
                    versionString = "0A";
                    break;
                case 2:
                    versionString = "1";
                    break;
                default:
                    versionString = "0";
                    break;
            }

            return versionString;
        }

        #endregion

        public override int OpCode {
            get { return OP_CODE; }
        }

        #region State

        public FailoverState State {
            get { return state; }
            set { state = value; }
        }

        #endregion

        public override void Accept(INtiNetMsgElementVisitor visitor) {
            visitor.Visit(this);
        }
    }
}
