/*
 * Finds the adapters reachable through one shared EnduraUsb device object, keeps them as a list of
 * AdapterInfo, and reads or writes their settings, per-channel data and battery data. Detect
 * probes USB indices 0 to UsbMaxIndex-1 and builds curList, and SysInfoUpdate rereads one entry of
 * it. The other public methods take a position in curList and turn it into a USB index with
 * uIndex. They open the device, select a channel with SetChannel where needed, issue commands and
 * close the device again in a finally block. A rebuilt list reuses the AdapterInfo objects of the
 * previous list that have the same Pid and serial, so fields such as stored cell voltages carry
 * over between reads. Every reply is read from offset 4, and two-byte values are taken high byte
 * first.
 */
using Valnorix.UsbDevice;
using System;
using System.Collections.Generic;
using System.Text;

namespace BMS_B7
{
    /// <summary>
    /// Outcome of probing one USB index. found means a known adapter was read, duplicate means its
    /// Pid and serial are already in curList, unknown means its model byte matches no configured
    /// ProductID, and fail means an error occurred after at least one adapter was listed.
    /// </summary>
    public enum _AdpDetect{ found, duplicate, unknown, fail };

    public class Adapters
    {
        /// <summary>
        /// Single device object used for every adapter; each operation opens it at one USB index
        /// and closes it before returning, so only one adapter is addressed at a time.
        /// </summary>
        EnduraUsb EdrUsb = null;
        /// <summary>
        /// Number of USB indices Detect probes; the constructor keeps it at 1 or more.
        /// </summary>
        public int UsbMaxIndex = 0;
        BmsConfig UserConfig;
        /// <summary>
        /// Adapters of the latest detection, in probe order until Sort is called. It is null until
        /// Detect first runs, so Count, the indexer and uIndex need Detect to have run.
        /// </summary>
        List<AdapterInfo> curList;
        /// <summary>
        /// List from before the current read; SysInfoRead looks adapters up here so it can reuse
        /// their AdapterInfo objects.
        /// </summary>
        List<AdapterInfo> lastList;

        /// <summary>
        /// Set by GraphInfoUpdate to a new GraphInfo on each call that passes its Disbox and graph
        /// checks.
        /// </summary>
        public GraphInfo DisGraph = null;
        
        /// <summary>
        /// Returns the AdapterInfo in lastList with this Pid and these four serial bytes, or null
        /// when lastList is null, empty or has no match; the first match wins.
        /// </summary>
        AdapterInfo GetLastInfo(byte id, byte s0, byte s1, byte s2, byte s3)
        {
            if ((lastList == null) || (lastList.Count == 0))
                return null;
            AdapterInfo matchInfo = null;
            foreach (AdapterInfo ai in lastList)
            {
                if ((ai.Pid == id) && (ai.Serial[0] == s0) && (ai.Serial[1] == s1) && (ai.Serial[2] == s2) && (ai.Serial[3] == s3))
                {
                    matchInfo = ai;
                    break;
                }
            }

            return matchInfo;
        }

