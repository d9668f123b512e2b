using System.Diagnostics;

namespace CalvoTor
{
    /// <summary>
    /// Writes errors to the Windows event log.
    /// </summary>
    public static class ErrorLog
    {
        /// <summary>
        /// The event logs this library writes to.
        /// </summary>
        public enum LogLocations
        {
            Deplorer
        }

        public static void Write( LogLocations location, EventLogEntryType type, string source, string message )
        {
            Write( location, type, source, message, null );
        }

        public static void Write( LogLocations location, EventLogEntryType type, string source, string message, string details )
        {
            string text = details == null ? message : message + "\r\n" + details;

            using( EventLog log = new EventLog( location.ToString(), ".", source ) )
            {
                log.WriteEntry( text, type );
            }
        }
    }
}
