using System;

namespace TalleNia
{
    /// <summary>
    /// The service's entry point. Declared; the [start] issue writes it.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            throw new NotImplementedException("The [start] issue writes the service's start.");
        }
    }
}