        /// <summary>
        /// True when any configured ModelSetting has this ProductID; SysInfoRead reports a model
        /// byte with no match as unknown.
        /// </summary>
        bool AdapterTypeIsFound(byte id)
        {
            bool ret = false;
            foreach(ModelSetting ms in UserConfig.AdapterConfigs)
            {
                if (ms.ProductID == id)
                {
                    ret = true;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// True when curList already holds an adapter with this Pid and serial; SysInfoRead then
        /// reports duplicate and Detect abandons the pass.
        /// </summary>
        bool AdapterIsDup(byte id, byte s0, byte s1, byte s2, byte s3)
        {
            bool ret = false;
            foreach (AdapterInfo ai in curList)
            {
                if ((ai.Pid == id) && (ai.Serial[0] == s0) && (ai.Serial[1] == s1) && (ai.Serial[2] == s2) && (ai.Serial[3] == s3))
                {
                    ret = true;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Selects the channel that later per-channel commands on the open device refer to, by
        /// writing the two bytes 0 and ch with command 0x4f. Every method that touches per-channel
        /// data calls this after Open and before its own commands.
        /// </summary>
        void SetChannel(int ch)
        {
            byte[] bWr = new byte[2];
            bWr[0] = 0; bWr[1] = (byte)ch;

            EdrUsb.WriteCmd(0x4f, 0x00, 0x00, bWr);
        }

         /// <summary>
         /// Reads the four values at addresses 0x53 to 0x56 into pack 0 of vcells and lets MaxMin
         /// update its extremes; SysInfoRead uses it when the battery has a single pack.
         /// </summary>
         void ReadCellsSingle(CellVoltages vcells)
        {
            vcells.rSelect = 0; //; previous rSelect is not relevant in this mode
            uint nRd = 2;
            byte bRdAddr = 0;           
            byte[] bRd;

            int i = vcells.rSelect;

            bRdAddr = 0x53;
            bRd = EdrUsb.ReadCmd(0x81, 0x00, bRdAddr, nRd); //ToPackNumRd 0x53
            // Each value is two bytes, high byte first: a payload of 0x0F 0xA0 gives 4000.
            vcells[i].v1 = (ushort)((bRd[4] << 8) | bRd[5]);

            bRdAddr = 0x54;
            bRd = EdrUsb.ReadCmd(0x81, 0x00, bRdAddr, nRd); //ToPackNumRd 0x54
            vcells[i].v2 = (ushort)((bRd[4] << 8) | bRd[5]);

            bRdAddr = 0x55;
            bRd = EdrUsb.ReadCmd(0x81, 0x00, bRdAddr, nRd); //ToPackNumRd 0x55
            vcells[i].v3 = (ushort)((bRd[4] << 8) | bRd[5]);

            bRdAddr = 0x56;
            bRd = EdrUsb.ReadCmd(0x81, 0x00, bRdAddr, nRd); //ToPackNumRd 0x56
            vcells[i].v4 = (ushort)((bRd[4] << 8) | bRd[5]);
            vcells[i].MaxMin();
        }

        /// <summary>
        /// Reads one pack per call. It asks the device which pack is selected at address 0x33,
        /// reads that pack's four values if the index is below nPack, then writes the following
        /// index back to 0x33 so the next call reads the next pack. A full set of packs therefore
        /// takes nPack calls, one per SysInfoRead.
        /// </summary>
        void ReadCellsMulti(CellVoltages vcells)
        {
            uint nRd = 2;
            uint readOne = 1;
            byte bRdAddr = 0;
            byte[] bRd;
            byte[] bWr = new byte[readOne];

            bRdAddr = 0x33;
            bRd = EdrUsb.ReadCmd(0x81, 0x00, bRdAddr, readOne); //NextPackCommand 0x33
            // rSelect keeps the device's selection, so the caller can see which pack was just
            // refreshed.
            vcells.rSelect = bRd[4];

            int i = vcells.rSelect;
            // An index at or past nPack skips the read but still goes through the wrap below.
            if (i < vcells.nPack)
            {
                bRdAddr = 0x53;
                bRd = EdrUsb.ReadCmd(0x81, 0x00, bRdAddr, nRd); //ToPackNumRd 0x53
                vcells[i].v1 = (ushort)((bRd[4] << 8) | bRd[5]);

                bRdAddr = 0x54;
                bRd = EdrUsb.ReadCmd(0x81, 0x00, bRdAddr, nRd); //ToPackNumRd 0x54
                vcells[i].v2 = (ushort)((bRd[4] << 8) | bRd[5]);

                bRdAddr = 0x55;
                bRd = EdrUsb.ReadCmd(0x81, 0x00, bRdAddr, nRd); //ToPackNumRd 0x55
                vcells[i].v3 = (ushort)((bRd[4] << 8) | bRd[5]);

                bRdAddr = 0x56;
                bRd = EdrUsb.ReadCmd(0x81, 0x00, bRdAddr, nRd); //ToPackNumRd 0x56
                vcells[i].v4 = (ushort)((bRd[4] << 8) | bRd[5]);

                vcells[i].MaxMin();
            }

            // Wraps to 0 after the last pack. With nPack 3, a selection of 2 reads pack 2 and
            // writes 0; a selection of 5 reads nothing and also writes 0.
            i = vcells.rSelect + 1;
            if (i >= vcells.nPack)
            {
                i = 0;
            }
            bWr[0] = (byte)i;

            bRdAddr = 0x33;
            EdrUsb.WriteCmd(0x80, 0x00, bRdAddr, bWr); //0x33 next pack commamd
        }

        /// <summary>
        /// Opens the device at usbIndex and builds an AdapterInfo from its identity, discharge
        /// limits, time left and four channels, reading battery cells where a channel reports a
        /// battery. IsDup turns on the duplicate check against curList. The object comes from
        /// lastList when Pid and serial match and is new otherwise; adpi is set only on found.
        /// </summary>
        _AdpDetect SysInfoRead(int usbIndex, bool IsDup, out AdapterInfo adpi)
        {
            adpi = null;

            try{
                EdrUsb.Open(usbIndex);

                // Identity block: model at 4, version at 5, a ten-byte name at 6, MaxChannel at
                // 16-17, serial at 18-21, Disbox at 22 and four eight-byte channel ids starting at
                // 23.
                byte[] bRd = EdrUsb.ReadCmd(0x40, 0x00, 0x00, 0x3f);
                byte model = bRd[4];
                // The duplicate check runs only for known models, so an unknown model never counts
                // as a duplicate.
                if (!AdapterTypeIsFound(model)) return _AdpDetect.unknown;
                if (IsDup && AdapterIsDup(model, bRd[18], bRd[19], bRd[20], bRd[21])) return _AdpDetect.duplicate;

                AdapterInfo newInfo = GetLastInfo(model, bRd[18], bRd[19], bRd[20], bRd[21]);
                if (newInfo == null) newInfo = new AdapterInfo();

                newInfo.uIndex = usbIndex;
                newInfo.Pid = model;

                newInfo.Serial[0] = bRd[18];
                newInfo.Serial[1] = bRd[19];
                newInfo.Serial[2] = bRd[20];
                newInfo.Serial[3] = bRd[21];

                newInfo.Disbox = bRd[22];
                newInfo.Version = bRd[5];

                byte[] b1 = new byte[10];
                int i;
                byte j;

                // Bytes outside printable ASCII 0x20-0x7e become spaces, and Trim then drops
                // spaces at the ends: "AB" followed by eight zero bytes gives "AB".
                for (i = 0; i < 10; i++)
                {
                    j = bRd[i + 6];
                    if ((j >= 0x20) && (j <= 0x7e))
                        b1[i] = j;
                    else
                        b1[i] = 0x20;
                }
                newInfo.ModelName = ASCIIEncoding.ASCII.GetString(b1).Trim();

                newInfo.MaxChannel = (ushort)((bRd[16] << 8) | bRd[17]);

                // li walks the 32 bytes at 23 to 54, eight per channel id, which are cleaned the
                // same way as the name.
                int li = 23;
                int k;
                byte b;
                for (i = 0; i < 4; i++)
                {
                    b1 = new byte[8];
                    for (k = 0; k < 8; k++)
                    {   
                        b = bRd[li++];
                        if ((b >= 0x20) && (b <= 0x7e))
                            b1[k] = b;
                        else
                            b1[k] = 0x20;
                    }

                    newInfo.Channel[i].ChannelId = ASCIIEncoding.ASCII.GetString(b1).Trim();
                }

                // Discharge limits arrive as four two-byte values starting at payload offset 4.
                bRd = EdrUsb.ReadCmd(0x4D, 0x00, 0x09, 0x08);
                newInfo.DisPowMax = (ushort)((bRd[4] << 8) | bRd[5]);
                newInfo.DisPowMin = (ushort)((bRd[6] << 8) | bRd[7]);

                newInfo.DisEndVolMax = (ushort)((bRd[8] << 8) | bRd[9]);
                newInfo.DisEndVolMin = (ushort)((bRd[10] << 8) | bRd[11]);
                // The lower end-voltage limit is raised to at least 110, so a reported 100 becomes
                // 110.
                if (newInfo.DisEndVolMin < 110)
                    newInfo.DisEndVolMin = 110;

                // Time left for each channel sits at a four-byte stride, and only the first two
                // bytes of each group are used.
                bRd = EdrUsb.ReadCmd(0x57, 0x01, 0x24, 0x10);
                newInfo.Channel[0].TimeLeft = (ushort)((bRd[4] << 8) | bRd[5]);
                newInfo.Channel[1].TimeLeft = (ushort)((bRd[8] << 8) | bRd[9]);
                newInfo.Channel[2].TimeLeft = (ushort)((bRd[12] << 8) | bRd[13]);
                newInfo.Channel[3].TimeLeft = (ushort)((bRd[16] << 8) | bRd[17]);

                // Always four channels, whatever MaxChannel says; each read below refers to the
                // channel SetChannel has just selected.
                for (i = 0; i < 4; i++)
                {
                    SetChannel(i);

                    bRd = EdrUsb.ReadCmd(0x4E, 0x00, 0x0B, 0x09);
                    newInfo.Channel[i].Vmc = bRd[4];
                    // Vmc is the same byte that IsBmsRecordingNow tests for bit 0x80.
                    newInfo.Channel[i].Vmt = bRd[6];

                    bRd = EdrUsb.ReadCmd(0x4E, 0x00, 0x16, 0x02);
                    newInfo.Channel[i].BmsStat = bRd[4];

                    bRd = EdrUsb.ReadCmd(0x4E, 0x00, 0x06, 0x09);
                    newInfo.Channel[i].DisPow = bRd[4];
                    newInfo.Channel[i].DisEndVol = bRd[6];

                    // Only a channel whose Vmt byte is 0x01 has its battery read. The inner try
                    // turns a failed battery read into "no battery" instead of failing the whole
                    // adapter.
                    if (newInfo.Channel[i].Vmt == 0x01)
                    {
                        try
                        {
                            bRd = EdrUsb.ReadCmd(0x81, 0x00, 0x14, 0x01);
                            byte cellType = bRd[4];

                            // Clearing Vmt and vcells makes later code treat the channel as empty.
                            if (cellType < 1) // 0x00 is NOT_BATT
                            {
                                newInfo.Channel[i].Vmt = 0x00;
                                newInfo.Channel[i].Battery.vcells = null;
                            }
                            else
                            {
                                bRd = EdrUsb.ReadCmd(0x81, 0x00, 0x13, 0x04); //ID && SEND_CONT _ID
                                // Any change of battery type or serial from what the reused object
                                // held drops the old voltages, so readings from two batteries are
                                // not mixed.
                                if (newInfo.Channel[i].Battery.Pid != cellType)
                                    newInfo.Channel[i].Battery.vcells = null;
                                if (newInfo.Channel[i].Battery.Serial[0] != bRd[4])
                                    newInfo.Channel[i].Battery.vcells = null;
                                if (newInfo.Channel[i].Battery.Serial[1] != bRd[5])
                                    newInfo.Channel[i].Battery.vcells = null;
                                if (newInfo.Channel[i].Battery.Serial[2] != bRd[6])
                                    newInfo.Channel[i].Battery.vcells = null;
                                if (newInfo.Channel[i].Battery.Serial[3] != bRd[7])
                                    newInfo.Channel[i].Battery.vcells = null;

                                newInfo.Channel[i].Battery.Pid = cellType;

                                newInfo.Channel[i].Battery.Serial[0] = bRd[4]; 
                                newInfo.Channel[i].Battery.Serial[1] = bRd[5]; 
                                newInfo.Channel[i].Battery.Serial[2] = bRd[6]; 
                                newInfo.Channel[i].Battery.Serial[3] = bRd[7]; 

                                bRd = EdrUsb.ReadCmd(0x81, 0x00, 0x07, 0x01); //165~172
                                newInfo.Channel[i].Battery.Rcap = bRd[4];

                                // The pack count comes from the configured battery settings.
                                // vcells is rebuilt when it is absent or when that count has
                                // changed; otherwise its earlier values stay and only one pack is
                                // refreshed.
                                int cellpack = newInfo.Channel[i].Battery.nPackConf(UserConfig.BatteryConfigs);

                                if(newInfo.Channel[i].Battery.vcells == null)
                                    newInfo.Channel[i].Battery.vcells = new CellVoltages(cellpack);
                                if (cellpack != newInfo.Channel[i].Battery.vcells.nPack)
                                    newInfo.Channel[i].Battery.vcells = new CellVoltages(cellpack);

                                if (newInfo.Channel[i].Battery.vcells.nPack == 1)
                                {
                                    ReadCellsSingle(newInfo.Channel[i].Battery.vcells);
                                }
                                else
                                {
                                    ReadCellsMulti(newInfo.Channel[i].Battery.vcells);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // A negative CommandResut is rethrown to the outer handler; any other
                            // failure leaves the channel marked as having no battery.
                            if (EdrUsb.CommandResut < 0) throw e;
                            newInfo.Channel[i].Vmt = 0x00;
                            newInfo.Channel[i].Battery.vcells = null;
                        }
                    }
                }

                adpi = newInfo;
                
                return _AdpDetect.found;
            }
            catch (Exception e)
            {
                // While no adapter has been listed, the exception reaches the caller; after that,
                // a failure ends probing with fail. EdrUsb is closed in either case, even when
                // Open threw.
                if (curList.Count == 0)
                    throw e;
                return _AdpDetect.fail;
            }
            finally
            {
                EdrUsb.Close();
            }
        }

        /// <summary>
        /// Copies the configured retry counts onto the shared device object and keeps UsbMaxIndex
        /// at 1 or more.
        /// </summary>
        public Adapters(BmsConfig bc, EnduraUsb dev)
        {
            if (bc.Adapter.MaxIndex < 1) UsbMaxIndex = 1; else UsbMaxIndex = bc.Adapter.MaxIndex;

            EdrUsb = dev;
            EdrUsb.RdRetry = bc.Adapter.LowRdRetry;
            EdrUsb.WrRetry = bc.Adapter.LowWrRetry;
            EdrUsb.CmdRdRetry = bc.Adapter.CmdRdRetry;
            EdrUsb.CmdWrRetry = bc.Adapter.CmdWrRetry;

            UserConfig = bc;

            DisGraph = null;
        }

        public int Count { get { return curList.Count; } }

        public void Clear() { curList.Clear(); }

        public AdapterInfo this[int i]
        {
            get 
            {
                return curList[i];
            }
        }

        /// <summary>
        /// Uses AdapterInfo's default comparison; after sorting, every list position used by the
        /// other methods refers to the new order.
        /// </summary>
        public void Sort() { curList.Sort(); }

        /// <summary>
        /// Maps a position in curList to the USB index that adapter was read from, or -1 when
        /// listIndex is not below Count.
        /// </summary>
        public int uIndex(int listIndex)
        {
            int index = -1;
            if (curList.Count > listIndex)
                index = curList[listIndex].uIndex;

            return index;
        }

        /// <summary>
        /// Rebuilds curList by probing USB indices in order. An unknown index is skipped, and a
        /// duplicate or fail stops the pass. After a duplicate the method waits DupWait
        /// milliseconds and starts over, up to DupRetry extra passes; if the last pass still ends
        /// on duplicate, BmsException is thrown. A fail keeps the adapters listed so far.
        /// </summary>
        public void Detect()
        {
            // Starts at duplicate, so the method throws if the loop runs no pass at all.
            _AdpDetect res=_AdpDetect.duplicate;
            AdapterInfo info=null;

            for (int j = 0; j < (UserConfig.Adapter.DupRetry + 1); j++)
            {
                // A retry keeps the list from before the first try, not the aborted one.
                if (j == 0) lastList = curList;
                curList = new List<AdapterInfo>(UsbMaxIndex);
                for (int i = 0; i < UsbMaxIndex; i++)
                {
                    res = SysInfoRead(i, true, out info);

                    if (res == _AdpDetect.unknown) continue;
                    if (res == _AdpDetect.duplicate || res == _AdpDetect.fail) break;
                    if (info != null)
                    {
                        // Each listed adapter gets its condition updated and its saved setting
                        // attached by model name and serial. Its ViewID is the setting's Id, the
                        // name and the serial, separated by four spaces.
                        info.ConditionUpdate(UserConfig.CellBalance);
                        string idnum = info.SerialStr();
                        AdapterSetting adapCfgSaved = UserConfig.AttachAdapterSetting(info.ModelName, idnum);
                        info.ViewID = string.Format("{0}    {1}    {2}", adapCfgSaved.Id, info.ModelName, idnum);
                        curList.Add(info);
                    }
                }
                // found and unknown both end the retries.
                if (res != _AdpDetect.duplicate) break;
                System.Threading.Thread.Sleep(UserConfig.Adapter.DupWait);
            }
            if (res == _AdpDetect.duplicate)
            {
                throw new BmsException(Properties.Resources.ErrCommRetryOver);
            }
        }

        /// <summary>
        /// Rereads one adapter in place without the duplicate check. Setting lastList to curList
        /// lets SysInfoRead reuse the listed object and so keep its cell history. Any result other
        /// than found, or a Pid or serial that differs from the listed one, throws BmsException
        /// with ErrConnectionChanged before the assignment at the end.
        /// </summary>
        public void SysInfoUpdate(int listIndex)
        {
            string errMsg = Properties.Resources.ErrConnectionChanged;
            AdapterInfo info = null;

            lastList = curList;

            if (SysInfoRead(uIndex(listIndex), false, out info) != _AdpDetect.found)
            {
                throw new BmsException(errMsg);
            }
            if (info == null)
            {
                throw new BmsException(errMsg);
            }

            AdapterInfo curInfo = curList[listIndex];
            if (curInfo.Pid != info.Pid)
            {
                throw new BmsException(errMsg);
            }
            if (curInfo.Serial[0] != info.Serial[0])
            {
                throw new BmsException(errMsg);
            }
            if (curInfo.Serial[1] != info.Serial[1])
            {
                throw new BmsException(errMsg);
            }
            if (curInfo.Serial[2] != info.Serial[2])
            {
                throw new BmsException(errMsg);
            }
            if (curInfo.Serial[3] != info.Serial[3])
            {
                throw new BmsException(errMsg);
            }

            info.ConditionUpdate(UserConfig.CellBalance);

            string idnum = info.SerialStr();
            AdapterSetting adapCfgSaved = UserConfig.AttachAdapterSetting(info.ModelName, idnum);
            info.ViewID = string.Format("{0}    {1}    {2}", adapCfgSaved.Id, info.ModelName, idnum);

            curList[listIndex] = info;
        }

        /// <summary>
        /// Reads the full battery record of one channel into the Battery object already in curList,
        /// overwriting its fields; it does nothing unless the channel's Vmt is 0x01. Battery reads
        /// use command 0x81, with the address as third argument and the byte count as fourth.
        /// </summary>
        public void BatteryInfoUpdate(int listIndex, int ch)
        {
            if (curList[listIndex].Channel[ch].Vmt != 0x01) return;

            try
            {
                EdrUsb.Open(uIndex(listIndex));

                ValnorixDigitalInfo dInfo = curList[listIndex].Channel[ch].Battery;

                SetChannel(ch);

                byte[] bRd = EdrUsb.ReadCmd(0x81, 0x00, 0x14, 0x01);
                dInfo.Pid = bRd[4];

                bRd = EdrUsb.ReadCmd(0x81, 0x00, 0x13, 0x04);
                dInfo.Serial[0] = bRd[4];
                dInfo.Serial[1] = bRd[5];
                dInfo.Serial[2] = bRd[6];
                dInfo.Serial[3] = bRd[7];

                bRd = EdrUsb.ReadCmd(0x81, 0x00, 0x10, 0x02); //95~132
                dInfo.Cyc = (ushort)((bRd[4] << 8) | bRd[5]);

                bRd = EdrUsb.ReadCmd(0x81, 0x00, 0x07, 0x01); //165~172
                dInfo.Rcap = bRd[4];

                bRd = EdrUsb.ReadCmd(0x81, 0x00, 0x2A, 0x02); //172~204
                dInfo.Ffcdate.date = (ushort)((bRd[4] << 8) | bRd[5]);

                bRd = EdrUsb.ReadCmd(0x81, 0x00, 0x15, 0x01); //204~212
                dInfo.Version = bRd[4];

                bRd = EdrUsb.ReadCmd(0x81, 0x00, 0x12, 0x04); //213~244
                dInfo.Lot[0] = bRd[4];
                dInfo.Lot[1] = bRd[5];
                dInfo.Lot[2] = bRd[6];
                dInfo.Lot[3] = bRd[7];

                bRd = EdrUsb.ReadCmd(0x81, 0x00, 0x2B, 0x05); //245~283
                dInfo.UserID[0] = bRd[4];
                dInfo.UserID[1] = bRd[5];
                dInfo.UserID[2] = bRd[6];
                dInfo.UserID[3] = bRd[7];
                dInfo.UserID[4] = bRd[8];

                bRd = EdrUsb.ReadCmd(0x81, 0x00, 0x11, 0x01); //E2P 0x11 NominalCap
                dInfo.NominalCap = bRd[4];

                bRd = EdrUsb.ReadCmd(0x81, 0x00, 0x16, 0x01); //E2P 0x16 InitialCap
                dInfo.InitialCap = bRd[4];

                // Three discharge records at consecutive addresses 0x1D-0x1F, each five bytes:
                // date, load, time and temperature.
                for (int i = 0; i < 3; i++)
                {
                    byte rdAddr = (byte)(0x1D + i);

                    bRd = EdrUsb.ReadCmd(0x81, 0x00, rdAddr, 0x05); //E2P 0x1d~0x1f
                    dInfo.DisRec[i].idate.date = (ushort)((bRd[4] << 8) | bRd[5]);
                    dInfo.DisRec[i].load = bRd[6];
                    dInfo.DisRec[i].time = bRd[7];
                    dInfo.DisRec[i].itemp.temp = bRd[8];
                }

                // Three charge records at 0x20-0x22 in the same layout, with current in place of
                // load.
                for (int i = 0; i < 3; i++)
                {
                    byte rdAddr = (byte)(0x20 + i);

                    bRd = EdrUsb.ReadCmd(0x81, 0x00, rdAddr, 0x05); //E2P 0x20~0x22
                    dInfo.ChgRec[i].idate.date = (ushort)((bRd[4] << 8) | bRd[5]);
                    dInfo.ChgRec[i].cur = bRd[6];
                    dInfo.ChgRec[i].time = bRd[7];
                    dInfo.ChgRec[i].itemp.temp = bRd[8];
                }

                bRd = EdrUsb.ReadCmd(0x81, 0x00, 0x23, 0x03); //35
                dInfo.MinVolCnt.idate.date = (ushort)((bRd[4] << 8) | bRd[5]);
                dInfo.MinVolCnt.count = bRd[6];

                bRd = EdrUsb.ReadCmd(0x81, 0x00, 0x24, 0x03); //36
                dInfo.MinVol.idate.date = (ushort)((bRd[4] << 8) | bRd[5]);
                dInfo.MinVol.vol = bRd[6];

                bRd = EdrUsb.ReadCmd(0x81, 0x00, 0x1C, 0x02); //28
                dInfo.HiLoadCnt = (ushort)((bRd[4] << 8) | bRd[5]);


                bRd = EdrUsb.ReadCmd(0x81, 0x00, 0x25, 0x05); //37
                dInfo.HiLoadRec.idate.date = (ushort)((bRd[4] << 8) | bRd[5]);
                dInfo.HiLoadRec.vol = bRd[6];
                dInfo.HiLoadRec.cur = bRd[7];
                dInfo.HiLoadRec.itemp.temp = bRd[8];


                bRd = EdrUsb.ReadCmd(0x81, 0x00, 0x26, 0x03); //38
                dInfo.LoTemp.idate.date = (ushort)((bRd[4] << 8) | bRd[5]);
                dInfo.LoTemp.itemp.temp = bRd[6];

                bRd = EdrUsb.ReadCmd(0x81, 0x00, 0x27, 0x03); //39
                dInfo.HiTemp.idate.date = (ushort)((bRd[4] << 8) | bRd[5]);
                dInfo.HiTemp.itemp.temp = bRd[6];
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                EdrUsb.Close();
            }
        }

        /// <summary>
        /// Reads the recorded graph of one channel into a new DisGraph and reports progress to
        /// UpdateProgres when one is given. It returns without reading unless the adapter's Disbox
        /// is 0x01 and the channel reports a graph. A 26-byte header gives the serial, interval,
        /// bytes per record, scales and record count; the records follow from address 0x8e.
        /// </summary>
        public void GraphInfoUpdate(int listIndex, int ch, frmProgress UpdateProgres)
        {
            if (curList[listIndex].Disbox != 0x01) return;
            if (!curList[listIndex].Channel[ch].IsGraphExist()) return;
            try
            {
                EdrUsb.Open(uIndex(listIndex));
                SetChannel(ch);

                byte[] bRd = EdrUsb.ReadCmd(0x22, 0x00, 0x00, 0x1A);

                // Header layout: serial at 4-7, interval at 17, bytes per record at 19, voltage
                // scale at 20-21, current scale at 22-23 and record count at 24-25.
                ushort recCount = (ushort)((bRd[24] << 8) | bRd[25]);
                ushort recCur = (ushort)((bRd[22] << 8) | bRd[23]);
                ushort recVol = (ushort)((bRd[20] << 8) | bRd[21]);
                byte onePoint = bRd[19];
                int lastProgress = 0;

                DisGraph = new GraphInfo(recCount);
                DisGraph.interval = bRd[17];
                DisGraph.Serial[0] = bRd[4];
                DisGraph.Serial[1] = bRd[5];
                DisGraph.Serial[2] = bRd[6];
                DisGraph.Serial[3] = bRd[7];

                if (recCount > 0)
                {

                    int arOfs = 0;
                    // Each read fetches as many whole records as fit in 60 bytes: at 4 bytes per
                    // record that is 15 records, or 60 bytes.
                    byte oneless = (byte)(60 / onePoint);
                    byte count = (byte)(oneless * onePoint);
                    ushort address = 0x8e;

                    double capacity = 0.0;
                    double load = 0.0;
                    int scount = recCount;

                    while (recCount > 0)
                    {
                        // The last chunk shrinks to the records left: 7 remaining records at 4
                        // bytes each read 28 bytes.
                        if (recCount < oneless)
                        {
                            oneless = (byte)recCount;
                            count = (byte)(oneless * onePoint);
                        }
                        // The high byte of the address goes in the first address argument and the
                        // low byte in the second; 0x8e + 60 = 0xca is sent as 0x00 and 0xca.
                        byte addL = (byte)(address >> 8);
                        byte addH = (byte)(address & 0xff);
                        bRd = EdrUsb.ReadCmd(0x22, addL, addH, count);

                        for (int p = 0; p < count; p += onePoint)
                        {
                            // Record layout: byte 0 is multiplied by 19531. A 12-bit current is
                            // built from byte 1 and the high nibble of byte 2, and a 12-bit
                            // voltage from the low nibble of byte 2 and byte 3; each raw value is
                            // then multiplied by its header scale. With bytes 1 to 3 being 0x12
                            // 0x34 0x56, the raw current is 0x123 = 291 and the raw voltage is
                            // 0x456 = 1110.
                            int ana = 19531 * bRd[4 + p];
                            int tcur = ((bRd[5 + p] * 16) + (bRd[6 + p] >> 4)) * recCur;
                            int tvol = (((bRd[6 + p] & 0x0f) * 256) + bRd[7 + p]) * recVol;

                            DisGraph.gRec.ana[arOfs] = ana;
                            DisGraph.gRec.cur[arOfs] = tcur;
                            DisGraph.gRec.vol[arOfs] = tvol;
                            arOfs++;

                            double cur = (double)tcur / 1000000.0;
                            double vol = (double)tvol / 1000000.0;
                            // Both scaled values are divided by 1,000,000 and multiplied together.
                            // load sums these products, and capacity sums each product divided by
                            // 3600 / interval in integer arithmetic, which is 360 for an interval
                            // of 10.
                            double amp = cur * vol;

                            load = load + amp;
                            capacity = capacity + (amp / (3600 / DisGraph.interval));
                        }

                        recCount -= oneless;
                        address += count;

                        if (UpdateProgres != null)
                        {
                            // Percentage of records processed: after 15 of 40 records it is 37.
                            lastProgress = ((scount - recCount) * 100) / scount;
                            UpdateProgres.ValueUpdate(lastProgress);
                        }
                    }
                    // load becomes the mean over DisGraph.rec_count, and capacity is scaled by ten
                    // and truncated to int.
                    DisGraph.load = load / DisGraph.rec_count;
                    capacity = capacity * 10.0;
                    DisGraph.capacity = (int)capacity;
                }
                
                // Makes progress end at 100, also when there were no records.
                if((UpdateProgres != null) && (lastProgress<100))
                    UpdateProgres.ValueUpdate(100);

                // For the serial bytes 0x42 0x00 0x00 0x00, the date and Pid are zeroed and
                // nothing more is read. Any other serial has its date, Pid, Version and initialCap
                // read from addresses 0x7a and 0x39-0x3b.
                if ((DisGraph.Serial[0] == 0x42) && (DisGraph.Serial[1] == 0x00) && (DisGraph.Serial[2] == 0x00) && (DisGraph.Serial[3] == 0x00))
                {
                    DisGraph.ffcdate.date = 0x0;
                    DisGraph.Pid = 0x00;
                }
                else
                {
                    bRd = EdrUsb.ReadCmd(0x22, 0x00, 0x7a, 0x02);
                    DisGraph.ffcdate.date = (ushort)((bRd[4] << 8) | bRd[5]);
                    bRd = EdrUsb.ReadCmd(0x22, 0x00, 0x39, 0x01);
                    DisGraph.Pid = bRd[4];
                    bRd = EdrUsb.ReadCmd(0x22, 0x00, 0x3a, 0x01);
                    DisGraph.Version = bRd[4];
                    bRd = EdrUsb.ReadCmd(0x22, 0x00, 0x3b, 0x01);
                    DisGraph.initialCap = bRd[4];
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                EdrUsb.Close();
            }
        }

        /// <summary>
        /// True when bit 0x80 of the first byte at 0x4e/0x0B is set for the channel. Exceptions are
        /// not caught here; only the device close is guaranteed.
        /// </summary>
        public bool IsBmsRecordingNow(int listIndex, int ch)
        {
            bool ret = false;

            try
            {
                EdrUsb.Open(uIndex(listIndex));
                SetChannel(ch);
                byte[] bRd = EdrUsb.ReadCmd(0x4e, 0x00, 0x0B, 0x09);
                byte k = bRd[4];

                if ((k & 0x80) != 0)
                    ret = true;
            }
            finally
            {
                EdrUsb.Close();
            }
            
            return ret;
        }

        /// <summary>
        /// Writes 0 and 1 to command 0x4E, address 0x0A, on the selected channel;
        /// BmsRecordingCancel writes 0 and 5 to the same place.
        /// </summary>
        public void BmsRecordingStart(int listIndex, int ch)
        {
            try
            {
                EdrUsb.Open(uIndex(listIndex));
                SetChannel(ch);
                byte[] bWr = new byte[2];
                bWr[0] = 0; bWr[1] = 1;

                EdrUsb.WriteCmd(0x4E, 0x00, 0x0A, bWr);
            }
            finally
            {
                EdrUsb.Close();
            }

        }

        public void BmsRecordingCancel(int listIndex, int ch)
        {
            try
            {
                EdrUsb.Open(uIndex(listIndex));
                SetChannel(ch);
                byte[] bWr = new byte[2];
                bWr[0] = 0; bWr[1] = 5;

                EdrUsb.WriteCmd(0x4E, 0x00, 0x0A, bWr);
            }
            finally
            {
                EdrUsb.Close();
            }
        }

        /// <summary>
        /// Rereads the identity block and throws BmsException with ErrConnectionChanged when the
        /// Pid or any serial byte differs from the listed adapter; it returns normally on a match.
        /// </summary>
        public void IsCurrentAdapter(int listIndex)
        {
            string errMsg = Properties.Resources.ErrConnectionChanged;

            try
            {
                AdapterInfo adap = curList[listIndex];
                EdrUsb.Open(uIndex(listIndex));
                byte[] bRd = EdrUsb.ReadCmd(0x40, 0x00, 0x00, 0x3f);
                if (adap.Pid != bRd[4])
                {
                    throw new BmsException(errMsg);
                }
                if (adap.Serial[0] != bRd[18])
                {
                    throw new BmsException(errMsg);
                }
                if (adap.Serial[1] != bRd[19])
                {
                    throw new BmsException(errMsg);
                }
                if (adap.Serial[2] != bRd[20])
                {
                    throw new BmsException(errMsg);
                }
                if (adap.Serial[3] != bRd[21])
                {
                    throw new BmsException(errMsg);
                }
            }
            finally
            {
                EdrUsb.Close();
            }
        }

        /// <summary>
        /// Same check for the battery on one channel, using the type and serial reads that
        /// SysInfoRead and BatteryInfoUpdate use.
        /// </summary>
        public void IsCurrentBattery(int listIndex, int ch)
        {
            string errMsg = Properties.Resources.ErrConnectionChanged;

            try
            {
                ValnorixDigitalInfo bi = curList[listIndex].Channel[ch].Battery;
                EdrUsb.Open(uIndex(listIndex));
                SetChannel(ch);

                byte[] bRd = EdrUsb.ReadCmd(0x81, 0x00, 0x14, 0x01);

                if (bi.Pid != bRd[4])
                {
                    throw new BmsException(errMsg);
                }

                bRd = EdrUsb.ReadCmd(0x81, 0x00, 0x13, 0x04);
                if (bi.Serial[0] != bRd[4])
                {
                    throw new BmsException(errMsg);
                }
                if (bi.Serial[1] != bRd[5])
                {
                    throw new BmsException(errMsg);
                }
                if (bi.Serial[2] != bRd[6])
                {
                    throw new BmsException(errMsg);
                }
                if (bi.Serial[3] != bRd[7])
                {
                    throw new BmsException(errMsg);
                }
            }
            finally
            {
                EdrUsb.Close();
            }
        }

        /// <summary>
        /// Writes one channel id per array element, with element i going to channel i. Each id is
        /// encoded as ASCII (other characters become '?') and cut or zero-padded to the eight bytes
        /// SysInfoRead reads back, so "CH1" is sent as 43 48 31 followed by five zeros.
        /// </summary>
        public void VmChannelIdSetting(int listIndex, string[] id)
        {
            try
            {
                EdrUsb.Open(uIndex(listIndex));

                for (int i = 0; i < id.Length; i++)
                {                    
                    SetChannel(i);

                    byte[] b1 = ASCIIEncoding.ASCII.GetBytes(id[i]);
                    byte[] b2 = new byte[8];
                    for (int k = 0; k < b2.Length; k++)
                    {
                        if (k < b1.Length)
                            b2[k] = b1[k];
                        else
                            b2[k] = 0;
                    }

                    EdrUsb.WriteCmd(0x4e, 0x00, 0x00, b2);
                }
            }
            finally
            {
                EdrUsb.Close();
            }
        }

         /// <summary>
         /// Writes pow[i] to address 0x01 and vol[i] to 0x02 on each of the four channels, each as
         /// the bytes 0 and the value, so both arrays need at least four entries. One buffer is
         /// reused, since only its second byte changes.
         /// </summary>
         public void VmDischgSetting(int listIndex, byte[] pow, byte[] vol)
        {
            try
            {
                EdrUsb.Open(uIndex(listIndex));

                byte[] b2 = new byte[2];
                b2[0] = 0;
                for (int i = 0; i < 4; i++)
                {
                    SetChannel(i);
                    b2[1] = pow[i];

                    EdrUsb.WriteCmd(0x4e, 0x00, 0x01, b2);

                    b2[1] = vol[i];
                    EdrUsb.WriteCmd(0x4e, 0x00, 0x02, b2);
                }
            }
            finally
            {
                EdrUsb.Close();
            }
        }

        /// <summary>
        /// Applies the same limits to every listed adapter whose Disbox is 1, with one open and
        /// close per adapter.
        /// </summary>
        public void VmDischgSetting(byte[] pow, byte[] vol)
        {
            for(int i=0; i<(curList.Count); i++)
            {
                if (curList[i].Disbox == 1)
                {
                    VmDischgSetting(i, pow, vol);
                }
            }
        }

        /// <summary>
        /// Writes a five-byte user id, cut or zero-padded, to battery address 0x2B with command
        /// 0x80; BatteryInfoUpdate reads the same five bytes into UserID with 0x81.
        /// </summary>
        public void UserIdSetting(int listIndex, int ch, string id)
        {
            try
            {
                EdrUsb.Open(uIndex(listIndex));
                SetChannel(ch);

                byte[] b1 = ASCIIEncoding.ASCII.GetBytes(id);
                byte[] b2 = new byte[5];
                for (int k = 0; k < b2.Length; k++)
                {
                    if (k < b1.Length)
                        b2[k] = b1[k];
                    else
                        b2[k] = 0;
                }

                EdrUsb.WriteCmd(0x80, 0x00, 0x2B, b2);
            }
            finally
            {
                EdrUsb.Close();
            }
        }        
    }

}
