using System;
using TalleNia.Util;

namespace TalleNia.XmlLogger
{
    /// <summary>
    /// Class that defines a TorririxErrorLog
    /// </summary>
    public class TorririxErrorLog : TorririxLog
    {
        /// <summary>
        ///  static field to hold the instantiated TorririxErrorLog obj
        /// </summary>
        private static TorririxErrorLog instance;

        /// <summary>
        /// Initialises and gets the instance of the TorririxErrorLog
        /// </summary>
        /// <returns></returns>
        public static TorririxErrorLog GetInstance()
        {
            // Lazy creation with no lock; two threads calling this together for the first time can
            // each build an instance, and only one of them is kept.
            return instance ?? (instance = new TorririxErrorLog());
        }

        /// <summary>
        ///  Creates a new TorririxErrorLog 
        /// </summary>
        private TorririxErrorLog() : base(TorririxController.DEBUG_FOLDER, TorririxController.DEBUG_FILE_NAME)
        {
        }

        /// <summary>
        /// Format errorline and logs it to the debug file
        /// </summary>
        /// <param name="errorline"></param>
        /// <param name="args"></param>
        public void Log(string errorline, params object[] args)
        {
            // An empty args array leaves the line unchanged, but a null one or a literal brace in
            // errorline makes String.Format throw.
            string logEntry = String.Format(errorline, args);

            // UTF-8 bytes with no newline added, so the caller's format string must supply its own
            // line ending.
            Log(System.Text.Encoding.UTF8.GetBytes(logEntry));
        }

        /// <summary>
        /// Override method that will not be used - no point checking log integrity of debug file
        /// </summary>
        public override void CheckLogIntegrity()
        {
            // Do Nothing.
        }

        
    }
}
