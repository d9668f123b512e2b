using System.Diagnostics;
using System.IO;

namespace TalleNia.Xrc.NetworkManager
{
    /// <summary>
    /// The version of the network manager client file that the service hands out
    /// </summary>
    public class NetworkManagerFileVersion
    {
        private static NetworkManagerFileVersion instance;

        public static NetworkManagerFileVersion GetInstance()
        {
            return instance ?? (instance = new NetworkManagerFileVersion());
        }

        private NetworkManagerFileVersion()
        {
        }

        /// <summary>
        /// The file version of client\nml, packed like TorririxVersion.Version; 0 when there is none
        /// </summary>
        public long Version
        {
            get
            {
                if (!File.Exists(TorririxController.NETWORK_MANAGER_PATH))
                {
                    return 0;
                }
                FileVersionInfo info = FileVersionInfo.GetVersionInfo(TorririxController.NETWORK_MANAGER_PATH);
                return ((long)info.FileMajorPart << 40) | ((long)info.FileMinorPart << 32) | ((long)info.FileBuildPart << 24) | (long)info.FilePrivatePart;
            }
        }
    }
}
