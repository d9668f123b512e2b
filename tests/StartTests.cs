/*
 * Tests three round trips through the shared singletons: the controller writing its configuration
 * file and boot events on Start and Stop, the debug "ver" command printing the display version,
 * and a setup request answered by the streaming server process over the named pipe. Each test
 * resets or detaches the singleton state it depends on.
 */
using System.Diagnostics;
using System.IO;
using System.Threading;
using TalleNia.TorririxPipes;
using TalleNia.TorririxPipes.Messages;
using TalleNia.Util;
using TalleNia.XmlLogger;
using TorririxConfigurationLib;
using TorririxConfigurationLib.Logging;
using Xunit;

namespace TalleNia.Tests
{
    public class StartTests
    {
        // Start and Stop well inside the minute after which the key check (no key here) stops it.
        [Fact]
        public void ControllerStartAndStopWriteConfigAndBootEvents()
        {
            TorririxController controller = TorririxController.GetInstance();
            // Clearing the logs leaves only this run's boot events for the assertions below.
            TorririxEventLog.GetInstance().ClearAllLogs();
            // Stop saves the configuration: let it save the defaults, not another test's settings
            TorririxConfiguration.Default();
            // With the file gone, the File.Exists check proves that Stop wrote it.
            File.Delete(TorririxController.CONFIG_FILE_LOC);

            controller.Start(false);
            controller.Stop("TEST", TorririxRebootReason.UserInput);

            Assert.True(File.Exists(TorririxController.CONFIG_FILE_LOC));
            string events = ServiceBaseTests.LoggedText(TorririxEventLog.GetInstance(), "Stopping");
            Assert.Contains("Status=\"Starting\"", events);
            Assert.Contains("<Reason>UserInput</Reason>", events);
            Assert.Contains("Status=\"Stopping\"", events);
        }

        [Fact]
        public void DebugVerShowsTheVersion()
        {
            var output = new StringWriter();
            TorririxDebug.GetInstance().RegisterOutput(output);
            TorririxDebug.GetInstance().ParseDebugCommand("ver");
            // Output is polled for up to 100 × 50 ms, about 5 seconds, rather than read as soon as
            // ParseDebugCommand returns.
            for (int i = 0; i < 100 && !output.ToString().Contains(TorririxVersion.DisplayVersion); i++)
                Thread.Sleep(50);
            // Detaching the writer stops the shared debug instance from writing to it after this
            // test.
            TorririxDebug.GetInstance().UnregisterOutput(output);

            Assert.Contains(TorririxVersion.DisplayVersion, output.ToString());
        }

        [Fact]
        public void StreamingServerAnswersSetupRequest()
        {
            TorririxNamedPipeServer pipe = TorririxNamedPipeServer.GetInstance();
            // The pipe server runs before the process starts, so the streaming server has
            // something to connect to.
            pipe.Start();
            string dir = Path.GetDirectoryName(typeof(TorririxNamedPipeServer).Assembly.Location);
            Process server = Process.Start(new ProcessStartInfo(Path.Combine(dir, "TORRIRIXStreamingServerConsole.exe")) { UseShellExecute = false });

            var request = new XssSetupPrivateInterconnect();
            TorririxNamedPipeServer.TorririxNpsTransaction transaction = null;
            // Requests sent before the streaming server has connected are dropped: ask again
            for (int i = 0; i < 40 && (transaction == null || transaction.Received == null); i++)
            {
                transaction = pipe.GetTransaction();
                transaction.TimeoutMs = 250;
                transaction.SendWait(request);
            }
            pipe.ShutDown();
            // The server gets 5 seconds to exit and is then killed, so no process outlives the
            // test.
            if (!server.WaitForExit(5000)) server.Kill();

            // IsType fails when no reply arrived, since Received is then null.
            var response = Assert.IsType<XssSetupPcmToIpscResp>(transaction.Received);
            Assert.Equal(request.MessageId, response.MessageId);
            Assert.Equal(request.ServerType, response.ServerType);
            Assert.Equal(TorririxStreamingServerMessage.SESSION_RESPONSE_OK, response.Result);
            // The server id must contain at least one nonzero byte.
            Assert.Contains(response.ServerId, b => b != 0);
        }
    }
}
