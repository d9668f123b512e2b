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
        /// The file version of client\nml; empty when there is none
        /// </summary>
        public string Version
        {
            get
            {
                string path = TorririxController.NETWORK_MANAGER_PATH;
                return File.Exists(path) ? FileVersionInfo.GetVersionInfo(path).FileVersion ?? string.Empty : string.Empty;
            }
        }
    }
}
