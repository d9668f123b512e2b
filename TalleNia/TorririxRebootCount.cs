using System;
using System.IO;
using TalleNia.Util;

namespace TalleNia
{
    /// <summary>
    /// Counts the starts of the service in the reboot count file
    /// </summary>
    public class TorririxRebootCount
    {
        private static TorririxRebootCount instance;

        private readonly long count;

        public static TorririxRebootCount GetInstance()
        {
            return instance ?? (instance = new TorririxRebootCount());
        }

        /// <summary>
        /// Reads the count so far and writes it back with this start added
        /// </summary>
        private TorririxRebootCount()
        {
            try
            {
                if (File.Exists(TorririxController.REBOOT_COUNT_LOC))
                {
                    count = BitConverter.ToInt64(File.ReadAllBytes(TorririxController.REBOOT_COUNT_LOC), 0);
                }
            }
            catch (Exception e)
            {
                TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_ERR, "Could not read the reboot count. {0}", e);
            }
            count++;
            File.WriteAllBytes(TorririxController.REBOOT_COUNT_LOC, BitConverter.GetBytes(count));
        }

        public long Count
        {
            get { return count; }
        }
    }
}
