using System;

namespace NnmMessaging.Util.Xrt {
    /// <summary>
    /// Shows a packed version (see NnmXrtInfoResp.GetXrtVersion) as a 2-digit version, a 2-digit
    /// revision and a 4-digit minor release, e.g. "01.00.0076".
    /// </summary>
    public class XrtVersionParser {
        private long version;

        public XrtVersionParser(long version) {
            this.version = version;
        }

        public override string ToString() {
            return String.Format("{0:D2}.{1:D2}.{2:D4}", (int)(version >> 40), (int)((version >> 32) & 0xff), (int)(version & 0xffff));
        }
    }
}
