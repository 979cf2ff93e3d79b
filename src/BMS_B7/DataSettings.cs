/*
 * Defines the application settings tree. BmsAppSetting owns one instance of each group: version
 * check, USB adapter, network adapter, auto-update, graph, cell balance and window size, and its
 * constructor creates all of them with defaults. Several groups have a Validate method that clamps
 * out-of-range fields in place and returns false when anything was changed, true otherwise. The
 * cell-balance thresholds here are the values CellVoltages.ConditionUpdate applies during charging
 * and after full charge.
 */
using System;
using System.Xml.Serialization;

namespace BMS_B7
{
    /*
     *  基となるクラス
     */
    public class SettingBase
    {
        public int cVer;	// ファイルのバージョン
        /// <summary>
        /// cVer stays 0 here; every subclass shown assigns its own value in its constructor.
        /// </summary>
        public SettingBase() { }
    }

    /*
     *  アプリケーション設定クラス
     */
    public class BmsAppSetting : SettingBase
    {
        public string Lang;
        public int ViewMax;
        public VersionCheck VerCheck;				// 最新版のバージョンチェック用設定
        public UsbAdapter usbAdapter;			// USBアダプタ固有の設定
        public NetAdapter netAdapter;			// ネットワークアダプタ固有の設定
        public AutoUpdateSetting AutoUpdate;		// 自動更新用の設定
        public GraphSetting Graph;			// グラフ用の設定
        public CellBalanceCondition CellBalanceCondition;// セルバランス条件設定
        public WindowSize WinSize;			// ウィンドウのサイズ

        /// <summary>
        /// Version 3; every nested group is created here, so none of them is null on a freshly
        /// built object.
        /// </summary>
        public BmsAppSetting()
        {
            cVer = 3;
            Lang = "Auto";
            ViewMax = 32;
            VerCheck = new VersionCheck();
            usbAdapter = new UsbAdapter();
            netAdapter = new NetAdapter();
            AutoUpdate = new AutoUpdateSetting();
            Graph = new GraphSetting();
            CellBalanceCondition = new CellBalanceCondition();
            WinSize = new WindowSize();
        }
    }

    public class VersionCheck
    {
        public Int32 Ena;			// Enableフラグ
        public String Urlja;		// URL
        public String Urlen;		// URL

        public VersionCheck()
        {
            Ena = 1;	// 1:EnableVersionCheck
            Urlja = "http://updates.example/bms/latest_jp.php";
            Urlen = "http://updates.example/bms/latest_en.php";
        }

        /// <summary>
        /// Clamps Ena into 0..1. Example: Ena 5 becomes 1 and the method returns false; Ena 0 or 1
        /// is left alone and it returns true.
        /// </summary>
        public bool Validate()
        {
            bool ret = true;

            if (Ena < 0)
            {
                Ena = 0;
                ret = false;
            }

            if (Ena > 1)
            {
                Ena = 1;
                ret = false;
            }
            return ret;
        }
    }

    public class UsbAdapter
    {
        public int MaxIndex;	// デバイス検索時の最大Index@Adapters一覧に表示する最大台数が検索数MaxIndex
        public int LowRdRetry;	// Low Layer Communication Read retry count
        public int LowWrRetry;	// Low Layer Communication Write retry count
        public int CmdRdRetry;	// Command Read Retry
        public int CmdWrRetry;	// Command Write Retry
        public int DupRetry;	// duplicate device index count
        public int DupWait;	// duplicate device index count wait(ms)
        public int BmsWrAfterRd;
        public int ChgrWrAfterRd;
        public int BatteryWrAfterRd;

        public UsbAdapter()
        {
            MaxIndex = 32;
            LowRdRetry = 5;
            LowWrRetry = 5;
            CmdRdRetry = 3;
            CmdWrRetry = 3;
            DupRetry = 10;
            DupWait = 500;
            BmsWrAfterRd = 1000;
            ChgrWrAfterRd = 500;
            BatteryWrAfterRd = 500;
        }

        /// <summary>
        /// Raises or lowers MaxIndex into 1..32, raises DupRetry to at least 1, and raises DupWait
        /// and the three write-after-read values to at least 0. The four Low/Cmd retry counts are
        /// not touched. Example: MaxIndex 40 becomes 32 and the result is false.
        /// </summary>
        public bool Validate()
        {
            bool ret = true;

            if (MaxIndex < 1)
            {
                MaxIndex = 1;
                ret = false;
            }

            if (MaxIndex > 32)
            {
                MaxIndex = 32;
                ret = false;
            }

            if (DupRetry < 1)
            {
                DupRetry = 1;
                ret = false;
            }

            if (DupWait < 0)
            {
                DupWait = 0;
                ret = false;
            }

            if (BmsWrAfterRd < 0)
            {
                BmsWrAfterRd = 0;
                ret = false;
            }

            if (ChgrWrAfterRd < 0)
            {
                ChgrWrAfterRd = 0;
                ret = false;
            }

            if (BatteryWrAfterRd < 0)
            {
                BatteryWrAfterRd = 0;
                ret = false;
            }

            return ret;
        }
    }

