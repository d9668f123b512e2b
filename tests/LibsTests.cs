/*
 * These tests call the libraries directly, without the service. They cover the configuration
 * singleton's save, load, defaults and dirty tracking; site list sorting; event record XML; the
 * string codecs of two ByteShift classes; a prompt-to-private-call message; the licence manager;
 * and NNM message encoding and version strings. The configuration tests share one collection and
 * reset the singleton with Default() before relying on it.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using CpLicenseLib;
using CpLicenseLib.Licenses;
using NnmMessaging;
using NnmMessaging.EventLog;
using TorririxConfigurationLib;
using TorririxConfigurationLib.Logging.EventLogs;
using TalleNia.TorririxPipes.Messages;
using Xunit;

namespace TalleNia.Tests
{
    [Collection("Configuration")]
    public class ConfigurationTests
    {
        [Fact]
        public void SavedConfigurationLoadsBackWithTheSameValues()
        {
            // Default() first makes the test start from defaults, whatever an earlier test left in
            // the singleton.
            TorririxConfiguration.Default();
            TorririxConfiguration config = TorririxConfiguration.GetInstance();
            config.Alias = "North";
            config.NetworkManagerConnectionPort = 4555;
            config.SiteInfoList.Add(new TorririxSiteInfo("10.1.1.1", 7000, 3, "Hill", TorririxSiteInfo.SiteType.XRC9000, "", new Tuuid()));
            var ms = new MemoryStream();
            config.SaveToFile(ms);

            // The singleton is reset before loading, so the equal values below can only have come
            // from the stream.
            TorririxConfiguration.Default();
            ms.Position = 0;
            Assert.True(TorririxConfiguration.Load(ms));

            TorririxConfiguration loaded = TorririxConfiguration.GetInstance();
            Assert.Equal("North", loaded.Alias);
            Assert.Equal(4555, loaded.NetworkManagerConnectionPort);
            // The two site entries are compared through their ToString text.
            Assert.Equal(config.SiteInfoList.Single().ToString(), loaded.SiteInfoList.Single().ToString());
        }

        [Fact]
        public void BrokenXmlIsRefusedAndThePreviousConfigurationStays()
        {
            TorririxConfiguration.Default();
            TorririxConfiguration before = TorririxConfiguration.GetInstance();

            Assert.False(TorririxConfiguration.Load(new MemoryStream(Encoding.UTF8.GetBytes("<TorririxConfiguration><Alias>"))));
            // A failed load leaves GetInstance returning the very same object, not a new or partly
            // loaded one.
            Assert.Same(before, TorririxConfiguration.GetInstance());
        }

        [Fact]
        public void DefaultReplacesTheConfigurationWithTheDefaults()
        {
            // Setting the port to 1 first makes the check below prove that Default() replaced it.
            TorririxConfiguration.GetInstance().NetworkManagerConnectionPort = 1;
            TorririxConfiguration.Default();

            TorririxConfiguration config = TorririxConfiguration.GetInstance();
            Assert.Equal(TorririxConfiguration.DEFAULT_NETWORK_MANAGER_CONNECTION_PORT, config.NetworkManagerConnectionPort);
            Assert.Equal(TorririxConfiguration.DEFAULT_SIP_LISTEN_PORT, config.SipListenPorts[0].Port);
            Assert.Equal(TorririxConfiguration.DEFAULT_PASSWORD, config.Password);
        }

        [Fact]
        public void LipsInfoSetAfterASnapshotWithoutItMakesTheConfigurationCriticallyDirty()
        {
            TorririxConfiguration.Default();
            // LipsInfo is null when the snapshot is taken, so setting one afterwards is a critical
            // change.
            TorririxConfiguration.GetInstance().LipsInfo = null;
            TorririxConfiguration.SnapShot();

            var lips = new TorririxLipsInfo();
            lips.AllowedIpAddr.Add(new TorririxAllowedIpAddr("10.0.0.1"));
            TorririxConfiguration.GetInstance().LipsInfo = lips;
            Assert.True(TorririxConfiguration.IsCriticalDirty());
            Assert.StartsWith("Call Manager Type:", lips.ToString());
        }

        [Fact]
        public void SiteListSortsByAColumnBothWays()
        {
            var list = new TorririxSiteInfoListDataSource();
            foreach (string name in new[] { "Site10", "Site2", "site1" })
                list.Add(new TorririxSiteInfo { Alias = name });
            PropertyDescriptor alias = TypeDescriptor.GetProperties(typeof(TorririxSiteInfo))["Alias"];
            PropertyDescriptor siteId = TypeDescriptor.GetProperties(typeof(TorririxSiteInfo))["SiteId"];

            ((IBindingList)list).ApplySort(alias, ListSortDirection.Ascending);
            // The order site1, Site2, Site10 shows that case is ignored and that the digits
            // compare by value: 2 sorts before 10, though "1" sorts before "2" as text.
            Assert.Equal(new[] { "site1", "Site2", "Site10" }, list.Select(s => s.Alias));

            ((IBindingList)list).ApplySort(siteId, ListSortDirection.Ascending);
            ((IBindingList)list).ApplySort(alias, ListSortDirection.Descending);
            Assert.Equal(new[] { "Site10", "Site2", "site1" }, list.Select(s => s.Alias));

            // A second sort on the same column reverses the order.
            ((IBindingList)list).ApplySort(alias, ListSortDirection.Descending);
            Assert.Equal(new[] { "site1", "Site2", "Site10" }, list.Select(s => s.Alias));
        }

        [Fact]
        public void EventRecordXmlCarriesItsFields()
        {
            // A fixed UTC time lets the read-back time compare exactly.
            var record = new TorririxEventLogConnectionEvent { EndPoint = "10.0.0.9:7000", SiteId = 4, IsConnected = true, Time = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc) };

            var read = new TorririxEventLogConnectionEvent();
            // The record is read back from the element its own GetXmlElement made.
            read.FromChildXmlElement(record.GetXmlElement());

            Assert.Equal("10.0.0.9:7000", read.EndPoint);
            Assert.Equal(4, read.SiteId);
            Assert.True(read.IsConnected);
            Assert.Equal(record.Time, read.Time);
            // DisplayDetails holds "@" followed by the record's type name, here and for the save
            // key event below.
            Assert.Contains("@TorririxEventLogConnectionEvent", read.DisplayDetails);

            var failed = new TorririxEventLogCallFailedEvent();
            failed.FromChildXmlElement(new TorririxEventLogCallFailedEvent { Description = "SU not registered" }.GetXmlElement());
            Assert.Equal("SU not registered", failed.Description);
            Assert.Contains("@TorririxEventLogSaveKeyEvent", new TorririxEventLogSaveKeyEvent().DisplayDetails);
        }
    }

    public class CodecTests
    {
        [Fact]
        public void XrcAndWideStringsReadBackAsWrittenAndInStep()
        {
            var ms = new MemoryStream();
            // Writes from the two ByteShift classes alternate, followed by the marker byte 0x7E.
            TorririxConfigurationLib.ByteShift.PutXrcString("5551234", ms);
            TorririxConfigurationLib.ByteShift.PutWideString("Hill", ms);
            TalleNia.ByteShift.PutXrcString("42", ms);
            TalleNia.ByteShift.PutWideString("Lake", ms);
            ms.WriteByte(0x7E);

            ms.Position = 0;
            Assert.Equal("5551234", TorririxConfigurationLib.ByteShift.GetXrcString(ms));
            Assert.Equal("Hill", TorririxConfigurationLib.ByteShift.GetWideString(ms));
            Assert.Equal("42", TalleNia.ByteShift.GetXrcString(ms));
            Assert.Equal("Lake", TalleNia.ByteShift.GetWideString(ms));
            // Reading 0x7E last proves each read took exactly the bytes its write produced.
            Assert.Equal(0x7E, ms.ReadByte());
        }

        [Fact]
        public void PromptToPrivateSetupDecodesAllThatItEncodes()
        {
            var ms = new MemoryStream();
            new XssPromptToInterconnectPrivateCall { EncodeTgtId = 42, IpscReceivePort = 6000, IpscSendHost = "10.0.0.7", IpscSendPort = 6002 }.Encode(new BinaryWriter(ms));

            // Decode starts two bytes into what Encode wrote. The final check shows it then reads
            // through to the end.
            ms.Position = 2;
            var read = new XssPromptToInterconnectPrivateCall();
            read.Decode(new BinaryReader(ms));
            Assert.Equal(42, read.EncodeTgtId);
            // The host comes back padded with NUL characters, which are trimmed before comparing.
            Assert.Equal("10.0.0.7", read.IpscSendHost.TrimEnd('\0'));
            Assert.Equal(6002, read.IpscSendPort);
            Assert.Equal(ms.Length, ms.Position);
        }
    }

    public class LicenseTests
    {
        [Fact]
        public void PushedLicencesAreSummedPerFeature()
        {
            var manager = new CpLicenseManager();
            manager.PushLicense(new LicSip(2));
            manager.PushLicense(new LicSip(3));

            // Two pushed SIP licences of 2 and 3 sum to 5.
            Assert.Equal(5, manager.GetQuantity(CpLicenseManager.LIC_SIP));
            Assert.True(manager.IsLicensed(CpLicenseManager.LIC_SIP));
            Assert.False(manager.IsLicensed(CpLicenseManager.NOT_SET));
        }

        [Fact]
        public void FeaturesFileIsDecodedOnlyForItsSerialNumber()
        {
            var file = new MemoryStream();
            // The features file holds the serial number as a string, then 1, the SBCSIP key and
            // the quantity 4, written as 16-, 16- and 32-bit values.
            Trident.StringByteShift.PutString("12345678", file);
            Trident.ByteShift.PutUint16(1, file);
            Trident.ByteShift.PutUint16((int)NnmMessaging.Features.NtiFeatureKey.SBCSIP, file);
            Trident.ByteShift.PutUint32(4, file);
            var manager = new CpLicenseManager();

            file.Position = 0;
            manager.DecodeLicense(file, "12345678");
            Assert.Equal(4, manager.GetQuantity(CpLicenseManager.LIC_SIP));

            file.Position = 0;
            // A wrong serial number and three stray bytes both throw.
            Assert.ThrowsAny<Exception>(() => manager.DecodeLicense(file, "87654321"));
            Assert.ThrowsAny<Exception>(() => manager.DecodeLicense(new MemoryStream(new byte[] { 1, 2, 3 }), "12345678"));
            // The quantity stays 4 after these failed decodes, so a failed decode neither clears
            // nor adds to what was decoded before.
            Assert.Equal(4, manager.GetQuantity(CpLicenseManager.LIC_SIP));
        }
    }

    public class NnmBaseTests
    {
        [Fact]
        public void RepeaterEventEncodesAndDecodesBack()
        {
            // RepeaterNo 70000 exceeds 65535 and Port 50000 exceeds 32767, so the read-back checks
            // that values beyond those ranges survive the encoding.
            var ev = new NtiRepeaterEvent { IsConnected = true, RepeaterNo = 70000, SlotNo = 2, IpAddress = "/10.0.0.5", Port = 50000 };
            var ms = new MemoryStream();
            ev.EncodeBody(ms);

            ms.Position = 0;
            var read = new NtiRepeaterEvent();
            read.DecodeBody(ms);

            Assert.True(read.IsConnected);
            Assert.Equal(70000, read.RepeaterNo);
            Assert.Equal(2, read.SlotNo);
            Assert.Equal("/10.0.0.5", read.IpAddress);
            Assert.Equal(50000, read.Port);
            Assert.Equal(NtiRepeaterEvent.EV_TYPE, read.EventType);
        }

        [Fact]
        public void XrtInfoVersionStrings()
        {
            // The version packs 1, 2, 3 and 4 at bits 40, 32, 24 and 16, with 76 in the low bits.
            var resp = new NnmXrtInfoResp { XrtVersionType = NnmXrtInfoResp.VersionType.R, XrtVersion = (1L << 40) | (2L << 32) | (3L << 24) | (4L << 16) | 76 };

            // Only the parts at bits 40 and 32 and the low part appear: "1.2.76". The NTI form
            // adds the R type and pads these to "R01.02.0076".
            Assert.Equal("1.2.76", resp.GetXrtVersion);
            Assert.Equal("R01.02.0076", resp.GetNtiVersion);
            Assert.Equal("0A", NnmXrtInfoResp.ConvertVersionMinor(1));
            Assert.Equal("0", NnmXrtInfoResp.ConvertVersionMinor(-1));
            // The Sr14 response uses the base op code with bit 0x8000 set.
            Assert.Equal(NnmXrtInfoResp.OP_CODE | 0x8000, new NnmXrtInfoRespSr14().OpCode);
        }
    }
}
