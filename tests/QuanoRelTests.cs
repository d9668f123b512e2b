using System.Diagnostics;
using System.IO;
using Xunit;

namespace TalleNia.Tests
{
    public class QuanoRelTests
    {
        // QuanoRel restarts the service through the Windows service manager, which this machine
        // lacks: it starts, finds no service to control and exits.
        [Fact]
        public void QuanoRelStartsAndExits()
        {
            var psi = new ProcessStartInfo("mono", Path.Combine(Directory.GetCurrentDirectory(), "QuanoRel.exe")) { UseShellExecute = false };
            using (Process p = Process.Start(psi))
            {
                Assert.True(p.WaitForExit(60000));
                Assert.Equal(0, p.ExitCode);
            }
        }
    }
}
