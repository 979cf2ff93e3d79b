/*
 * Runs UsbAdapters and EnduraUsb against chargers described in an XML file. Start copies the
 * example file to a fresh temp path, points VALNORIX_USB_SIM at the copy and builds a new
 * UsbAdapters. Because each test has its own copy, a test can rewrite it partway through to change
 * what the next read returns. Tests first read the chargers with SysInfoUpdate, then drive
 * battery, recording, setting and graph calls on the AdapterInfo objects it returns. Dispose
 * clears the variable and deletes the copy. The BmsConfig collection runs these tests one at a
 * time with the other classes that share settings.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Xml.Linq;
using BMS_B7.Properties;
using VALNORIX.UsbDevice;
using Xunit;

namespace BMS_B7.Tests
{
    /// <summary>
    /// The USB calls of UsbAdapters as frmMain and frmData make them, on the simulated chargers
    /// of stubs/usb-sim.xml (a VL-4Si with firmware 6.1 and an ESC-4i with firmware 5.2).
    /// </summary>
    [Collection("BmsConfig")]
    public class UsbAdaptersTests : IDisposable
    {
        /// <summary>
        /// CallerFilePath is filled in at compile time with this source file's path, so the example
        /// file is found relative to the source tree, whatever the working directory. frmMainTests
        /// also uses this path directly, without copying it.
        /// </summary>
        internal static string ExampleFile([CallerFilePath] string here = "")
        {
            return Path.Combine(Path.GetDirectoryName(here), "..", "..", "stubs", "usb-sim.xml");
        }

        /// <summary>
        /// The per-test copy of the example file, set by Start and deleted by Dispose.
        /// </summary>
        string simFile;

        /// <summary>
        /// Settings as Program.Main loads them, and a fresh copy of the example chargers.
        /// </summary>
        UsbAdapters Start()
        {
            // Fills BmsConfig.BatteryConfigs and BmsConfig.CellBalance, which the assertions below
            // pass to the battery and condition calls.
            BmsConfig.Initialize(Application.ProductName);
            // A GUID name gives each test its own file, so rewrites of the copy never reach the
            // shared example or another test.
            simFile = Path.Combine(Path.GetTempPath(), "usb-sim-" + Guid.NewGuid().ToString("N") + ".xml");
            File.Copy(ExampleFile(), simFile);
            // The USB layer finds the charger file through this variable; ChargerGone clears it to
            // show that no chargers are found.
            Environment.SetEnvironmentVariable("VALNORIX_USB_SIM", simFile);
            return new UsbAdapters();
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("VALNORIX_USB_SIM", null);
            File.Delete(simFile);
        }

        /// <summary>
        /// Single throws when a model is missing or appears twice, so a lost or doubled charger
        /// fails at lookup, not at a later assertion.
        /// </summary>
        static AdapterInfo Model(AdapterInfo[] infos, string name)
        {
            return infos.Single(a => a.ModelName == name);
        }

        [Fact]
        public void Refresh_ReadsBothChargersAndRaisesTheCellBalanceAlert()
        {
            UsbAdapters usb = Start();

            // The quick read must come before the full read: each read moves the two-pack battery
            // to its other pack, and the rSelect checks below depend on that order.
            AdapterInfo[] quick = usb.SysInfoUpdate(false);
            AdapterInfo[] first = usb.SysInfoUpdate(true);
            Assert.Equal(2, quick.Length);
            Assert.Equal(2, first.Length);

            AdapterInfo vl = Model(first, "VL-4Si");
            Assert.Equal("16.0a1b2c3d", vl.hostName);
            Assert.Equal(" 1b2c3d", vl.SerialStr());
            Assert.Equal("---    VL-4Si     1b2c3d", vl.ViewID);
            Assert.Equal("6.1", vl.VersionStr());
            Assert.Equal(new[] { "CAM-A", "CAM-B", "CAM-C", "CAM-D" }, vl.Channel.Select(c => c.ChannelId));
            Assert.Equal("Charge Charge Wait None", string.Join(" ", vl.Channel.Select(c => c.VmcStat)));
            Assert.Equal(new ushort[] { 150, 10, 140, 100 }, new[] { vl.DisPowMax, vl.DisPowMin, vl.DisEndVolMax, vl.DisEndVolMin });
            Assert.Equal(35, vl.Channel[0].TimeLeft);
            Assert.True(vl.Channel[0].IsGraphExist());

            ValnorixDigitalInfo elite = vl.Channel[0].Battery;
            Assert.Equal("ELITE", elite.BatteryModelStr(BmsConfig.BatteryConfigs, null));
            Assert.Equal("EL2401234", elite.SerialStr());
            Assert.True(elite.readComplete);
            Assert.Equal(2, elite.vcells.nPack);
            // The quick read showed pack 0 of the two-pack battery, so this read shows pack 1.
            Assert.Equal(1, elite.vcells.rSelect);
            // The order is v1 to v4, then vmin and vmax. Here vmin is 3985 = min(3990, 3985, 3992,
            // 3988) and vmax is 3992.
            Assert.Equal(new ushort[] { 3990, 3985, 3992, 3988, 3985, 3992 },
                new[] { elite.vcells[1].v1, elite.vcells[1].v2, elite.vcells[1].v3, elite.vcells[1].v4, elite.vcells[1].vmin, elite.vcells[1].vmax });

            AdapterInfo esc = Model(first, "ESC-4i");
            Assert.Equal("Discharge Charge Complite None", string.Join(" ", esc.Channel.Select(c => c.VmcStat)));
            Assert.Equal(100, esc.DisEndVolMin);
            Assert.Equal("E-7", esc.Channel[0].Battery.BatteryModelStr(BmsConfig.BatteryConfigs, null));
            Assert.Equal("K010203", esc.Channel[0].Battery.SerialStr());
            // A digital battery that does not answer leaves its channel empty, not the charger.
            Assert.Equal(0, esc.Channel[1].Vmt);
            Assert.Null(esc.Channel[1].Battery.vcells);

            // CAM-B charges with 550 mV between its cells: the alert comes on the second read, as
            // frmMain carries the counters from one refresh to the next.
            first.ToList().ForEach(a => a.ConditionUpdate(BmsConfig.CellBalance, null));
            Assert.Equal(-1, vl.Channel[1].Battery.vcells.ConditionError());
            // A full read returns new AdapterInfo objects, so the earlier vl must be handed to
            // ConditionUpdate for its counters to carry over.
            AdapterInfo[] second = usb.SysInfoUpdate(true);
            Assert.Equal(2, second.Length);
            AdapterInfo vl2 = Model(second, "VL-4Si");
            vl2.ConditionUpdate(BmsConfig.CellBalance, vl);
            Assert.Equal(0, vl2.Channel[1].Battery.vcells.ConditionError());
            Assert.Equal(-1, vl2.Channel[0].Battery.vcells.ConditionError());
            // This is the third read of the two-pack battery: quick read pack 0, first full read
            // pack 1, this read pack 0 again.
            Assert.Equal(0, vl2.Channel[0].Battery.vcells.rSelect);
            Assert.Equal(4010, vl2.Channel[0].Battery.vcells[0].v1);

            // Each refresh closes its handles from parallel tasks; no charger may drop out.
            for (int i = 0; i < 10; i++)
            {
                Assert.Equal(2, usb.SysInfoUpdate(false).Length);
            }

            // A balanced three-cell pack leaves its fourth cell at 0: no alert.
            XDocument doc = XDocument.Load(simFile);
            // Gives CAM-B's only pack three cells in the copy, so the next reads see a fourth cell
            // of 0.
            doc.Descendants("Channel").Single(c => (string)c.Attribute("id") == "CAM-B").Descendants("Pack").Single().SetAttributeValue("cells", "4100 4090 4095");
            doc.Save(simFile);
            // Two full reads of the changed file, with the second carrying the first's counters,
            // as vl and vl2 did above.
            AdapterInfo vl3 = Model(usb.SysInfoUpdate(true), "VL-4Si"), vl4 = Model(usb.SysInfoUpdate(true), "VL-4Si");
            vl3.ConditionUpdate(BmsConfig.CellBalance, null);
            vl4.ConditionUpdate(BmsConfig.CellBalance, vl3);
            // 4090 is the lowest of 4100, 4090 and 4095, so the empty fourth cell is left out of
            // vmin. The 10 mV spread keeps the alert off even after two reads.
            Assert.Equal(4090, vl4.Channel[1].Battery.vcells[0].vmin);
            Assert.Equal(-1, vl4.Channel[1].Battery.vcells.ConditionError());
        }

        [Fact]
        public void BatteryData_ReadsTheRecordAndWritesTheUserId()
        {
            UsbAdapters usb = Start();
            AdapterInfo[] infos = usb.SysInfoUpdate(false);
            AdapterInfo vl = Model(infos, "VL-4Si");
            ValnorixDigitalInfo digi = vl.Channel[0].Battery;
            // The quick read leaves the battery record unread; BatteryInfoUpdate below fills it
            // and sets readComplete.
            Assert.False(digi.readComplete);

            usb.BatteryInfoUpdate(vl, 0);
            // Set before the Str calls below. Their expected dates are built with
            // ToShortDateString, so the checks hold in any culture.
            ValnorixDate.yBase = 2000;
            Assert.Equal(new object[] { 82, 123, 98, 97, "2.1", "L123", "U0001" },
                new object[] { (int)digi.Rcap, (int)digi.Cyc, (int)digi.NominalCap, (int)digi.InitialCap, digi.VersionStr(), digi.LotStr(), digi.UsreidStr() });
            Assert.Equal(new DateTime(2024, 3, 15).ToShortDateString(), digi.Ffcdate.Str());
            Assert.Equal(new DateTime(2024, 2, 1).ToShortDateString(), digi.Shipdate.Str());
            Assert.Equal(new[] { 30, 28, 25 }, digi.DisRec.Select(r => (int)r.load));
            Assert.Equal(new[] { 120, 118, 125 }, digi.ChgRec.Select(r => (int)r.time));
            Assert.Equal(new DateTime(2025, 1, 11).ToShortDateString(), digi.ChgRec[0].idate.Str());
            Assert.Equal(new[] { 2, 105, 120, 150, 100, 30, 140, 4 },
                new[] { digi.MinVolCnt.count, digi.MinVol.vol, digi.HiLoadRec.vol, digi.HiLoadRec.cur, digi.HiLoadRec.itemp.temp, digi.LoTemp.itemp.temp, digi.HiTemp.itemp.temp, digi.HiLoadCnt }.Select(v => (int)v));

            // frmData's user ID path: same battery, write, read back.
            usb.IsCurrentBattery(vl, 0);
            // The written ID is cut to five characters: "NEW42XYZ" reads back as "NEW42".
            usb.UserIdSetting(vl, 0, "NEW42XYZ");
            usb.BatteryInfoUpdate(vl, 0);
            Assert.Equal("NEW42", digi.UsreidStr());
            // A shorter ID is padded with NUL characters to the same five: "AB" reads back as
            // "AB\0\0\0".
            usb.UserIdSetting(vl, 0, "AB");
            usb.BatteryInfoUpdate(vl, 0);
            Assert.Equal("AB\0\0\0", digi.UsreidStr());

            // Older firmware: the 4-byte serial; another battery on the channel is refused.
            AdapterInfo esc = Model(infos, "ESC-4i");
            usb.BatteryInfoUpdate(esc, 0);
            Assert.Equal(310, esc.Channel[0].Battery.Cyc);
            // This passes while the cached serial still matches the battery on the channel.
            usb.IsCurrentBattery(esc, 0);
            // Changing the cached serial makes the cached battery differ from the charger's, so
            // the next check throws.
            esc.Channel[0].Battery.SerialString = "K999999";
            BmsException ex = Assert.Throws<BmsException>(() => usb.IsCurrentBattery(esc, 0));
            Assert.Equal(Resources.ErrUsbConnectionChanged, ex.Message);
        }

        [Fact]
        public void BmsRecording_StartsThenCancels()
        {
            UsbAdapters usb = Start();
            AdapterInfo vl = Model(usb.SysInfoUpdate(true), "VL-4Si");
            Assert.False(usb.IsBmsRecordingNow(vl, 1));

            usb.BmsRecordingStart(vl, 1);
            // Re-reads this one charger into the same AdapterInfo. IsBmsRecordingNow is asked of
            // usb, while IsBmsRecording reads the refreshed channel object, so both paths are
            // checked.
            usb.SysInfoUpdate(vl);
            Assert.True(usb.IsBmsRecordingNow(vl, 1));
            Assert.True(vl.Channel[1].IsBmsRecording());
            // Starting a recording leaves the channel's charge state as it was.
            Assert.Equal(_VmcStat.Charge, vl.Channel[1].VmcStat);
            Assert.False(vl.Channel[0].IsBmsRecording());

            usb.BmsRecordingCancel(vl, 1);
            usb.SysInfoUpdate(vl);
            Assert.False(usb.IsBmsRecordingNow(vl, 1));
            Assert.False(vl.Channel[1].IsBmsRecording());
        }

        [Fact]
        public void ChargerSetting_WritesChannelIdsAndClampedDischargeSettings()
        {
            UsbAdapters usb = Start();
            AdapterInfo[] infos = usb.SysInfoUpdate(true);
            AdapterInfo vl = Model(infos, "VL-4Si");

            // Empty IDs are kept, and longer ones are cut to eight characters: "LONGNAME12"
            // becomes "LONGNAME".
            usb.VmChannelIdSetting(vl, new[] { "NEW-A", "B", "", "LONGNAME12" });
            // Values are clamped to the limits read earlier (DisPow 10 to 150, DisEndVol 100 to
            // 140). So 5 becomes 10 and 200 becomes 150 for power; 50 becomes 100 and 200 becomes
            // 140 for end voltage.
            usb.VmDischgSetting(vl, vl.MaxChannel, new byte[] { 5, 80, 200, 150 }, new byte[] { 50, 120, 200, 100 });
            usb.SysInfoUpdate(vl);
            Assert.Equal(new[] { "NEW-A", "B", "", "LONGNAME" }, vl.Channel.Select(c => c.ChannelId));
            Assert.Equal(new[] { 10, 80, 150, 150 }, vl.Channel.Select(c => (int)c.DisPow));
            Assert.Equal(new[] { 100, 120, 140, 100 }, vl.Channel.Select(c => (int)c.DisEndVol));

            // The other charger keeps its own settings.
            AdapterInfo esc = Model(usb.SysInfoUpdate(true), "ESC-4i");
            Assert.Equal("STUDIO-1", esc.Channel[0].ChannelId);
            Assert.Equal(40, esc.Channel[0].DisPow);
        }

        [Fact]
        public void Graph_ReadsTheCurveThenDeletesIt()
        {
            UsbAdapters usb = Start();
            AdapterInfo[] infos = usb.SysInfoUpdate(true);
            AdapterInfo vl = Model(infos, "VL-4Si");

            usb.GraphInfoUpdate(vl, 0, null);
            GraphInfo g = vl.Channel[0].Graph;
            Assert.Equal(20, g.rec_count);
            Assert.Equal(36, g.interval);
            Assert.Equal(new object[] { 7, "EL2401234", 97 }, new object[] { (int)g.Pid, g.SerialString, (int)g.initialCap });
            Assert.Equal(3280 * 5000, g.gRec.vol[0]);
            Assert.Equal(1000 * 5000, g.gRec.cur[19]);
            Assert.Equal(69 * 19531, g.gRec.ana[19]);
            // 5 A at 16.4 V falling by 0.2 V a sample: 82 W down to 63 W, 100 samples an hour.
            Assert.Equal(72.5, g.load, 6);
            Assert.InRange(g.capacity, 144, 145);

            AdapterInfo esc = Model(infos, "ESC-4i");
            usb.GraphInfoUpdate(esc, 0, null);
            Assert.Equal(10, esc.Channel[0].Graph.rec_count);
            Assert.Equal("", esc.Channel[0].Graph.SerialString);
            Assert.Equal(5, esc.Channel[0].Graph.Pid);

            // frmGraph's delete (behind the option key; enabled for a discharging channel), then
            // the status read-back.
            usb.GraphInfoDelelte(esc, 0);
            usb.SysInfoUpdate(esc);
            Assert.False(esc.Channel[0].IsGraphExist());
            // After the delete there is no curve to read, so a cleared Graph stays null.
            esc.Channel[0].Graph = null;
            usb.GraphInfoUpdate(esc, 0, null);
            Assert.Null(esc.Channel[0].Graph);
            // Deleting the ESC-4i's curve leaves the VL-4Si's curve in place.
            Assert.True(Model(usb.SysInfoUpdate(true), "VL-4Si").Channel[0].IsGraphExist());
        }

        [Fact]
        public void ChargerGone_GivesConnectionChanged()
        {
            UsbAdapters usb = Start();
            AdapterInfo[] infos = usb.SysInfoUpdate(true);
            AdapterInfo vl = Model(infos, "VL-4Si");
            AdapterInfo esc = Model(infos, "ESC-4i");

            XDocument doc = XDocument.Load(simFile);
            // Removes the VL-4Si from the copy while vl, read before, is still held.
            doc.Root.Elements("Charger").Single(c => (string)c.Attribute("name") == "VL-4Si").Remove();
            doc.Save(simFile);

            Action[] calls = {
                () => usb.SysInfoUpdate(vl),
                () => usb.BatteryInfoUpdate(vl, 0),
                () => usb.BmsRecordingStart(vl, 0),
                () => usb.VmChannelIdSetting(vl, new[] { "X" }),
                () => usb.GraphInfoUpdate(vl, 0, null),
            };
            foreach (Action call in calls)
            {
                // Each call on the removed charger must fail with the same connection-changed
                // message.
                Assert.Equal(Resources.ErrUsbConnectionChanged, Assert.Throws<BmsException>(call).Message);
            }
            // The remaining charger still answers a single-charger read, and a full read now finds
            // only it.
            usb.SysInfoUpdate(esc);
            Assert.Equal("ESC-4i", Assert.Single(usb.SysInfoUpdate(true)).ModelName);

            Environment.SetEnvironmentVariable("VALNORIX_USB_SIM", null);
            // With no charger file, a full read gives an empty array rather than an error.
            Assert.Empty(usb.SysInfoUpdate(true));
        }

        /// <summary>
        /// CommandResut tells SysInfoRead whether to drop the charger (transfer failed, negative)
        /// or only the channel (the charger's own result).
        /// </summary>
        [Fact]
        public void EnduraUsb_ResultAndTransferFailures()
        {
            Start();
            EnduraUsb eu = new EnduraUsb { RdRetry = 1, WrRetry = 1, CmdRdRetry = 1, CmdWrRetry = 1 };
            eu.Open(0);
            eu.WriteCmd(0x4f, 0, 0, new byte[] { 0, 1 });
            // The charger's own nonzero result gives the read-result error and a positive
            // CommandResut.
            DorritraUsbException ex = Assert.Throws<DorritraUsbException>(() => eu.ReadCmd(0x81, 0, 0x14, 1));
            Assert.Equal(Resources.ErrUsbCommReadResult, ex.Message);
            Assert.Equal(1, eu.CommandResut);
            ex = Assert.Throws<DorritraUsbException>(() => eu.WriteCmd(0x4e, 0, 0x0a, new byte[] { 0, 9 }));
            Assert.Equal(Resources.ErrUsbCommWriteResult, ex.Message);

            // An empty root leaves no chargers. A new open then fails to connect, and the already
            // open eu fails on the transfer itself, giving CommandResut -1.
            File.WriteAllText(simFile, "<UsbSim />");
            Assert.Equal(Resources.ErrConnectError, Assert.Throws<DorritraUsbException>(() => new EnduraUsb().Open(0)).Message);
            ex = Assert.Throws<DorritraUsbException>(() => eu.ReadCmd(0x40, 0, 0, 0x12));
            Assert.Equal(Resources.ErrUsbCommWrite, ex.Message);
            Assert.Equal(-1, eu.CommandResut);
            eu.Close();
        }
    }
}
