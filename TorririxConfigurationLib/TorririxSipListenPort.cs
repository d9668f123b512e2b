/*
 * Wraps a SIP listen port number, compared by value.
 */
using System;

namespace TorririxConfigurationLib
{
    public class TorririxSipListenPort
    {
        public int Port;

        /// <summary>
        /// Private, so callers outside the class must supply a port.
        /// </summary>
        private TorririxSipListenPort ()
	    {
	    }

        public TorririxSipListenPort(int port)
        {
            Port = port;
        }

        public override bool Equals(Object obj)
        {
            if(obj == null || !(obj is TorririxSipListenPort))
            {
                return false;
            }

            return this.Port == ((TorririxSipListenPort)obj).Port;
        }
    }
}
