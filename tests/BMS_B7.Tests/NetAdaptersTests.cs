/*
 * Exercises NetAdapters against two chargers reached over the network: discovery, a refresh of the
 * registered chargers, writing names, channel and network settings, BMS recording and graph reads.
 * Start resets the saved charger settings, initialises BmsConfig and Trace, and registers both
 * hosts before it builds NetAdapters. Most tests then call Refresh to get a fresh AdapterInfo
 * before they act on it. Tests that change a charger's name or network settings put the old values
 * back in a finally block. The last test uses a loopback listener to make EnduraNetSession fail in
 * set ways.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace BMS_B7.Tests
{
    /// <summary>
    /// The network calls of NetAdapters as frmMain and frmAdapterList make them, against the
    /// stand-in chargers of stubs/net-chargers/ (started by `stubs/netns up`; the tests run inside
    /// the bms_app namespace). Without the stand-in they fail. Values a test writes to a charger
    /// are restored, or live on a channel no other test reads.
    /// </summary>
    [Collection("BmsConfig")]
    public class NetAdaptersTests
    {
        /// <summary>
        /// The host names the two chargers announce. Tests find them in SysInfoUpdate results by
        /// these names.
        /// </summary>
        const string HostA = "esc2i-4a01c2", HostB = "esc2i-4a01d7";

        /// <summary>
        /// Settings as Program.Main loads them, with the two chargers registered as
        /// frmAdapterList's Register does (or none).
        /// </summary>
        static NetAdapters Start(bool register = true)
        {
            // Discovery multicasts on every interface: only inside bms_app, never on the machine's own.
            Assert.All(System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces(),
                ni => Assert.Contains(ni.Name, new[] { "lo", "veth_app" }));
            const string product = "BMS_B7_NetTests";
            // Deleting the saved ChargerSetting directory keeps channel settings saved by an
            // earlier test or run out of this one.
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), product, "ChargerSetting");
            if (Directory.Exists(dir))
            {
                Directory.Delete(dir, true);
            }
            // BmsConfig must be initialised before AttachAdapterSetting registers anything.
            // NetAdapters is built last, after the registration.
            BmsConfig.Initialize(product);
            Trace.Init();
            if (register)
            {
                // The arguments are host, model, serial, charger name and channel count.
                // Registering the chargers is what lets SysInfoUpdate read them.
                BmsConfig.AttachAdapterSetting(HostA, "ESC-2i", "2I24A0001", "Bench A", 2);
                BmsConfig.AttachAdapterSetting(HostB, "ESC-2i", "2I24A0002", "Bench B", 2);
            }
            return new NetAdapters();
        }

        static AdapterInfo Refresh(NetAdapters net, string host)
        {
            // Single throws if the host is missing from the refresh or appears twice, so a dropped
            // charger fails here.
            return net.SysInfoUpdate(false).Single(a => a.hostName == host);
        }

        [Fact]
        public void Search_FindsBothChargers()
        {
            var found = new List<devTarget>();
            // Nothing is registered, and SeachAll calls back once for each charger it finds. The
            // host names are sorted so the check does not depend on which charger answers first.
            Start(false).SeachAll(tg => found.Add(tg));

            Assert.Equal(new[] { HostA, HostB }, found.Select(t => t.hostName).OrderBy(h => h));
            devTarget a = found.Single(t => t.hostName == HostA);
            Assert.Equal(IPAddress.Parse("10.231.0.11"), a.address);
            Assert.Equal((ushort)0x3A, a.productId);
            Assert.Equal("2I24A0001", a.serial);
            Assert.Equal((ushort)2, a.maxCh);
        }

        [Fact]
        public void Refresh_ReadsRegisteredChargersWithSavedChannelSettings()
        {
            NetAdapters net = Start();
            // The channel 1 values saved for HostB must come back in the refreshed channel info as
            // CAM-7, 30 and 125.
            AdapterSetting saved = BmsConfig.AttachAdapterSetting(HostB);
            saved.channels[1].Id = "CAM-7";
            saved.channels[1].DisPow = 30;
            saved.channels[1].EndVol = 125;
            BmsConfig.SaveAdapterSetting(saved);

            AdapterInfo[] infos = net.SysInfoUpdate(false);

            Assert.Equal(2, infos.Length);
            AdapterInfo a = infos.Single(i => i.hostName == HostA), b = infos.Single(i => i.hostName == HostB);
            Assert.Equal("ESC-2i", a.ModelName);
            // ViewID joins charger name, model and serial with four spaces between them.
            Assert.Equal("Bench B    ESC-2i    2I24A0002", b.ViewID);
            Assert.Equal((ushort)2, b.MaxChannel);

            ChannelInfo a0 = a.Channel[0];
            Assert.Equal(_VmcStat.Charge, a0.VmcStat);
            Assert.Equal((byte)1, a0.Vmt);
            Assert.Equal("H7Q20415", a0.Battery.SerialString);
            Assert.Equal(137, (int)a0.Battery.Cyc);
            Assert.Equal(122, (int)a0.Battery.HiTemp.itemp.temp);
            Assert.Equal((byte)_BmsStat.Chg, a0.BmsStat);

            // Waiting with BMS code 4 is charging; the map battery's time left is corrected by 5.
            ChannelInfo b0 = b.Channel[0];
            Assert.Equal(_VmcStat.Charge, b0.VmcStat);
            Assert.Equal("DUO-C98", b0.Battery.ModelName);
            Assert.Equal(66, (int)b0.Battery.Rcap);
            Assert.Equal(68, (int)b0.Battery.InitialCap);
            Assert.Equal(40, (int)b0.TimeLeft);

            ChannelInfo b1 = b.Channel[1];
            Assert.Equal(_VmcStat.Discharge, b1.VmcStat);
            Assert.True(b1.IsBmsRec);
            Assert.Equal((byte)_BmsStat.DisChg, b1.BmsStat);
            Assert.Equal(3610, (int)b1.Battery.vcells[0].v3);
            Assert.Equal("CAM-7", b1.ChannelId);
            Assert.Equal(30, (int)b1.DisPow);
            Assert.Equal(125, (int)b1.DisEndVol);
        }

        [Fact]
        public void Refresh_SkipsARegisteredChargerThatDoesNotAnswer()
        {
            NetAdapters net = Start();
            // This registered host does not answer. The refresh must skip it and still return the
            // two reachable chargers.
            BmsConfig.AttachAdapterSetting("esc2i-0f0f0f", "ESC-2i", "2I24A0099", "Gone", 2);

            AdapterInfo[] infos = net.SysInfoUpdate(false);

            Assert.Equal(new[] { HostA, HostB }, infos.Select(i => i.hostName).OrderBy(h => h));

            // Chargers whose product ID no configured model has are left out.
            BmsConfig.AdapterConfigs.RemoveAll(m => m.ProductID == 0x3A);
            Assert.Empty(net.SysInfoUpdate(false));
        }

        [Fact]
        public void ChargerName_WrittenAndReadBack()
        {
            NetAdapters net = Start();
            AdapterInfo a = Refresh(net, HostA);
            string old = a.Name;
            try
            {
                // AdapterIdSetting updates ViewID in place. The fresh Refresh proves the name was
                // also written to the charger.
                net.AdapterIdSetting(a, "Lab 7");
                Assert.Equal("Lab 7    ESC-2i    2I24A0001", a.ViewID);
                Assert.Equal("Lab 7", Refresh(net, HostA).Name);
            }
            finally
            {
                // Runs even when an assertion fails, so the charger keeps its original name.
                net.AdapterIdSetting(a, old);
            }
        }

        [Fact]
        public void ChannelSetting_ClampedToTheModelAndSaved()
        {
            NetAdapters net = Start();
            AdapterInfo a = Refresh(net, HostA);

            // ESC-2i: power 10..45, end voltage 110..140.
            net.ChannelSetting(a, new[] { "L1", "L2", "", "" }, new byte[] { 5, 60, 0, 0 }, new byte[] { 100, 200, 0, 0 });

            Assert.Equal(new[] { 10, 45 }, a.Channel.Take(2).Select(c => (int)c.DisPow));
            // Initialize runs again before the read, so these checks look at the setting that was
            // saved, not only at the clamped AdapterInfo checked above.
            BmsConfig.Initialize("BMS_B7_NetTests");
            AdapterSetting saved = BmsConfig.AttachAdapterSetting(HostA);
            Assert.Equal(new[] { "L1", "L2" }, saved.channels.Take(2).Select(c => c.Id));
            Assert.Equal(new[] { 10, 45 }, saved.channels.Take(2).Select(c => (int)c.DisPow));
            Assert.Equal(new[] { 110, 140 }, saved.channels.Take(2).Select(c => (int)c.EndVol));
        }

        [Fact]
        public void BmsRecordingStart_StartsRecordingOnTheCharger()
        {
            NetAdapters net = Start();
            AdapterInfo a = Refresh(net, HostA);

            // This targets channel 1 of HostA, which no other test checks.
            net.BmsRecordingStart(a, 1, 30, 120);

            // The AdapterInfo passed in is marked Wait at once. The charger itself reports Charge
            // with recording on at the next refresh.
            Assert.Equal(_VmcStat.Wait, a.Channel[1].VmcStat);
            ChannelInfo after = Refresh(net, HostA).Channel[1];
            Assert.Equal(_VmcStat.Charge, after.VmcStat);
            Assert.True(after.IsBmsRec);
        }

        [Fact]
        public void Graph_ReadsTheStoredLog()
        {
            NetAdapters net = Start();
            AdapterInfo b = Refresh(net, HostB);

            // Reads channel 1's log into Channel[1].Graph. Voltage and current are stored in
            // millionths: 16.4 V is 16400000 and 6 A is 6000000. At 14 records a read, 40 records
            // take three reads (14, 14 and 12).
            net.GraphInfoUpdate(b, 1, null);

            // 40 records of 6 A from 16.4 V down to 14.0 V every 10 s, read 14 at a time.
            GraphInfo g = b.Channel[1].Graph;
            Assert.Equal(40, (int)g.rec_count);
            Assert.Equal("H7Q31877", g.SerialString);
            Assert.Equal(16400000, g.gRec.vol[0]);
            Assert.Equal(14000000, g.gRec.vol[39]);
            Assert.Equal(6000000, g.gRec.cur[39]);
            Assert.Equal(91.197, g.load, 3);
            Assert.Equal(101, g.capacity);
        }

        [Fact]
        public void NetworkSettings_ReadThenWrittenAndReadBack()
        {
            NetAdapters net = Start();
            var old = new NetworkSetting("");
            // NetworkInofUpdate fills the NetworkSetting it is given with the charger's current
            // values.
            net.NetworkInofUpdate(HostB, old);
            Assert.Equal(new byte[] { 10, 231, 0, 12 }, old.ipaddr);
            Assert.Equal(new byte[] { 255, 255, 255, 0 }, old.netmask);
            Assert.Equal((byte)1, old.dhcp);
            Assert.Equal("", old.ssid);

            // The IsIpChanged and IsWifiChanged flags select which groups AdapterSetting writes.
            // DHCP 0 switches to the fixed address given here.
            var ns = new NetworkSetting("") { IsIpChanged = true, IsWifiChanged = true, dhcp = 0, ssid = "lab-ap", password = "secret-7" };
            ns.ipaddr = new byte[] { 10, 231, 0, 40 };
            ns.netmask = new byte[] { 255, 255, 0, 0 };
            ns.geteway = new byte[] { 10, 231, 0, 254 };
            // DNS is copied from the setting that was read, so the readback expects the charger's
            // old DNS server.
            ns.dns = old.dns;
            try
            {
                net.AdapterSetting(HostB, ns);
                var back = new NetworkSetting("");
                net.NetworkInofUpdate(HostB, back);
                Assert.Equal(ns.ipaddr, back.ipaddr);
                Assert.Equal(ns.netmask, back.netmask);
                Assert.Equal(ns.geteway, back.geteway);
                Assert.Equal(new byte[] { 10, 231, 0, 1 }, back.dns);
                Assert.Equal((byte)0, back.dhcp);
                Assert.Equal("lab-ap", back.ssid);
                Assert.Equal("secret-7", back.password);
            }
            finally
            {
                // The read setting is written back with both flags set, so address, DHCP and Wi-Fi
                // all return to their earlier values.
                old.IsIpChanged = old.IsWifiChanged = true;
                net.AdapterSetting(HostB, old);
            }
        }

        /// <summary>
        /// A charger info read against a listener on loopback that answers with the given bytes
        /// (null: no answer) and then closes.
        /// </summary>
        [Theory]
        [InlineData(6, 0, 70005)]          // reply shorter than the 54 bytes read
        [InlineData(54, 0x0102, 0x0102)]   // the charger's non-zero result word
        [InlineData(0, 0, 70005)]          // connection closed without a reply
        [InlineData(-1, 0, 70004)]         // no reply within the time-out
        public async Task Session_FailsOnABadReply(int replyLength, int result, int lastError)
        {
            // Port 0 lets the system pick a free port. The session then connects to the port read
            // from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                Task server = Task.Run(() =>
                {
                    using (TcpClient c = listener.AcceptTcpClient())
                    {
                        NetworkStream s = c.GetStream();
                        // Waits for up to six bytes of request before it answers.
                        s.Read(new byte[6], 0, 6);
                        if (replyLength < 0)
                        {
                            // Sleeps 1500, longer than the 500 the session is built with, so the
                            // read hits the time-out error.
                            System.Threading.Thread.Sleep(1500);
                            return;
                        }
                        byte[] reply = new byte[replyLength];
                        // The result word goes little-endian in bytes 0 and 1, and byte 4 holds
                        // the length of what follows. A 54-byte reply carries 48 more bytes, but a
                        // 6-byte one claims none, so the read comes up short.
                        if (replyLength >= 6)
                        {
                            reply[0] = (byte)result;
                            reply[1] = (byte)(result >> 8);
                            reply[4] = (byte)(replyLength - 6);
                        }
                        s.Write(reply, 0, reply.Length);
                    }
                });
                using (var ens = new EnduraNetSession(500))
                {
                    ens.Open("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
                    // ChargerInfoRead must throw for each bad reply, and LastError tells the cases
                    // apart. A non-zero result word is passed through unchanged.
                    Assert.Throws<EnduraNetException>(() => ens.ChargerInfoRead(new devTarget("", "", IPAddress.Loopback, 0)));
                    Assert.Equal(lastError, ens.LastError);
                }
                // The server task must finish within five seconds, which shows the request reached
                // it and the test leaves no hung accept.
                Assert.Same(server, await Task.WhenAny(server, Task.Delay(5000)));
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