    public class NetAdapter
    {
        public int MaxIndex;	// Adapters一覧に表示する最大台数
        public int SocTimeout;	// Socket Timeout(ms)
        public int Retry;		// Socket Retry count
        public int RetryWait;	// Socket Retry interval(ms)
        public int WriteWait;	// Socket write after wait(ms)
        public int mdnsCyc;	// mDNS Query interval(ms)
        public int mdnsRetry;	// mDNS Query retry count
        public int battRdWait;	// Battery Info Read wait(ms)

        public NetAdapter()
        {
            MaxIndex = 32;
            SocTimeout = 3000;
            Retry = 3;
            RetryWait = 100;
            WriteWait = 100;
            mdnsCyc = 400;
            mdnsRetry = 7;
            battRdWait = 500;
        }
    }
    public class AutoUpdateSetting
    {
        public int Ena;
        public int Intval;		// Update interval (秒)
        public int Min;		// 最小Update interval (秒)
        public int Max;		// 最大Update interval (秒)

        public AutoUpdateSetting()
        {
            Ena = 0;
            Intval = 1;
            Min = 1;
            Max = 60;
        }

        /// <summary>
        /// The Min..Max range is repaired before Intval is clamped, so Intval is always checked
        /// against a usable range. Example: Min 10, Max 5 and Intval 30 reset the range to 1..60,
        /// keep Intval at 30 and return false; with the range 1..60, Intval 0 becomes 1.
        /// </summary>
        public bool Validate()
        {
            bool ret = true;

            if (Ena < 0)
            {
                Ena = 0;
                ret = false;
            }
            if (Ena > 1)
            {
                Ena = 1;
                ret = false;
            }

            if ((Min < 1)|| (Max < 1)|| (Min > Max ))
            {
                Min = 1;
                Max = 60;
                ret = false;
            }
            if(Intval < Min)
            {
                Intval = Min;
                ret = false;
            }
            if(Intval > Max)
            {
                Intval = Max;
                ret = false;
            }
            return ret;
        }
    }

    public class GraphSetting
    {
        public Int32 LifeFair;
        public Int32 LifePoor;

        public GraphSetting()
        {
            LifeFair = 800;
            LifePoor = 700;
        }

        /// <summary>
        /// LifeFair must be at least LifePoor and both must be non-negative; equal values pass. Any
        /// breach resets both to the 800/700 defaults together rather than clamping one. Example:
        /// Fair 600 with Poor 700 returns false and leaves 800/700.
        /// </summary>
        public bool Validate()
        {
            bool ret = true;

            if ((LifePoor < 0)||(LifeFair < 0)||(LifePoor > LifeFair))
            {
                LifeFair = 800;
                LifePoor = 700;
                ret = false;
            }

            return ret;
        }
    }

    /// <summary>
    /// Fullcharge is used once the channel reports Complite and Charging while it reports Charge;
    /// see CellVoltages.ConditionUpdate.
    /// </summary>
    public class CellBalanceCondition
    {
        public CellBalanceFullCharge Fullcharge;
        public CellBalanceCharging Charging;

        public CellBalanceCondition()
        {
            Fullcharge = new CellBalanceFullCharge();
            Charging = new CellBalanceCharging();
        }
    }

    public class CellBalanceFullCharge
    {
        public Int32 dVol;		// [mV]

        /// <summary>
        /// This value is compared with vmax - vmin of the selected pack after full charge; a spread
        /// of 300 mV or more sets error code 2.
        /// </summary>
        public CellBalanceFullCharge()
        {
            dVol = 300;		// 300mV
        }
    }
    public class CellBalanceCharging
    {
        public Int32 oVmaxVol;	// 最大端子電圧[mV]
        public Int32 dVol;		// セル間差の閾値[mV]
        public Int32 cont;		// アラート継続回数

        /// <summary>
        /// A charging alert needs the pack's highest cell at or above oVmaxVol and a spread of at
        /// least dVol for cont consecutive updates. With these defaults that means two updates at
        /// 4000 mV or more with a spread of 500 mV or more.
        /// </summary>
        public CellBalanceCharging()
        {
            oVmaxVol = 4000;	// 4.000V
            dVol = 500;		// 500mV
            cont = 2;		// 2
        }
    }

    public class WindowSize
    {
        public Int32 Width;
        public Int32 Height;

        public WindowSize()
        {
            Width = 0;
            Height = 0;
        }
    }

}
