/*
 * Holds the live state read from adapters. Each AdapterInfo carries four ChannelInfo slots, and
 * each channel holds a battery record whose CellVoltages tracks per-pack cell readings, plus
 * optional graph data. Calling AdapterInfo.ConditionUpdate evaluates cell-balance alerts, passing
 * down through ChannelInfo.ConditionUpdate to CellVoltages.ConditionUpdate. A previous snapshot
 * can be supplied so that alert counters carry over, but only when it describes the same battery.
 * Static helpers build and split host-plus-channel keys, and GraphInfo.Compare tells whether a
 * freshly read graph matches a cached one.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace BMS_B7
{
    /// <summary>
    /// Both constructors allocate four ChannelInfo slots, whatever MaxChannel later says.
    /// </summary>
    public class AdapterInfo : ProductInfo, IComparable<AdapterInfo>
    {
        public int uIndex;		//USB HIDの場合のArrayIDが入る
        public string hostName;	//Network経由の場合のホスト名
        public string Name;
        public string ViewID;	//View順
        public UInt16 MaxChannel;	//取得AdapterのChannel数
        public UInt16 DisPowMax;		//CH最大3桁
        public UInt16 DisPowMin;		//CH最小3桁
        public UInt16 DisEndVolMax;	//最大2.5DP
        public UInt16 DisEndVolMin;	//最小2.5DP
        public ChannelInfo[] Channel;

        public AdapterInfo(int uindex)
        {
            uIndex = uindex;
            hostName = "";
            ViewID = "";
            MaxChannel = 0;
            DisPowMax = 0;
            DisPowMin = 0;
            DisEndVolMax = 0;
            DisEndVolMin = 0;
            Channel = new ChannelInfo[4];
            Channel[0] = new ChannelInfo();
            Channel[1] = new ChannelInfo();
            Channel[2] = new ChannelInfo();
            Channel[3] = new ChannelInfo();
        }

        public AdapterInfo(string hname)
        {
            uIndex = -1;
            hostName = hname;
            ViewID = "";
            MaxChannel = 0;
            DisPowMax = 0;
            DisPowMin = 0;
            DisEndVolMax = 0;
            DisEndVolMin = 0;
            Channel = new ChannelInfo[4];
            Channel[0] = new ChannelInfo();
            Channel[1] = new ChannelInfo();
            Channel[2] = new ChannelInfo();
            Channel[3] = new ChannelInfo();
        }

        public string keyString()
        {
            return hostName;
        }
        /// <summary>
        /// Joins host and channel with a tab, so host "abc" and ch 2 give "abc", a tab, then "2";
        /// the two static helpers below split that back.
        /// </summary>
        public string keyString(Int32 ch)
        {
            return String.Format("{0}\t{1}", hostName, ch);
        }
        /// <summary>
        /// Returns the text before the first tab, or the whole string when it has none;
        /// "abc&lt;tab&gt;2" gives "abc".
        /// </summary>
        public static string keyString2hostName(string keyStr)
        {
            string[] str = keyStr.Split(new char[] { '\t' });
            return str[0];
        }
        /// <summary>
        /// A key with no tab yields channel 0. Otherwise the second field goes through
        /// Convert.ToInt32, which throws FormatException on non-numeric text; "abc&lt;tab&gt;2"
        /// gives 2.
        /// </summary>
        public static int keyString2Channel(string keyStr)
        {
            string[] str = keyStr.Split(new char[] { '\t' });
            if(str.Length<2)
            {
                return 0;
            }
            return Convert.ToInt32(str[1]);
        }
        /// <summary>
        /// Orders by ViewID, then by the first channel's ChannelId, using culture-sensitive string
        /// comparison; a null other throws rather than sorting first.
        /// </summary>
        public int CompareTo(AdapterInfo other)
        {
            if(other == null)
            {
                throw (new ArgumentNullException());
            }
            int e = ViewID.CompareTo(other.ViewID);
            if (e == 0)
            {
                e = Channel[0].ChannelId.CompareTo(other.Channel[0].ChannelId);
            }
            return e;
        }
        /// <summary>
        /// ai is an earlier snapshot of this adapter. Its channels are paired index by index only
        /// when both arrays have the same length. Otherwise, or when ai is null, each channel is
        /// updated with only the counters it already holds.
        /// </summary>
        public void ConditionUpdate(CellBalanceCondition cellCond, AdapterInfo ai=null)
        {
            ChannelInfo[] ci2 = null;

            if ((ai!=null)&&(Channel.Length==ai.Channel.Length))
            {
                ci2 = ai.Channel;
            }
            for (int i = 0; i < Channel.Length; i++)
            {
                if (ci2 != null)
                {
                    Channel[i].ConditionUpdate(cellCond, ci2[i]);
                }
                else
                {
                    Channel[i].ConditionUpdate(cellCond, null);
                }
            }
        }
    }

    /// <summary>
    /// Represents one adapter channel. Graph starts null, and Battery starts with no cell voltages,
    /// so ConditionUpdate does nothing until vcells is assigned.
    /// </summary>
    public class ChannelInfo
    {
        public UInt16 Disbox;
        public _VmcStat VmcStat;
        public bool IsBmsRec;
        public byte Vmt;
        public UInt16 TimeLeft;
        public byte BmsStat;
        public byte DisPow;
        public byte DisEndVol;
        public string ChannelId;
        public ValnorixDigitalInfo Battery;
        public GraphInfo Graph;
        public ChannelInfo()
        {
            Disbox = 0;
            VmcStat = _VmcStat.None;
            IsBmsRec = false;
            Vmt = 0;
            TimeLeft = 0;
            BmsStat = 0;
            DisPow = 0;
            DisEndVol = 0;
            ChannelId = "";
            Battery = new ValnorixDigitalInfo();
            Graph = null;
        }
        public bool IsBmsRecording()
        {
            return IsBmsRec;
        }
        /// <summary>
        /// Returns true only while BmsStat holds the charge or discharge code; every other value
        /// returns false.
        /// </summary>
        public bool IsGraphExist()
        {
            bool ret = false;
            if ((BmsStat == (byte)_BmsStat.Chg) || (BmsStat == (byte)_BmsStat.DisChg))
            {
                ret = true;
            }
            return ret;
        }
        public _VmcStat VmcStatus()
        {
            return VmcStat;
        }
        /// <summary>
        /// Maps VmcStat to a localized resource text. Wait, Charge and Discharge pick the BMS
        /// variant while IsBmsRec is set. ChargeLast reuses the plain charging text whether or not
        /// recording is on, and any other state, such as None, returns an empty string.
        /// </summary>
        public string StatusStr()
        {
            string ret = "";
            _VmcStat vs = VmcStatus();
            if (vs == _VmcStat.Wait)
            {
                if (IsBmsRecording())
                {
                    ret = Properties.Resources.ChStatusBmsWaiting;
                }
                else
                {
                    ret = Properties.Resources.ChStatusWaiting;
                }
            }
            else if (vs == _VmcStat.Charge)
            {
                if (IsBmsRecording())
                {
                    ret = Properties.Resources.ChStatusBmsCharging;
                }
                else
                {
                    ret = Properties.Resources.ChStatusCharging;
                }
            }
            else if (vs == _VmcStat.Discharge)
            {
                if (IsBmsRecording())
                {
                    ret = Properties.Resources.ChStatusBmsDischarging;
                }
                else
                {
                    ret = Properties.Resources.ChStatusDischarging;
                }
            }
            else if(vs == _VmcStat.ChargeLast)
            {
                ret = Properties.Resources.ChStatusCharging;
            }
            else if (vs == _VmcStat.Complite)
            {
                ret = Properties.Resources.ChStatusComplete;
            }
            return ret;
        }
        /// <summary>
        /// The battery counts as digital only when the Vmt byte equals the VmtIbat battery type
        /// code.
        /// </summary>
        public bool BatteryIsDigital()
        {
            bool ret = false;
            if (Vmt == (byte)BtType.VmtIbat)
            {
                ret = true;
            }
            return ret;
        }
        public void ConditionUpdate(CellBalanceCondition cellCond,ChannelInfo ci=null)
        {
            CellVoltages cv2 = null;
            _VmcStat vs;

            // Without a cell-voltage table there is no balance data, so the channel is left
            // untouched.
            if (Battery.vcells == null)
            {
                return;
            }

            // The earlier channel's counters are reused only if it shows the same battery: cell
            // data present, the same Vmt, Pid and ModelName, and equal serial strings. A battery
            // swapped between reads therefore starts counting without the old history.
            if ((ci != null) && (ci.Battery.vcells != null) && (Vmt == ci.Vmt) && (Battery.Pid == ci.Battery.Pid)
                    && (Battery.ModelName == ci.Battery.ModelName))
            {
                string srnstr1 = Battery.SerialStr();
                string srnstr2 = ci.Battery.SerialStr();
                if (srnstr1 == srnstr2)
                {
                    cv2 = ci.Battery.vcells;
                }
            }

            vs = VmcStatus();
            Battery.vcells.ConditionUpdate(vs, cellCond, cv2);
        }
    }

    /// <summary>
    /// Readings for one pack of up to four cells, in the same units as the mV thresholds they are
    /// compared with. errCode 1 marks a charging alert, 2 marks a full-charge imbalance, and
    /// contCnt counts consecutive imbalanced charging updates.
    /// </summary>
    public class CellVol
    {
        public UInt16 v1;
        public UInt16 v2;
        public UInt16 v3;
        public UInt16 v4;
        public UInt16 vmin;
        public UInt16 vmax;
        public int errCode;
        public int contCnt;
        public CellVol()
        {
            v1 = 0;
            v2 = 0;
            v3 = 0;
            v4 = 0;
            vmin = 0;
            vmax = 0;
            errCode = 0;
            contCnt = 0;
        }
        public void MaxMin()
        {
            // Unused cells left at 0 are passed over for vmin. For example v1=4100, v2=4050,
            // v3=v4=0 gives vmax=4100 and vmin=4050.
            vmax = v1;
            vmin = v1;
            if (vmax < v2) { vmax = v2; }
            if (vmax < v3) { vmax = v3; }
            if (vmax < v4) { vmax = v4; }

            if (v2 != 0 && vmin > v2) { vmin = v2; }
            if (v3 != 0 && vmin > v3) { vmin = v3; }
            if (v4 != 0 && vmin > v4) { vmin = v4; }
        }
        /// <summary>
        /// vmax and vmin must already have been set by MaxMin. The UInt16 values are promoted to
        /// int before subtracting, so the spread cannot wrap; for example, 4100 and 3550 give 550,
        /// which meets a threshold of 500.
        /// </summary>
        public bool Balance(int threshold)
        {
            bool ret = false;
            if ((vmax - vmin) >= threshold)
            {
                ret = true;
            }
            return ret;
        }
        /// <summary>
        /// An imbalance only counts once the highest cell has reached ovMax; for example, vmax 3950
        /// with ovMax 4000 returns false whatever the spread.
        /// </summary>
        public bool Balance(int threshold, int ovMax)
        {
            if (vmax < ovMax)
            {
                return false;
            }
            return Balance(threshold);
        }
    }

    /// <summary>
    /// Holds one CellVol per pack. rSelect picks the single pack whose balance is judged, while
    /// resets and counter copies apply to every pack.
    /// </summary>
    public class CellVoltages
    {
        public Int32 rSelect;
        private CellVol[] cells;

        public CellVoltages(Int32 packNum)
        {
            rSelect = 0;
            cells = new CellVol[packNum];
            for (Int32 i = 0; i < packNum; i++)
            {
                cells[i] = new CellVol();
            }
        }
        public Int32 nPack
        {
            get
            {
                return cells.Length;
            }
        }
        /// <summary>
        /// An index at or past the end returns null instead of throwing; a negative index still
        /// throws from the array access.
        /// </summary>
        public CellVol this[Int32 i]
        {
            get
            {
                if (i >= cells.Length)
                {
                    return null;
                }
                return cells[i];
            }
        }

        /// <summary>
        /// Counters and codes are first copied from cv when it has the same pack count, then
        /// updated according to the channel state. An rSelect outside the table leaves everything
        /// unchanged.
        /// </summary>
        public void ConditionUpdate(_VmcStat vs, CellBalanceCondition cond, CellVoltages cv = null)
        {
            Int32 i;
            Int32 rs = rSelect;

            if (cells.Length <= rs)
            {
                return;
            }

            if (cv != null)
            {
                if (cells.Length == cv.cells.Length)
                {
                    for (i = 0; i < cells.Length; i++)
                    {
                        cells[i].contCnt = cv.cells[i].contCnt;
                        cells[i].errCode = cv.cells[i].errCode;
                    }
                }
            }

            // While charging, contCnt rises by one per imbalanced update, capped at cont, and
            // errCode becomes 1 once contCnt reaches cont. With cont 2, the first imbalanced
            // update sets contCnt to 1 with no error, and the second sets errCode 1. Any balanced
            // update clears both.
            if (vs == _VmcStat.Charge)
            {
                if (cells[rs].Balance(cond.Charging.dVol, cond.Charging.oVmaxVol))
                {
                    if (cells[rs].contCnt < cond.Charging.cont)
                    {
                        cells[rs].contCnt++;
                    }
                    if (cells[rs].contCnt >= cond.Charging.cont)
                    {
                        cells[rs].errCode = 1;
                    }
                }
                else
                {
                    cells[rs].contCnt = 0;
                    cells[rs].errCode = 0;
                }
            }
            else if (vs == _VmcStat.Complite)
            {
                // After charging completes, counting stops and charging alerts (code 1) are
                // cleared on every pack, while code 2 is kept. The selected pack is then re-judged
                // on spread alone against the full-charge threshold, with no ovMax condition.
                for (i = 0; i < cells.Length; i++)
                {
                    cells[i].contCnt = 0;
                    if (cells[i].errCode == 1)
                    {
                        cells[i].errCode = 0;
                    }
                }
                if (cells[rs].Balance(cond.Fullcharge.dVol))
                {
                    cells[rs].errCode = 2;
                }
                else
                {
                    cells[rs].errCode = 0;
                }
            }
            else
            {
                // Any other state clears all counters and codes.
                for (i = 0; i < cells.Length; i++)
                {
                    cells[i].contCnt = 0;
                    cells[i].errCode = 0;
                }
            }
        }

        // -1:error none
        public Int32 ConditionError()
        {
            // Returns the lowest pack index with a nonzero code, so when several packs are flagged
            // only the first is reported.
            Int32 ret = -1;
            for (Int32 i = 0; i < cells.Length; i++)
            {
                if (cells[i].errCode != 0)
                {
                    ret = i;
                    break;
                }
            }
            return ret;
        }
    }

    public class ValnorixDigitalInfo : ProductInfo
    {
        public bool readComplete;
        public byte Rcap;
        public CellVoltages vcells;
        public UInt16 Cyc;
        public byte[] Lot;
        public byte[] UserID;
        public ValnorixDate Ffcdate;
        public ValnorixDate Shipdate;
        public byte NominalCap;
        public byte InitialCap;
        public DisRecInfo[] DisRec;
        public ChgRecInfo[] ChgRec;
        public MinVolCntInfo MinVolCnt;
        public MinVolInfo MinVol;
        public UInt16 HiLoadCnt;
        public HiLoadRecInfo HiLoadRec;
        public TempInfo LoTemp;
        public TempInfo HiTemp;

        public ValnorixDigitalInfo()
        {
            readComplete = false;
            Cyc = 0;
            Rcap = 0;
            Ffcdate = new ValnorixDate();
            vcells = null;
            Lot = new byte[4];
            UserID = new byte[5];
            NominalCap = 0;
            InitialCap = 0;
            DisRec = new DisRecInfo[3];
            DisRec[0] = new DisRecInfo();
            DisRec[1] = new DisRecInfo();
            DisRec[2] = new DisRecInfo();
            ChgRec = new ChgRecInfo[3];
            ChgRec[0] = new ChgRecInfo();
            ChgRec[1] = new ChgRecInfo();
            ChgRec[2] = new ChgRecInfo();
            MinVolCnt = new MinVolCntInfo();
            MinVol = new MinVolInfo();
            HiLoadCnt = 0;
            HiLoadRec = new HiLoadRecInfo();
            LoTemp = new TempInfo();
            HiTemp = new TempInfo();
            Shipdate = new ValnorixDate();
        }

        /// <summary>
        /// Finds the first BatteryModel whose ProductID equals this Pid and returns its nCells;
        /// with no match, or an empty list, the result is 1.
        /// </summary>
        public int nPackConf(List<BatteryModel> ModelConf)
        {
            int n = 1;
            foreach (BatteryModel m in ModelConf)
            {
                if (m.ProductID == Pid)
                {
                    n = m.nCells;
                    break;
                }
            }
            return n;
        }

        /// <summary>
        /// Decodes the raw bytes as ASCII; bytes above 0x7F come back as '?'.
        /// </summary>
        public string LotStr()
        {
            return Encoding.ASCII.GetString(Lot);
        }

        public string UsreidStr()
        {
            return Encoding.ASCII.GetString(UserID);
        }
    }

    /// <summary>
    /// Holds three parallel sample arrays of the same length count, which Compare indexes together.
    /// </summary>
    public class GraphRecInfo
    {
        public int[] ana;
        public int[] vol;
        public int[] cur;
        public GraphRecInfo(UInt16 count)
        {
            ana = new int[count];
            vol = new int[count];
            cur = new int[count];
        }
    }

    public class GraphInfo : ProductInfo
    {
        public ValnorixDate ffcdate;
        public byte interval;
        public UInt16 rec_count;
        public double load;
        public int capacity;
        public byte initialCap;
        public GraphRecInfo gRec;
        public GraphInfo(UInt16 count)
        {
            ffcdate = new ValnorixDate();
            interval = 0;
            rec_count = count;
            load = 0.0;
            capacity = 0;
            initialCap = 0;
            gRec = new GraphRecInfo(count);
        }
        /// <summary>
        /// Returns 0 when the cache matches this graph and 1 at the first difference, checking
        /// header fields before samples; a null cache counts as different. Only the first recmax
        /// samples are compared, so recmax must not exceed the array length on either side.
        /// </summary>
        public int Compare(GraphInfo gCache, int recmax)
        {
            if (gCache == null)
            {
                return 1;
            }

            if (gCache.rec_count != rec_count)
            {
                return 1;
            }
            if (gCache.interval != interval)
            {
                return 1;
            }
            if (gCache.Serial[0] != Serial[0])
            {
                return 1;
            }
            if (gCache.Serial[1] != Serial[1])
            {
                return 1;
            }
            if (gCache.Serial[2] != Serial[2])
            {
                return 1;
            }
            if (gCache.Serial[3] != Serial[3])
            {
                return 1;
            }
            if (gCache.SerialString != SerialString)
            {
                return 1;
            }
            if (gCache.ffcdate.date != ffcdate.date)
            {
                return 1;
            }
            if (gCache.Pid != Pid)
            {
                return 1;
            }
            if (gCache.VersionH != VersionH)
            {
                return 1;
            }
            if (gCache.VersionL != VersionL)
            {
                return 1;
            }
            if (gCache.initialCap != initialCap)
            {
                return 1;
            }

            for (int i = 0; i < recmax; i++)
            {
                if (gCache.gRec.ana[i] != gRec.ana[i])
                {
                    return 1;
                }
                if (gCache.gRec.cur[i] != gRec.cur[i])
                {
                    return 1;
                }
                if (gCache.gRec.vol[i] != gRec.vol[i])
                {
                    return 1;
                }
            }

            return 0;
        }
    }

}
