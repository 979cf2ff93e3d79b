/*
 * Drives USB-connected adapters through a command/register protocol. It turns their replies into
 * AdapterInfo, per-channel battery data and graph data, and writes settings back to the device.
 * The full scan opens device indices in order until one fails, reads each adapter on its own task
 * and collects the results. Every other public operation finds a known adapter again by product id
 * and serial, runs its commands, and closes the handle in a finally block. Per-channel work is
 * preceded by SetChannel. Replies are read from index 4 onward, and two-byte values are assembled
 * high byte first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using VALNORIX.Tools;
using VALNORIX.UsbDevice;

namespace BMS_B7
{
    /// <summary>
    /// Keeps no per-adapter state between calls. Each call reopens the device, so the AdapterInfo
    /// passed in must carry the identity (uIndex, Pid, Serial, hostName) used to find it again.
    /// </summary>
    public class UsbAdapters
    {
        /// <summary>
        /// Exclusive upper bound on the device indices scanned. The constructor sets it to at least
        /// 1 from configuration, and scans stop earlier at the first index that fails to open.
        /// </summary>
        public int UsbMaxIndex = 0;
        public object ifLock;

        //*********** EDRUSB インターフェース *********************
        EnduraUsb OpenEdrUsb(int index)
        {
            // Retry counts are taken from configuration on every open. If Open throws, the handle
            // is closed and null is returned, which callers treat as no device at this index; the
            // exception itself is discarded.
            EnduraUsb eu = new EnduraUsb() {
                RdRetry = BmsConfig.usbAdapter.LowRdRetry,
                WrRetry = BmsConfig.usbAdapter.LowWrRetry,
                CmdRdRetry = BmsConfig.usbAdapter.CmdRdRetry,
                CmdWrRetry = BmsConfig.usbAdapter.CmdWrRetry,
            };

            try {
                eu.Open(index);
            }
            catch {
                eu.Close();
                eu = null;
            }

            return eu;
        }

        /// <summary>
        /// Identity check against a fresh system-info reply. The product id and all four serial
        /// bytes must match, and the host name, rebuilt in the same format as SysInfoRead, must
        /// equal the stored one. For example, pid 7 with serial bytes 01 0a ff 00 gives
        /// "7.010aff00".
        /// </summary>
        bool IsCurrentAdapter(AdapterInfo ai, byte pid, byte s1, byte s2, byte s3, byte s4)
        {
            if (ai.Pid != pid) {
                return false;
            }
            if (ai.Serial[0] != s1) {
                return false;
            }
            if (ai.Serial[1] != s2) {
                return false;
            }
            if (ai.Serial[2] != s3) {
                return false;
            }
            if (ai.Serial[3] != s4) {
                return false;
            }

            string hostName = ($@"{pid}.{s1:x2}{s2:x2}{s3:x2}{s4:x2}");
            if (ai.hostName != hostName) {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Finds the handle for a known adapter even if its USB index has changed. It tries the
        /// stored uIndex first, then scans from index 0 upward, returning the first handle whose
        /// identity matches and closing each one that does not. Returns null if nothing matches
        /// before the scan reaches an index that cannot be opened.
        /// </summary>
        EnduraUsb OpenEdrUsb(AdapterInfo ai)
        {
            EnduraUsb eu = OpenEdrUsb(ai.uIndex);
            if (eu != null) {
                byte[] temp;
                try {
                    // A 0x12-byte reply fills indices 4 to 21, which covers the pid at 4 and the
                    // serial bytes at 18 to 21. A failed read closes the handle before the
                    // exception propagates, so no handle is left open.
                    temp = eu.ReadCmd(0x40, 0, 0, 0x12);
                }
                catch {
                    eu.Close();
                    throw;
                }
                if (IsCurrentAdapter(ai, temp[4], temp[18], temp[19], temp[20], temp[21]) == true) {
                    return eu;
                }
                eu.Close();
            }

            // The stored index may be opened a second time here; the earlier mismatched handle was
            // already closed above.
            for (int i = 0; i < UsbMaxIndex; i++) {
                eu = OpenEdrUsb(i);
                if (eu == null) {
                    // Indices are assumed to be contiguous, so the first failed open ends the
                    // search.
                    break;
                }
                byte[] temp;
                try {
                    temp = eu.ReadCmd(0x40, 0, 0, 0x12);
                }
                catch {
                    eu.Close();
                    throw;
                }
                if (IsCurrentAdapter(ai, temp[4], temp[18], temp[19], temp[20], temp[21]) == true) {
                    return eu;
                }
                eu.Close();
            }
            return null;
        }
        /// <summary>
        /// Linear search of the configured adapter models by product id. SysInfoRead rejects any
        /// device whose id is not listed here.
        /// </summary>
        bool AdapterTypeIsFound(byte id)
        {
            bool found = false;
            foreach (AdapterModel item in BmsConfig.AdapterConfigs) {
                if (item.ProductID == id) {
                    found = true;
                    break;
                }
            }
            return found;
        }

        //=== VM adapter専用
        void SetChannel(EnduraUsb eu, int ch)
        {
            // Selects the channel that the following per-channel register reads and writes apply
            // to. The channel number goes in the second byte of a two-byte payload.
            byte[] cmd = new byte[2];
            cmd[0] = 0;
            cmd[1] = (byte)ch;
            eu.WriteCmd(0x4f, 0, 0, cmd);
        }

        /// <summary>
        /// Used when a battery has a single pack. It forces rSelect to 0, reads four 16-bit values
        /// from registers 0x53 to 0x56 into pack 0, and then calls MaxMin on that pack.
        /// </summary>
        void ReadCellsSingle(EnduraUsb eu, CellVoltages vcells)
        {
            byte[] buf;

            vcells.rSelect = 0;

            int ch = vcells.rSelect;

            buf = eu.ReadCmd(0x81, 0, 0x53, 2);
            vcells[ch].v1 = (ushort)(buf[4] << 8 | buf[5]);

            buf = eu.ReadCmd(0x81, 0, 0x54, 2);
            vcells[ch].v2 = (ushort)(buf[4] << 8 | buf[5]);

            buf = eu.ReadCmd(0x81, 0, 0x55, 2);
            vcells[ch].v3 = (ushort)(buf[4] << 8 | buf[5]);

            buf = eu.ReadCmd(0x81, 0, 0x56, 2);
            vcells[ch].v4 = (ushort)(buf[4] << 8 | buf[5]);

            vcells[ch].MaxMin();
        }
        /// <summary>
        /// Reads one pack per call and then moves the device on to the next pack, so repeated
        /// refreshes cycle through all packs. The device reports which pack is currently selected,
        /// and its values are read only if that index is below nPack.
        /// </summary>
        void ReadCellsMulti(EnduraUsb eu, CellVoltages vcells)
        {
            byte[] buf;
            byte[] bcmd = new byte[1];

            buf = eu.ReadCmd(0x81, 0, 0x33, 1);
            vcells.rSelect = buf[4];

            int ch = vcells.rSelect;
            if (ch < vcells.nPack) {
                buf = eu.ReadCmd(0x81, 0, 0x53, 2);
                vcells[ch].v1 = (ushort)(buf[4] << 8 | buf[5]);

                buf = eu.ReadCmd(0x81, 0, 0x54, 2);
                vcells[ch].v2 = (ushort)(buf[4] << 8 | buf[5]);

                buf = eu.ReadCmd(0x81, 0, 0x55, 2);
                vcells[ch].v3 = (ushort)(buf[4] << 8 | buf[5]);

                buf = eu.ReadCmd(0x81, 0, 0x56, 2);
                vcells[ch].v4 = (ushort)(buf[4] << 8 | buf[5]);

                vcells[ch].MaxMin();
            }

            // Round-robin with wraparound: with nPack 3, selection 2 moves to 0. An out-of-range
            // selection such as 5 gives 6, which also wraps to 0.
            int nextId = vcells.rSelect + 1;
            if (nextId >= vcells.nPack) {
                nextId = 0;
            }
            bcmd[0] = (byte)nextId;
            eu.WriteCmd(0x80, 0, 0x33, bcmd);
        }

        /// <summary>
        /// Fills the channel's battery record; the caller must already have selected the channel.
        /// Product id 0 means no battery: the channel is marked empty, its cells are dropped and
        /// nothing else is read. With IsReadAll false only the id, serial and Rcap are refreshed,
        /// and the history fields keep their previous values.
        /// </summary>
        void BatteryInfoRead(EnduraUsb EdrUsb, AdapterInfo ai, int ch, bool IsReadAll)
        {
            ValnorixDigitalInfo digi = ai.Channel[ch].Battery;

            byte[] buf = EdrUsb.ReadCmd(0x81, 0, 0x14, 1);
            byte pid = buf[4];
            if (pid == 0) {
                ai.Channel[ch].Vmt = 0;
                ai.Channel[ch].Battery.vcells = null;
                digi.Pid = 0;
                return;
            }

            string serialStr;
            // When the adapter's major version is 6 or higher, the serial has variable length: a
            // length byte at index 4, capped at 15, followed by the characters. Otherwise four raw
            // bytes from register 0x13 are converted by cbuf.
            if (ai.VersionH >= 6 && ai.VersionL >= 0) {
                buf = EdrUsb.ReadCmd(0x99, 0, 0, 0x10);
                int serialLen = cbuf.GetByte(buf, 4);
                if (serialLen > 15) {
                    serialLen = 15;
                }
                serialStr = cbuf.GetSerialStr(buf, 5, serialLen);
            }
            else {
                buf = EdrUsb.ReadCmd(0x81, 0, 0x13, 4);
                serialStr = cbuf.GetValnorixBatterySerialStr(buf, 4);
            }

            digi.Pid = pid;
            digi.SerialString = serialStr;

            buf = EdrUsb.ReadCmd(0x81, 0, 0x07, 1);
            digi.Rcap = buf[4];

            if (IsReadAll == false) {
                return;
            }

            buf = EdrUsb.ReadCmd(0x81, 0, 0x10, 2);
            digi.Cyc = (ushort)(buf[4] << 8 | buf[5]);

            buf = EdrUsb.ReadCmd(0x81, 0, 0x2a, 2);
            digi.Ffcdate.date = (ushort)(buf[4] << 8 | buf[5]);

            buf = EdrUsb.ReadCmd(0x81, 0, 0x15, 1);
            // One byte packs the version as two nibbles: 0x35 gives VersionH 3 and VersionL 5.
            digi.VersionH = (byte)((buf[4] >> 4) & 0x0f);
            digi.VersionL = (byte)(buf[4] & 0x0f);

            buf = EdrUsb.ReadCmd(0x81, 0, 0x12, 4);
            digi.Lot[0] = buf[4];
            digi.Lot[1] = buf[5];
            digi.Lot[2] = buf[6];
            digi.Lot[3] = buf[7];

            buf = EdrUsb.ReadCmd(0x81, 0, 0x2b, 5);
            digi.UserID[0] = buf[4];
            digi.UserID[1] = buf[5];
            digi.UserID[2] = buf[6];
            digi.UserID[3] = buf[7];
            digi.UserID[4] = buf[8];

            buf = EdrUsb.ReadCmd(0x81, 0, 0x11, 1);
            digi.NominalCap = buf[4];
            buf = EdrUsb.ReadCmd(0x81, 0, 0x16, 1);
            digi.InitialCap = buf[4];

            // Three discharge records sit in consecutive registers 0x1d to 0x1f, and three charge
            // records in 0x20 to 0x22. Each is five bytes: a 16-bit date, two one-byte values and
            // a temperature byte.
            for (int i = 0; i < 3; i++) {
                byte cmd = (byte)(0x1d + i);
                buf = EdrUsb.ReadCmd(0x81, 0, cmd, 5);
                digi.DisRec[i].idate.date = (ushort)(buf[4] << 8 | buf[5]);
                digi.DisRec[i].load = buf[6];
                digi.DisRec[i].time = buf[7];
                digi.DisRec[i].itemp.temp = buf[8];
            }

            for (int i = 0; i < 3; i++) {
                byte cmd = (byte)(0x20 + i);
                buf = EdrUsb.ReadCmd(0x81, 0, cmd, 5);
                digi.ChgRec[i].idate.date = (ushort)(buf[4] << 8 | buf[5]);
                digi.ChgRec[i].cur = buf[6];
                digi.ChgRec[i].time = buf[7];
                digi.ChgRec[i].itemp.temp = buf[8];
            }

            buf = EdrUsb.ReadCmd(0x81, 0, 0x23, 3);
            digi.MinVolCnt.idate.date = (ushort)(buf[4] << 8 | buf[5]);
            digi.MinVolCnt.count = buf[6];

            buf = EdrUsb.ReadCmd(0x81, 0, 0x24, 3);
            digi.MinVol.idate.date = (ushort)(buf[4] << 8 | buf[5]);
            digi.MinVol.vol = buf[6];

            buf = EdrUsb.ReadCmd(0x81, 0, 0x1c, 2);
            digi.HiLoadCnt = (ushort)(buf[4] << 8 | buf[5]);

            buf = EdrUsb.ReadCmd(0x81, 0, 0x25, 5);
            digi.HiLoadRec.idate.date = (ushort)(buf[4] << 8 | buf[5]);
            digi.HiLoadRec.vol = buf[6];
            digi.HiLoadRec.cur = buf[7];
            digi.HiLoadRec.itemp.temp = buf[8];

            buf = EdrUsb.ReadCmd(0x81, 0, 0x26, 3);
            digi.LoTemp.idate.date = (ushort)(buf[4] << 8 | buf[5]);
            digi.LoTemp.itemp.temp = buf[6];

            buf = EdrUsb.ReadCmd(0x81, 0, 0x27, 3);
            digi.HiTemp.idate.date = (ushort)(buf[4] << 8 | buf[5]);
            digi.HiTemp.itemp.temp = buf[6];

            buf = EdrUsb.ReadCmd(0x81, 0, 0x1b, 2);
            digi.Shipdate.date = (ushort)(buf[4] << 8 | buf[5]);
        }

        /// <summary>
        /// Reads adapter-wide data, then the status, settings and battery for each of the four
        /// channels. When ai is given, that object is updated in place and keeps its existing
        /// hostName; otherwise a new one is created for eu.Index. Returns null if the adapter id is
        /// not in configuration or if any exception escapes the inner steps.
        /// </summary>
        AdapterInfo SysInfoRead(EnduraUsb eu, bool readAll, AdapterInfo ai = null)
        {
            try {
                // A 0x3f-byte reply covers indices 4 to 66: pid at 4, version at 5, model name at
                // 6 to 15, channel count at 16 to 17, serial at 18 to 21, Disbox at 22, and four
                // 8-byte channel ids at 23 to 54.
                byte[] buf = eu.ReadCmd(0x40, 0, 0, 0x3f);
                byte pid = buf[4];

                if (AdapterTypeIsFound(pid) == false) {
                    return null;
                }

                string hostName = ($@"{pid}.{buf[18]:x2}{buf[19]:x2}{buf[20]:x2}{buf[21]:x2}");
                if (ai == null) {
                    ai = new AdapterInfo(eu.Index) { hostName = hostName };
                }
                ai.Pid = pid;
                ai.Serial[0] = buf[18];
                ai.Serial[1] = buf[19];
                ai.Serial[2] = buf[20];
                ai.Serial[3] = buf[21];
                ushort Disbox = buf[22];

                ai.VersionH = (byte)((buf[5] >> 4) & 0x0f);
                ai.VersionL = (byte)(buf[5] & 0x0f);
                byte[] mbuf = new byte[10];
                // Non-printable bytes become spaces, so any padding is removed by the Trim below.
                for (int i = 0; i < 10; i++) {
                    byte c = buf[6 + i];
                    if (c >= 0x20 && c <= 0x7e) {
                        mbuf[i] = c;
                    }
                    else {
                        mbuf[i] = 0x20;
                    }
                }
                ai.ModelName = Encoding.ASCII.GetString(mbuf).Trim();

                ai.MaxChannel = (ushort)(buf[16] << 8 | buf[17]);

                int temp_p = 23;
                for (int i = 0; i < 4; i++) {
                    mbuf = new byte[8];
                    for (int j = 0; j < 8; j++) {
                        byte c = buf[temp_p++];
                        if (c >= 0x20 && c <= 0x7e) {
                            mbuf[j] = c;
                        }
                        else {
                            mbuf[j] = 0x20;
                        }
                    }
                    ai.Channel[i].ChannelId = Encoding.ASCII.GetString(mbuf).Trim();
                }

                // 放電電力レンジ等
                buf = eu.ReadCmd(0x4d, 0, 0x09, 8);
                ai.DisPowMax = (ushort)(buf[4] << 8 | buf[5]);
                ai.DisPowMin = (ushort)(buf[6] << 8 | buf[7]);
                ai.DisEndVolMax = (ushort)(buf[8] << 8 | buf[9]);
                ai.DisEndVolMin = (ushort)(buf[10] << 8 | buf[11]);
                // The lower end-voltage limit is floored at 100, and VmDischgSetting later clamps
                // written values against it.
                if (ai.DisEndVolMin < 100) {
                    ai.DisEndVolMin = 100;
                }

                // 残り時間
                buf = eu.ReadCmd(0x57, 1, 36, 16);
                // Each channel's remaining time is the first two bytes of a 4-byte slot: channel 0
                // at 4 to 5, channel 1 at 8 to 9, and so on.
                ai.Channel[0].TimeLeft = (ushort)(buf[4] << 8 | buf[5]);
                ai.Channel[1].TimeLeft = (ushort)(buf[8] << 8 | buf[9]);
                ai.Channel[2].TimeLeft = (ushort)(buf[12] << 8 | buf[13]);
                ai.Channel[3].TimeLeft = (ushort)(buf[16] << 8 | buf[17]);

                // The loop always visits four channels regardless of MaxChannel, and every channel
                // receives the same Disbox byte read above.
                for (int ch = 0; ch < 4; ch++) {
                    // edriio_ch_seldisbox 0:両ch 1:1chのみ 2:2chのみ
                    ai.Channel[ch].Disbox = Disbox;

                    SetChannel(eu, ch);

                    buf = eu.ReadCmd(0x4e, 0, 0x0b, 9);
                    byte r = buf[4];
                    // Bits are tested in priority order, so when several are set the first match
                    // wins. For example, 0x14 has bits 4 and 2 set and yields Charge, while bit 0
                    // overrides everything with None.
                    if ((r & 0x01) != 0) {
                        ai.Channel[ch].VmcStat = _VmcStat.None;
                    }
                    else if ((r & 0x02) != 0 || (r & 0x08) != 0) {
                        ai.Channel[ch].VmcStat = _VmcStat.Wait;
                    }
                    else if ((r & 0x10) != 0) {
                        ai.Channel[ch].VmcStat = _VmcStat.Charge;
                    }
                    else if ((r & 0x04) != 0) {
                        ai.Channel[ch].VmcStat = _VmcStat.Discharge;
                    }
                    else if ((r & 0x20) != 0) {
                        ai.Channel[ch].VmcStat = _VmcStat.Complite;
                    }
                    else {
                        ai.Channel[ch].VmcStat = _VmcStat.None;
                    }
                    // Bit 7 is the same flag that IsBmsRecordingNow reads.
                    if ((r & 0x80) != 0) {
                        ai.Channel[ch].IsBmsRec = true;
                    }
                    else {
                        ai.Channel[ch].IsBmsRec = false;
                    }

                    if (buf[6] == 1) {
                        ai.Channel[ch].Vmt = 1;
                    }
                    else {
                        ai.Channel[ch].Vmt = 0;
                    }

                    buf = eu.ReadCmd(0x4e, 0, 0x16, 2);
                    ai.Channel[ch].BmsStat = buf[4];

                    buf = eu.ReadCmd(0x4e, 0, 0x06, 9);
                    ai.Channel[ch].DisPow = buf[4];
                    ai.Channel[ch].DisEndVol = buf[6];

                    // Battery data is read only when the channel reports Vmt 1.
                    if (ai.Channel[ch].Vmt == 1) {
                        try {
                            BatteryInfoRead(eu, ai, ch, readAll);

                            // Makes readComplete sticky: once a full read has succeeded it stays
                            // true through later partial reads. Otherwise it records whether this
                            // read was a full one.
                            if (ai.Channel[ch].Battery.readComplete == true && readAll == false) {
                                ai.Channel[ch].Battery.readComplete = true;
                            }
                            else {
                                ai.Channel[ch].Battery.readComplete = readAll;
                            }

                            if (ai.Channel[ch].Battery.Pid > 0) {
                                // The cell container is created once per battery and sized from
                                // the battery configuration. It is set to null whenever the
                                // battery disappears, so a newly attached battery gets fresh
                                // sizing.
                                if (ai.Channel[ch].Battery.vcells == null) {
                                    int nPack = ai.Channel[ch].Battery.nPackConf(BmsConfig.BatteryConfigs);
                                    ai.Channel[ch].Battery.vcells = new CellVoltages(nPack);
                                }
                                if (ai.Channel[ch].Battery.vcells.nPack == 1) {
                                    ReadCellsSingle(eu, ai.Channel[ch].Battery.vcells);
                                }
                                else {
                                    ReadCellsMulti(eu, ai.Channel[ch].Battery.vcells);
                                }
                            }
                        }
                        catch (System.Exception ex) {      // CommandResultの例外かも
                            // A negative command result is rethrown, and the outer catch turns it
                            // into a null result for the whole adapter. Any other failure only
                            // marks this channel as having no battery, and the loop moves on to
                            // the next channel.
                            if (eu.CommandResut < 0) {
                                throw ex;       // failの場合は続行
                            }

                            ai.Channel[ch].Vmt = 0;
                            ai.Channel[ch].Battery.vcells = null;
                        }
                    }
                }
            }
            catch {
                return null;
            }

            return ai;
        }

        //***********  UI インターフェース *********************
        public UsbAdapters()
        {
            // The index range comes from configuration, with 1 as the minimum so that index 0 is
            // always scanned.
            if (BmsConfig.usbAdapter.MaxIndex < 1) {
                UsbMaxIndex = 1;
            }
            else {
                UsbMaxIndex = BmsConfig.usbAdapter.MaxIndex;
            }
            ifLock = new object();
        }

        // return   AdapterInfo配列
        public AdapterInfo[] SysInfoUpdate(bool readAll)
        {
            // Scans from index 0 until the first index that fails to open. Each opened handle goes
            // to its own task, which reads it and closes it in a finally block. EdrUsb is declared
            // inside the loop, so each lambda captures its own handle. Adapters whose read returns
            // null are skipped, and results are added in the order their tasks reach Add.
            SyncList<AdapterInfo> alist = new SyncList<AdapterInfo>();
            List<Task> taskList = new List<Task>();

            for (int i = 0; i < UsbMaxIndex; i++) {
                EnduraUsb EdrUsb = OpenEdrUsb(i);
                if (EdrUsb == null) {
                    break;
                }

                taskList.Add(
                    Task.Factory.StartNew(() => {
                        try {
                            AdapterInfo adpi = SysInfoRead(EdrUsb, readAll);
                            if (adpi == null) {
                                return;
                            }
                            alist.Add(adpi);
                        }
                        finally {
                            EdrUsb.Close();
                        }
                    })
                );
            }

            if (taskList.Count > 0) {
                try {
                    // Task failures are logged and swallowed, so the method returns whatever
                    // adapters were read successfully.
                    Task.WaitAll(taskList.ToArray());
                }
                catch (AggregateException ae) {
                    foreach (var v in ae.Flatten().InnerExceptions) {
                        Trace.Log(v.Message, v);
                    }
                }
                catch (Exception ex) {
                    Trace.Log(ex.Message, ex);
                }
            }

            AdapterInfo[] infos = alist.ToArray();
            // Each adapter is matched to its stored setting by model name and serial. ViewID joins
            // the setting id, the model and the serial with four spaces between them.
            foreach (AdapterInfo adpi in infos) {
                string serial = adpi.SerialStr();
                AdapterSetting aset = BmsConfig.AttachAdapterSetting(adpi.ModelName, serial);
                adpi.ViewID = ($@"{aset.Id}    {adpi.ModelName}    {serial}");
            }
            
            return infos;
        }

        /// <summary>
        /// Refreshes a known adapter in place using a partial read (readAll false). Throws
        /// BmsException when the adapter can no longer be found or its read returns null, and
        /// closes the handle in every case.
        /// </summary>
        public void SysInfoUpdate(AdapterInfo adpi)
        {
            EnduraUsb EdrUsb = OpenEdrUsb(adpi);
            if (EdrUsb == null) {
                throw new BmsException(Properties.Resources.ErrUsbConnectionChanged);
            }

            try {
                AdapterInfo ai;

                ai = SysInfoRead(EdrUsb, false, adpi);
                if (ai == null) {
                    throw new BmsException(Properties.Resources.ErrUsbConnectionChanged);
                }
                if (adpi.hostName != ai.hostName) {
                    throw new BmsException(Properties.Resources.ErrUsbConnectionChanged);
                }

                string serial = ai.SerialStr();
                AdapterSetting aset = BmsConfig.AttachAdapterSetting(ai.ModelName, serial);
                ai.ViewID = ($@"{aset.Id}    {ai.ModelName}    {serial}");
            }
            finally {
                EdrUsb.Close();
            }
            return;
        }

        /// <summary>
        /// Full battery read for one channel. It does not check that the battery is the same one;
        /// IsCurrentBattery does that.
        /// </summary>
        public void BatteryInfoUpdate(AdapterInfo ai, int ch)
        {
            EnduraUsb EdrUsb = OpenEdrUsb(ai);
            if (EdrUsb == null) {
                throw new BmsException(Properties.Resources.ErrUsbConnectionChanged);
            }

            try {
                SetChannel(EdrUsb, ch);
                BatteryInfoRead(EdrUsb, ai, ch, true);
                return;
            }
            catch (Exception ex) {
                throw ex;
            }
            finally {
                EdrUsb.Close();
            }
        }

        /// <summary>
        /// Downloads the channel's graph into ai.Channel[ch].Graph, reporting progress through the
        /// optional dialog. Returns without touching the device unless Disbox is 1 and a graph
        /// exists. If the first ten blocks of samples match the graph already held, that graph is
        /// kept and the download stops early.
        /// </summary>
        public void GraphInfoUpdate(AdapterInfo ai, int ch, frmProgress UpdateProgres)
        {
            EnduraUsb EdrUsb = null;

            try {
                if (ai.Channel[ch].Disbox != 1) {       // 両ch放電はサポートしない
                    return;
                }
                if (ai.Channel[ch].IsGraphExist() == false) {
                    return;
                }

                EdrUsb = OpenEdrUsb(ai);
                if (EdrUsb == null) {
                    throw new BmsException(Properties.Resources.ErrUsbConnectionChanged);
                }

                // データ数、amp、volume、id_interval,
                SetChannel(EdrUsb, ch);
                
                // The 0x1a-byte header fills indices 4 to 29: serial at 4 to 7, interval at 17,
                // sample size at 19, voltage and current scale factors at 20 to 23, and sample
                // count at 24 to 25.
                byte[] buf = EdrUsb.ReadCmd(0x22, 0, 0, 0x1a);
                ushort max = (ushort)(buf[24] << 8 | buf[25]);
                ushort v_lsb = (ushort)(buf[20] << 8 | buf[21]);     // for volの補正
                ushort a_lsb = (ushort)(buf[22] << 8 | buf[23]);     // for ampの補正
                byte sample_bytes = buf[19];
                int prog = 0;

                GraphInfo info = new GraphInfo(max);
                info.interval = buf[17];
                
                // serial
                info.Serial[0] = buf[4];
                info.Serial[1] = buf[5];
                info.Serial[2] = buf[6];
                info.Serial[3] = buf[7];

                if (ai.VersionH >= 6 && ai.VersionL >= 0) {
                    buf = EdrUsb.ReadCmd(0x22, 0, 0x7c, 16);

                    if (buf[4] != 0) {
                        int sSize = buf[4];
                        if (sSize > 15) {
                            sSize = 15;
                        }
                        info.SerialString = cbuf.GetSerialStr(buf, 5, sSize);
                    }
                }

                if (info.Serial[0] == 0x42
                 && info.Serial[1] == 0 && info.Serial[2] == 0 && info.Serial[3] == 0) {
                     //グラフは取得できないのでFFCは0とする
                    info.ffcdate.date = 0;
                    info.Pid = 0;
                    info.SerialString = "";
                }
                else {
                    buf = EdrUsb.ReadCmd(0x22, 0, 0x7a, 2);
                    info.ffcdate.date = (ushort)(buf[4] << 8 | buf[5]);

                    buf = EdrUsb.ReadCmd(0x22, 0, 0x39, 1);
                    info.Pid = buf[4];

                    buf = EdrUsb.ReadCmd(0x22, 0, 0x3a, 1);
                    info.VersionH = (byte)((buf[4] >> 4) & 0x0f);
                    info.VersionL = (byte)(buf[4] & 0x0f);

                    buf = EdrUsb.ReadCmd(0x22, 0, 0x3b, 1);
                    info.initialCap = buf[4];
                }

                // sample_bytes is the size of one sample. A zero value would make the divisions
                // below throw.
                if (max > 0) {      // データ1個以上
                    int max_pos = 0;           // 表示データ数

                    // read & calc
                    byte n_read = (byte)(60 / sample_bytes);
                    byte n_read_bytes = (byte)(n_read * sample_bytes);
                    ushort read_pos = 0x8e;
                    double sumLoad = 0.0;
                    double sumCapacity = 0.0;

                    int n0 = max;
                    // n1 is the address of the tenth block. With 60-byte blocks, 0x8e plus 540
                    // gives 682, so the partial graph is compared with the cached one after 150
                    // samples.
                    int n1 = 0x8e + (n_read_bytes * 9);

                    while (max > 0) {
                        if (max < n_read) {
                            n_read = (byte)max;
                            n_read_bytes = (byte)(n_read * sample_bytes);
                        }
                        byte high_pos = (byte)(read_pos >> 8);
                        byte low_pos = (byte)(read_pos & 0xff);
                        buf = EdrUsb.ReadCmd(0x22, high_pos, low_pos, n_read_bytes);

                        byte ri = 0;
                        while (ri < n_read_bytes) {
                            // Each sample is one byte for ana, then a 12-bit current from the next
                            // byte plus the high nibble of the third, then a 12-bit voltage from
                            // the low nibble of the third plus the fourth byte. For example, bytes
                            // 12 34 56 give current 0x123 and voltage 0x456 before scaling.
                            int t_ana = 19531 * buf[4 + ri];
                            int t_cur = (buf[5 + ri] * 16 + (buf[6 + ri] >> 4)) * a_lsb;
                            int t_vol = ((buf[6 + ri] & 0x0f) * 256 + buf[7 + ri]) * v_lsb;
                            info.gRec.ana[max_pos] = t_ana;
                            info.gRec.cur[max_pos] = t_cur;
                            info.gRec.vol[max_pos++] = t_vol;

                            // Both scaled readings are divided by one million before being
                            // multiplied. Each sample adds its power to sumLoad, and its power
                            // divided by 3600/interval to sumCapacity; with interval 10 that is
                            // power over 360.
                            double cCur = t_cur / 1000000.0;
                            double cVol = t_vol / 1000000.0;
                            double cPower = cCur * cVol;
                            sumLoad += cPower;
                            sumCapacity += (cPower / (3600 / info.interval));

                            ri += sample_bytes;
                        }
                        // The early exit happens only on the block read exactly at n1, and only if
                        // Compare returns 0. In that case the existing graph object replaces info.
                        if (read_pos == n1 && info.Compare(ai.Channel[ch].Graph, max_pos) == 0) {
                            info = ai.Channel[ch].Graph;
                            break;
                        }

                        max -= n_read;
                        read_pos += n_read_bytes;
                        if (UpdateProgres != null) {
                            // Percentage of samples read so far: with 300 samples and 285 left,
                            // prog is 5.
                            prog = ((n0 - max) * 100) / n0;
                            UpdateProgres.ValueUpdate(prog);
                        }
                    }

                    // Averages are recomputed only for a newly downloaded graph; a reused cached
                    // graph keeps its stored load and capacity. The capacity is truncated to int.
                    if (info != ai.Channel[ch].Graph) {
                        info.load = sumLoad / info.rec_count;
                        sumCapacity = sumCapacity * 10.0;       // 6分を10時間に
                        info.capacity = (int)(sumCapacity);
                    }
                }

                if (UpdateProgres != null) {
                    // Progress is pushed to 100 when the loop ended early or when there were no
                    // samples.
                    if (prog < 100) {
                        UpdateProgres.ValueUpdate(100);
                    }
                }
                // Assigned even when no samples were read, so the channel then holds a graph with
                // only header fields.
                ai.Channel[ch].Graph = info;

                return;

            }
            catch (Exception ex) {
                throw ex;
            }
            finally {
                if (EdrUsb != null) {
                    EdrUsb.Close();
                }
            }
        }

        /// <summary>
        /// Clears the graph on the device for one channel, under the same Disbox and existence
        /// conditions as GraphInfoUpdate. The local Graph object is left unchanged.
        /// </summary>
        public void GraphInfoDelelte(AdapterInfo ai, int ch)
        {
            if (ai.Channel[ch].Disbox != 1) {       // 両ch放電はサポートしない
                return;
            }

            if (ai.Channel[ch].IsGraphExist() == false) {
                return;
            }

            EnduraUsb EdrUsb = OpenEdrUsb(ai);
            if (EdrUsb == null) {
                throw new BmsException(Properties.Resources.ErrUsbConnectionChanged);
            }

            try {
                SetChannel(EdrUsb, ch);

                byte[] bcmd = new byte[1];
                bcmd[0] = 0;
                EdrUsb.WriteCmd(0x4e, 0, 0x17, bcmd);      // num_graph_datah に 0 書き込み
                return;
            }
            catch (Exception ex) {
                throw ex;
            }
            finally {
                EdrUsb.Close();
            }
        }

        /// <summary>
        /// Live check of bit 7 in the same status register that SysInfoRead decodes. Throws
        /// BmsException if the adapter can no longer be found.
        /// </summary>
        public bool IsBmsRecordingNow(AdapterInfo ai, int ch)
        {
            bool IsBmsRec = false;

            EnduraUsb EdrUsb = OpenEdrUsb(ai);
            if (EdrUsb == null) {
                throw new BmsException(Properties.Resources.ErrUsbConnectionChanged);
            }

            try {
                SetChannel(EdrUsb, ch);
                byte[] buf = EdrUsb.ReadCmd(0x4e, 0, 0x0b, 9);
                if ((buf[4] & 0x80) != 0) {
                    IsBmsRec = true;
                }
            }
            finally {
                EdrUsb.Close();
            }

            return IsBmsRec;
        }

        /// <summary>
        /// Start and cancel both write the two-byte register 0x0a and differ only in the second
        /// byte: 1 starts recording and 5 cancels it.
        /// </summary>
        public void BmsRecordingStart(AdapterInfo ai, int ch)
        {
            EnduraUsb EdrUsb = OpenEdrUsb(ai);
            if (EdrUsb == null) {
                throw new BmsException(Properties.Resources.ErrUsbConnectionChanged);
            }

            try {
                SetChannel(EdrUsb, ch);
                byte[] bcmd = new byte[2];
                bcmd[0] = 0;
                bcmd[1] = 1;
                EdrUsb.WriteCmd(0x4e, 0, 0x0a, bcmd);
            }
            finally {
                EdrUsb.Close();
            }

            return;
        }

        /// <summary>
        /// Same sequence as BmsRecordingStart, but sends value 5.
        /// </summary>
        public void BmsRecordingCancel(AdapterInfo ai, int ch)
        {
            EnduraUsb EdrUsb = OpenEdrUsb(ai);
            if (EdrUsb == null) {
                throw new BmsException(Properties.Resources.ErrUsbConnectionChanged);
            }

            try {
                SetChannel(EdrUsb, ch);
                byte[] bcmd = new byte[2];
                bcmd[0] = 0;
                bcmd[1] = 5;
                EdrUsb.WriteCmd(0x4e, 0, 0x0a, bcmd);
            }
            finally {
                EdrUsb.Close();
            }

            return;
        }

        /// <summary>
        /// Returns normally when the battery on the channel still has the stored product id and
        /// serial, and throws BmsException otherwise. The serial is read with the same version rule
        /// as BatteryInfoRead, so both strings are built the same way.
        /// </summary>
        public void IsCurrentBattery(AdapterInfo ai, int ch)
        {
            EnduraUsb EdrUsb = OpenEdrUsb(ai);
            if (EdrUsb == null) {
                throw new BmsException(Properties.Resources.ErrUsbConnectionChanged);
            }

            ValnorixDigitalInfo digi = ai.Channel[ch].Battery;

            try {
                SetChannel(EdrUsb, ch);

                byte[] buf = EdrUsb.ReadCmd(0x81, 0, 0x14, 1);
                if (digi.Pid != buf[4]) {
                    throw new BmsException(Properties.Resources.ErrUsbConnectionChanged);
                }
                string serialStr;
                if (ai.VersionH >= 6 && ai.VersionL >= 0) {
                    buf = EdrUsb.ReadCmd(0x99, 0, 0, 0x10);
                    int serialLen = cbuf.GetByte(buf, 4);
                    if (serialLen > 15) {
                        serialLen = 15;
                    }
                    serialStr = cbuf.GetSerialStr(buf, 5, serialLen);
                }
                else {
                    buf = EdrUsb.ReadCmd(0x81, 0, 0x13, 4);
                    serialStr = cbuf.GetValnorixBatterySerialStr(buf, 4);
                }
                if (digi.SerialString != serialStr) {
                    throw new BmsException(Properties.Resources.ErrUsbConnectionChanged);
                }
            }
            finally {
                EdrUsb.Close();
            }
        }

        /// <summary>
        /// Writes one id per array element, using the element index as the channel number. Each id
        /// is ASCII-encoded and fitted to 8 bytes: longer ids are cut and shorter ones are
        /// zero-padded, so "CH1" is followed by five zero bytes.
        /// </summary>
        public void VmChannelIdSetting(AdapterInfo ai, string[] id)
        {
            EnduraUsb EdrUsb = OpenEdrUsb(ai);
            if (EdrUsb == null) {
                throw new BmsException(Properties.Resources.ErrUsbConnectionChanged);
            }

            try {
                for (int ch = 0; ch < id.Length; ch++) {
                    SetChannel(EdrUsb, ch);
                    byte[] buf = Encoding.ASCII.GetBytes(id[ch]);
                    byte[] cmd = new byte[8];
                    for (int i = 0; i < cmd.Length; i++) {
                        if (i < buf.Length) {
                            cmd[i] = buf[i];
                        }
                        else {
                            cmd[i] = 0x00;
                        }
                    }
                    EdrUsb.WriteCmd(0x4e, 0, 0x00, cmd);
                }
            }
            finally {
                EdrUsb.Close();
            }
        }

        /// <summary>
        /// Writes discharge power and end voltage for channels 0 to maxch-1, first clamping each
        /// value into the limits read by SysInfoRead. For example, with DisPowMin 10 and DisPowMax
        /// 50, a requested 60 is sent as 50. pow and vol must each have at least maxch entries.
        /// </summary>
        public void VmDischgSetting(AdapterInfo ai, int maxch, byte[] pow, byte[] vol)
        {
            EnduraUsb EdrUsb = OpenEdrUsb(ai);
            if (EdrUsb == null) {
                throw new BmsException(Properties.Resources.ErrUsbConnectionChanged);
            }

            try {
                byte[] cmd = new byte[2];
                cmd[0] = 0;
                for (int ch = 0; ch < maxch; ch++) {
                    SetChannel(EdrUsb, ch);

                    cmd[1] = pow[ch];
                    if (cmd[1] < ai.DisPowMin) {
                        cmd[1] = (byte)(ai.DisPowMin);
                    }
                    else if (cmd[1] > ai.DisPowMax) {
                        cmd[1] = (byte)(ai.DisPowMax);
                    }
                    EdrUsb.WriteCmd(0x4e, 0, 0x01, cmd);

                    cmd[1] = vol[ch];
                    if (cmd[1] < ai.DisEndVolMin) {
                        cmd[1] = (byte)(ai.DisEndVolMin);
                    }
                    else if (cmd[1] > ai.DisEndVolMax) {
                        cmd[1] = (byte)(ai.DisEndVolMax);
                    }
                    EdrUsb.WriteCmd(0x4e, 0, 0x02, cmd);
                }
            }
            finally {
                EdrUsb.Close();
            }
        }

        /// <summary>
        /// Writes the 5-byte register 0x2b, which BatteryInfoRead reads back into UserID. The
        /// string is cut or zero-padded to 5 ASCII bytes.
        /// </summary>
        public void UserIdSetting(AdapterInfo ai, int ch, string id)
        {
            EnduraUsb EdrUsb = OpenEdrUsb(ai);
            if (EdrUsb == null) {
                throw new BmsException(Properties.Resources.ErrUsbConnectionChanged);
            }

            try {
                SetChannel(EdrUsb, ch);
                byte[] buf = Encoding.ASCII.GetBytes(id);
                byte[] cmd = new byte[5];
                for (int i = 0; i < cmd.Length; i++) {
                    if (i < buf.Length) {
                        cmd[i] = buf[i];
                    }
                    else {
                        cmd[i] = 0x00;
                    }
                }
                EdrUsb.WriteCmd(0x80, 0, 0x2b, cmd);
            }
            finally {
                EdrUsb.Close();
            }
        }

        //====================================================
    }
}
