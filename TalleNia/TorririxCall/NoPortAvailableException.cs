using System;

namespace TalleNia.TorririxCall
{
    /// <summary>
    /// Thrown when every port of a port list is taken
    /// </summary>
    public class NoPortAvailableException : Exception
    {
    }
}
