/*
 * Checks the event and call logs, the unit registration records and the key check. The log tests
 * clear a log, start it, write records, poll its text until an expected word appears, stop it and
 * clear it again. The registration tests replay register and deregister steps with timestamps and
 * assert which site or sites each record keeps.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using CalvoTor;
using TalleNia.Units;
using TalleNia.XmlLogger;
using TalleNia.Xrc.Site;
using TorririxConfigurationLib;
using TorririxConfigurationLib.Logging;
using TorririxConfigurationLib.Logging.CallLogs;
using TorririxConfigurationLib.Logging.EventLogs;
using Xunit;

namespace TalleNia.Tests
{
    public class ServiceBaseTests
    {
        /// <summary>
        /// Copies every stored record into a memory buffer and decodes it as UTF-8, so assertions
        /// work on plain text.
        /// </summary>
        internal static string ReadAll(TorririxLog log)
        {
            var ms = new MemoryStream();
            log.ReadAllLogs(ms);
            return Encoding.UTF8.GetString(ms.ToArray());
        }

        internal static string LoggedText(TorririxLog log, string expected)
        {
            // Polls up to 100 times at 50 ms, about 5 s, so a record that reaches the log after
            // Log returns still counts; on timeout it returns the text anyway and the caller's
            // assertions fail.
            for (int i = 0; i < 100 && !ReadAll(log).Contains(expected); i++)
                Thread.Sleep(50);
            return ReadAll(log);
        }

        [Fact]
        public void EventLogKeepsRecordsUntilCleared()
        {
            TorririxEventLog log = TorririxEventLog.GetInstance();
            // GetInstance hands back a shared log, so clearing first keeps records from earlier
            // runs out of the assertions.
            log.ClearAllLogs();
            log.Start();
            log.Log(new TorririxEventLogConnectionEvent { EndPoint = "10.9.8.7", SiteId = 12, IsConnected = true, Time = DateTime.UtcNow });
            log.Log(new TorririxEventLogBootEvent { Status = TorririxBootStatus.Started, TorririxVersion = TorririxVersion.DisplayVersion, Time = DateTime.UtcNow });

            string text = LoggedText(log, "BootEvent");
            log.Stop();
            Assert.Contains("10.9.8.7", text);
            Assert.Contains("BootEvent", text);
            // Stopping the log leaves its records in place; only ClearAllLogs removes them.
            Assert.True(log.LogsExist());

            log.ClearAllLogs();
            Assert.False(log.LogsExist());
            Assert.Equal("", ReadAll(log));
        }

        [Fact]
        public void CallLogKeepsRecordsUntilCleared()
        {
            TorririxCallLog log = TorririxCallLog.GetInstance();
            log.ClearAllLogs();
            log.Start();
            log.Log(new TorririxCallLogCallRecord { Record = new TorririxCallRecord { CallId = "call-7", CallType = TorririxCallType.InboundGroup, TargetId = 2001 }, Time = DateTime.UtcNow });

            string text = LoggedText(log, "call-7");
            log.Stop();
            Assert.Contains("InboundGroup", text);
            Assert.Contains("2001", text);

            log.ClearAllLogs();
            Assert.False(log.LogsExist());
        }

        [Fact]
        public void SubscriberRegistrationFollowsSiteAndTimestamp()
        {
            var siteA = new XrcSite(1, 1, "A", "127.0.0.1", 1);
            var siteB = new XrcSite(1, 2, "B", "127.0.0.1", 2);
            var su = new TorririxSuRegRecord { Id = 42 };

            // Trace: registered at A with 100; a deregistration from B, the other site, leaves it
            // registered, and one from A at 50, older than 100, is ignored.
            su.Register(siteA, 100);
            su.Deregister(siteB, 200);
            Assert.True(su.IsRegistered());
            su.Deregister(siteA, 50);
            Assert.Same(siteA, su.RegisteredSite);

            // Registering at B with 300 moves the record there; A's untimed deregistration leaves
            // it alone, while B's at 300, equal to the registration time, ends it.
            su.Register(siteB, 300);
            su.Deregister(siteA);
            Assert.Same(siteB, su.RegisteredSite);
            su.Deregister(siteB, 300);
            Assert.False(su.IsRegistered());
        }

        [Fact]
        public void GroupRegistrationKeepsEverySite()
        {
            var siteA = new XrcSite(1, 1, "A", "127.0.0.1", 1);
            var siteB = new XrcSite(1, 2, "B", "127.0.0.1", 2);
            var group = new TorririxGroupRegRecord { Id = 7 };

            group.Register(siteA, 100);
            group.Register(siteB, 100);
            // Registering A again at 150 adds no second entry, and afterwards A's deregistration
            // at 120 is ignored while the one at 150 removes it.
            group.Register(siteA, 150);
            Assert.Equal(2, group.RegisteredSites.Count);

            group.Deregister(siteA, 120);
            Assert.Contains(siteA, group.RegisteredSites);
            group.Deregister(siteA, 150);
            Assert.DoesNotContain(siteA, group.RegisteredSites);

            // Emptying the list directly leaves IsRegistered true, so that state does not follow
            // the list alone; a deregistration from B does end it.
            group.RegisteredSites.Clear();
            Assert.True(group.IsRegistered());
            group.Deregister(siteB);
            Assert.False(group.IsRegistered());
            // A group key and a subscriber key built from the same id 7 must differ.
            Assert.NotEqual(TorririxSuRegRecord.MakeKey(7), group.Key);
        }

        [Fact]
        public void KeyCheckFindsNoKey()
        {
            // The product type is set before EvviVel is built; with no key attached each query
            // returns its empty value.
            ProductObjectCreator.SetProductType(typeof(TorririxProductCode));
            var key = new EvviVel();

            Assert.False(key.IsPresent());
            Assert.Equal("", key.GetSerialNumber());
            Assert.Empty(key.GetConnectedUsbDongles());
            Assert.Equal(DateTime.MinValue, key.GetCurrentDateTime());
        }
    }
}
