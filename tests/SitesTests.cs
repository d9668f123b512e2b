/*
 * Runs the service against one radio site, played by a SiteTestPeer, with network id 3 and site 5,
 * so the unit registry prints units held there as Site:3-5. Tests send site messages such as mass
 * registrations and call requests, then read back the console registry dump, the event log or a
 * Network Manager client's site status. Expect on the peer skips unrelated messages, and several
 * tests wait for a watch message first so the link is up before they send.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using NnmMessaging;
using NnmMessaging.auth;
using NnmMessaging.Torririx;
using TalleNia.Xrc.TrustedConnection.Messages;
using TorririxConfigurationLib;
using Xunit;

namespace TalleNia.Tests
{
    /// <summary>
    /// The service's link to a radio site (network 3, site 5), played by a SiteTestPeer.
    /// </summary>
    public class SitesTests : IDisposable
    {
        private readonly SiteTestPeer site = new SiteTestPeer();
        private readonly RunningService service;

        public SitesTests()
        {
            service = new RunningService(cfg =>
            {
                cfg.NetworkId = 3;
                cfg.SiteInfoList.Add(new TorririxSiteInfo { SiteId = 5, Alias = "Hill", Host = "127.0.0.1", Port = site.Port });
            });
        }

        public void Dispose()
        {
            service.Dispose();
            site.Dispose();
        }

        private static TorririxUnit Su(int id)
        {
            return new TorririxUnit { Type = UnitType.Su, Id = id };
        }

        // The unit registry as the console command r prints it now.
        private string UnitRegistry()
        {
            // Splitting on the closing tag gives one more piece than there are dumps, so the count
            // grows by one when a new dump is complete; the text from the last opening tag is the
            // newest dump.
            Func<int> printed = () => service.Output.Split(new[] { "</UnitRegistry>" }, StringSplitOptions.None).Length;
            int before = printed();
            service.Command("r");
            RunningService.WaitFor(() => printed() > before, 10, "the unit registry");
            string output = service.Output;
            return output.Substring(output.LastIndexOf("<UnitRegistry>"));
        }

        // r walks the unit registry while the site's mass registrations add to it
        [Fact]
        public void TheUnitRegistryPrintsWhileMassRegsAddUnits()
        {
            site.Expect<XrcTcWatchReg>();
            // 20 rounds of 300 ids: round 0 covers 1000 to 1299 and round 19 covers 6700 to 6999,
            // so SU 6999 arrives last; r runs after each send so printing overlaps the additions.
            for (int round = 0; round < 20; round++)
            {
                var mass = new XrcTcMassReg();
                for (int id = 1000 + round * 300; id < 1300 + round * 300; id++)
                    mass.RegisteredIds.Add(new TorririxRegRecord { Unit = Su(id), Timestamp = 10 });
                site.Send(mass);
                service.Command("r");
            }
            RunningService.WaitFor(() => UnitRegistry().Contains("SU:6999 Reg Site:3-5"), 10, "the last mass registration");
        }

        [Fact]
        public void TheServiceRegistersWatchesAndLogsTheConnection()
        {
            // Each Expect discards what it skips, so these three must arrive in this order.
            site.Expect<XrcTcRegReq>();
            site.Expect<XrcTcWatchReg>();
            site.Expect<XrcTcWatchCall>();
            RunningService.WaitFor(() => RunningService.LogText(TorririxController.EVENTLOG_FOLDER).Contains("<ConnectionEvent Connected=\"true\" SiteID=\"5\" "), 10, "the connection event");
        }

        [Fact]
        public void MassRegSuRegAndUnitDeregChangeTheUnitRegistry()
        {
            site.Expect<XrcTcWatchReg>();
            var mass = new XrcTcMassReg();
            // Both units come from the site at timestamp 10; after the SU registration at 20 and
            // the deregistration at 30, 102 must show at 3-5 and 100 with no site.
            mass.RegisteredIds.Add(new TorririxRegRecord { Unit = Su(100), Timestamp = 10 });
            mass.RegisteredIds.Add(new TorririxRegRecord { Unit = Su(101), Timestamp = 10 });
            site.Send(mass);
            RunningService.WaitFor(() => UnitRegistry().Contains("SU:101 Reg Site:3-5"), 10, "the mass registration");

            site.Send(new XrcTcSuReg { Su = Su(102), Timestamp = 20 });
            site.Send(new XrcTcUnitDereg { Unit = Su(100), Timestamp = 30 });
            RunningService.WaitFor(() => UnitRegistry().Contains("SU:100 Reg Site:None."), 10, "the deregistration");
            string registry = UnitRegistry();
            Assert.Contains("SU:101 Reg Site:3-5", registry);
            Assert.Contains("SU:102 Reg Site:3-5", registry);
        }

        [Fact]
        public void TheNetworkManagerSeesTheSiteConnectedUntilItDropsAndAfterItsReconnect()
        {
            site.Expect<XrcTcWatchCall>();
            using (var manager = new NnmTestClient(TorririxConfiguration.GetInstance().NetworkManagerConnectionPort))
            {
                Assert.IsType<NnmLoginToken>(manager.Login(TorririxConfiguration.DEFAULT_USERNAME, TorririxConfiguration.DEFAULT_PASSWORD));
                Func<bool> connected = () =>
                {
                    manager.Send(new NnmTorririxSiteStatusReq());
                    NtiNetMsg msg;
                    // Skips other Network Manager messages until the status response comes.
                    while (!((msg = manager.Receive()) is NnmTorririxSiteStatusResp))
                    {
                    }
                    return ((NnmTorririxSiteStatusResp)msg).SiteStatusList.Single(s => s.SiteNo == 5).Connected;
                };
                RunningService.WaitFor(connected, 5, "the site connected");

                site.Drop();
                // The service connects again 5 s after a loss.
                RunningService.WaitFor(() => !connected(), 4, "the site not connected");
                // A new call watch arrives on the new link.
                site.Expect<XrcTcWatchCall>();
                RunningService.WaitFor(connected, 5, "the site connected again");
            }
        }

        [Fact]
        public void ASiteThatStaysAwayIsReportedLostOnce()
        {
            site.Expect<XrcTcWatchCall>();
            // Disposing the peer stops its listener, so the service's reconnects fail.
            site.Dispose();
            service.WaitForOutput("connect failed");
            // The extra second lets any further disconnect event reach the log before exactly one
            // is required.
            Thread.Sleep(1000);
            Assert.Single(Regex.Matches(RunningService.LogText(TorririxController.EVENTLOG_FOLDER), "<ConnectionEvent Connected=\"false\""));
        }

        [Fact]
        public void ARadiosCallRequestIsRefusedWithItsIdWhileNoSipGatewayIsFree()
        {
            // This class configures no SIP resource; the response must echo the request's
            // MessageId and radio id 100 with an error result.
            site.Expect<XrcTcWatchCall>();
            var request = new XrcTcNetCallRequest { Radio = Su(100), Port = 40000 };
            site.Send(request);
            var response = site.Expect<XrcTcNetCallResponse>();
            Assert.Equal(request.MessageId, response.MessageId);
            Assert.Equal(TcCallRequestResultCode.Error, response.Result);
            Assert.Equal(100, response.Source.Id);
        }
    }
}
