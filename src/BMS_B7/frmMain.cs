/*
 * Main window that shows the adapters found over the network and over USB as a pool of charger
 * panels, refreshes them by button or timer, and opens dialogs for charger settings, battery data,
 * recording and graphs. The constructor loads the configuration, sets the UI culture, checks the
 * option key file and builds the panel pool; Shown then runs an optional release check and the
 * first adapter read. AdapterUpdate reads both adapter interfaces in background tasks, each under
 * that interface's ifLock, and AdapterCacheUpdate swaps in a new cache that ViewUpdate draws. The
 * flags updateRunning and AutoUpdateEnabled coordinate the timer with the event handlers. Handlers
 * that talk to adapters clear both the cache and the view when they fail.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using BMS_B7.Properties;
using System.IO;
using System.Xml;
using System.Net;
using VALNORIX.Types;

namespace BMS_B7
{
    public partial class frmMain : Form
    {
        /// <summary>
        /// Built from an empty string; this form uses only its VerStr("v") text for the title and
        /// its VerValue for the release check.
        /// </summary>
        BmsAppVersion Version = new BmsAppVersion("");
        /// <summary>
        /// Each background read or write made through these two interface objects runs inside a
        /// lock on that object's ifLock, so background tasks and UI handlers do not drive the same
        /// interface at once.
        /// </summary>
        UsbAdapters UsbAdapter;
        NetAdapters NetAdapter;
        /// <summary>
        /// Snapshot of the last read, indexed both by position and by host name. AdapterCacheUpdate
        /// replaces the whole object rather than editing it, so code that copied the reference
        /// (acs, acc) keeps one consistent list while a refresh runs.
        /// </summary>
        AdapterCache Adapter;
        /// <summary>
        /// Fixed pool of ViewMax panels made once in InitializeView; panel i shows cache entry i,
        /// and panels beyond the cache count are hidden rather than removed.
        /// </summary>
        ChargerPanel[] ChgrView;
        /// <summary>
        /// Read only by UpdateTimer_Tick: handlers that open dialogs set it false so a tick during
        /// them does nothing, and set it back in their finally blocks. It stays false from
        /// construction until the first Shown pass ends.
        /// </summary>
        bool AutoUpdateEnabled;
        /// <summary>
        /// Set by OptionKeyDetect and handed to the settings, data and graph dialogs through their
        /// SetOption methods.
        /// </summary>
        bool OptionKey;

        /// <summary>
        /// True while the Shown pass, a manual update or a timer tick is reading adapters;
        /// btnUpdate_Click returns at once when it is set, and the charger and recording handlers
        /// wait for it to clear.
        /// </summary>
        public bool updateRunning;
        /// <summary>
        /// Remembers that the last SizeChanged left the window minimized, so the next restore can
        /// refresh the view's scrolling.
        /// </summary>
        bool isMinSize;

        /// <summary>
        /// Order matters: the UI culture must be set before InitializeComponent, because
        /// ApplyResources loads the localized texts and layout for the current UI culture. Any
        /// failure in these steps is logged, shown, and ends the process through Environment.Exit
        /// with exit code 0.
        /// </summary>
        public frmMain()
        {
            try
            {
                /* システムログの開始 */
                Trace.Init();

                /* 自動更新設定の状態 */
                AutoUpdateEnabled = false;

                /* 設定ファイルの読み込みと初期化 */
                BmsConfig.Initialize(Application.ProductName);

                /* 言語切り替え */
                if (BmsConfig.Lang != "Auto")
                {
                    // "Auto" keeps the system culture; the English names select "En", the Japanese
                    // names select "Ja", and any other value falls back to "En".
                    if (BmsConfig.Lang == "English" || BmsConfig.Lang == "En")
                    {
                        Thread.CurrentThread.CurrentUICulture = CultureInfo.CreateSpecificCulture("En");
                    }
                    else if (BmsConfig.Lang == "Japanese" || BmsConfig.Lang == "Ja")
                    {
                        Thread.CurrentThread.CurrentUICulture = CultureInfo.CreateSpecificCulture("Ja");
                    }
                    else
                    {
                        Thread.CurrentThread.CurrentUICulture = CultureInfo.CreateSpecificCulture("En");
                    }
                }

                InitializeComponent();

                /* アプリケーション名とバージョンの表示 */
                Text = Application.ProductName + " " + Version.VerStr("v");

                /* システム情報の初期化 */
                Adapter = new AdapterCache(BmsConfig.ViewMax);

                /* オプション機能 キー */
                OptionKeyDetect();

                /* ビューの準備 */
                InitializeView(BmsConfig.ViewMax);

                /* Net Adapterクラスの初期化 */
                NetAdapter = new NetAdapters();
                /* USB Adapterクラスの初期化 */
                UsbAdapter = new UsbAdapters();
            }
            catch (Exception ex)
            {
                string err = Resources.ErrStartupError;
                Trace.Log(err, ex);
                MessageBox.Show(err, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Reads the file "optionkey" from the current directory and sets OptionKey only if every
        /// check below passes; a missing file, a file under 256 bytes, a wrong header byte,
        /// all-zero content or a nonzero checksum each leave it false. Errors while opening or
        /// reading the file are not caught here and reach the constructor's handler.
        /// </summary>
        private void OptionKeyDetect()
        {
            OptionKey = false;
            if (!System.IO.File.Exists("optionkey"))
            {
                return;
            }

            byte[] read;
            using (FileStream fs = new FileStream("optionkey", FileMode.Open, FileAccess.Read))
            {
                read = new byte[fs.Length];
                fs.Read(read, 0, read.Length);
            }

            // データ長 >= 0x100
            if (read.Length < 0x100)
            {
                return;
            }

            // ヘッダ末尾の値 == 2
            int hlen = read[0];
            // The first byte gives a header length, and the byte at that offset must be 2; because
            // hlen is at most 255 and the file has at least 256 bytes, read[hlen] is always in
            // range. For example read[0] = 16 requires read[16] = 2.
            if (read[hlen] != 2)
            {
                return;
            }

            // sum runs a bitwise CRC over the whole file, header included: each byte is XORed in,
            // then eight shift steps follow, XORing 0xd5 after any shift that pushes out a set top
            // bit. num0 counts zero bytes for the all-zero check.
            byte sum = 0;
            int num0 = 0;
            for (int i = 0; i < read.Length; i++)
            {
                if (read[i] == 0)
                {
                    num0++;
                }
                sum ^= read[i];
                // The byte shift drops bit 7, so for a single byte 0x01 the value reaches 0x80
                // after seven steps, and the eighth step gives 0x00 then 0xd5.
                for (int j = 0; j < 8; j++)
                {
                    if ((sum & 0x80) != 0)
                    {
                        sum <<= 1;
                        sum ^= 0xd5;
                    }
                    else
                    {
                        sum <<= 1;
                    }
                }
            }
            // データが0だけではない
            if (read.Length == num0)
            {
                return;
            }

            // CRCエラーでない
            if (sum != 0x00)
            {
                return;
            }

            OptionKey = true;
        }

        /// <summary>
        /// Downloads a small XML file from the configured URL and, if it announces a higher version
        /// with a usable URL, shows frmNewVerMessage; when the user chooses to open the link, the
        /// main form is closed. It runs on the UI thread during Shown, so the window waits on the
        /// download.
        /// </summary>
        private void NewReleaseCheck()
        {
            string url;
            // The URL follows BmsConfig.Setup.Lang; any other value, including "Auto", falls back
            // to the thread's UI culture, where either the English-name test or the LCID test
            // selects the Japanese URL.
            if (BmsConfig.Setup.Lang == "English" || BmsConfig.Setup.Lang == "En")
            {
                url = BmsConfig.VerCheck.Urlen;
            }
            else if (BmsConfig.Setup.Lang == "Japanese" || BmsConfig.Setup.Lang == "Ja")
            {
                url = BmsConfig.VerCheck.Urlja;
            }
            else
            {
                if (Thread.CurrentThread.CurrentUICulture.EnglishName == "Japanese (Japan)" ||
                    Thread.CurrentThread.CurrentUICulture.LCID == 1041)
                {
                    url = BmsConfig.VerCheck.Urlja;
                }
                else
                {
                    url = BmsConfig.VerCheck.Urlen;
                }
            }
            // Both stay empty if the XML lacks the elements.
            string verstr = "";
            string vurl = "";

            // ver.xml読込み
            try
            {
                // This setting is process-wide and also applies to later ServicePointManager-based
                // connections made by the program.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.IgnoreWhitespace = true;
                using (XmlReader reader = XmlReader.Create(url, settings))
                {
                    // Each "version" or "url" element overwrites the previous value, so the last
                    // one in the document wins. Any failure to fetch or parse ends the check
                    // silently through the catch below.
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            if (reader.LocalName == "version") verstr = reader.ReadString();
                            else if (reader.LocalName == "url") vurl = reader.ReadString();
                        }
                    }
                }
            }
            catch
            {
                return;
            }

            // The conversion sits outside the try, so an empty or non-numeric version text throws
            // a FormatException that frmMain_Shown's general catch handles.
            int ver = Convert.ToInt32(verstr);
            // Equal or older versions are not announced: VerValue 120 against a remote 120 returns
            // here, while a remote 121 goes on to the dialog.
            if (Version.VerValue >= ver)
            {
                return;
            }
            // URLs shorter than 17 characters are treated as absent.
            if (vurl.Length < 17)
            {
                return;
            }

            frmNewVerMessage dlg =  new frmNewVerMessage(vurl);
            dlg.ShowDialog();
            // UrlOpen is read before Dispose, and the dialog is not touched after it.
            bool open = dlg.UrlOpen;
            dlg.Dispose();
            if (open)
            {
                // Closing here lets the IsDisposed test in frmMain_Shown stop before the adapter
                // read.
                Close();
            }
        }


        #region Top Panel, View

        /// <summary>
        /// Creates Num panels up front, wires every panel's charger button and the four channel
        /// buttons to the shared handlers, and adds them hidden. Handlers later find the adapter
        /// and channel from the clicked button's Tag, not from the panel, so one handler serves all
        /// panels.
        /// </summary>
        private void InitializeView(int Num)
        {
            pnlView.SuspendLayout();

            ChgrView = new ChargerPanel[Num];
            for (int i = 0; i < ChgrView.Length; i++)
            {
                ChargerPanel cp = new ChargerPanel(i);
                cp.btnChgr.Click += btnCharger_Click;
                for (int j = 0; j < 4; j++)
                {
                    cp.Channel[j].btnChid.Click += btnData_Click;
                    cp.Channel[j].btnInfo.Click += btnInfo_Click;
                    cp.Channel[j].btnBms.Click += btnBmsRec_Click;
                    cp.Channel[j].btnGraph.Click += btnGraph_Click;
                }
                cp.Visible = false;
                // Only the panel's pnlBase control goes into the flow layout; the ChargerPanel
                // object itself is kept in ChgrView for updates.
                pnlView.Controls.Add(cp.pnlBase);
                ChgrView[i] = cp;
            }

            pnlView.ResumeLayout();
        }

        /// <summary>
        /// Shows and refreshes the first Count panels and hides the rest; with ViewMax 8 and 3
        /// adapters, panels 0 to 2 are shown with entries 0 to 2 and panels 3 to 7 are hidden.
        /// Suspending layout lets the flow panel rearrange once instead of per panel.
        /// </summary>
        private void ViewUpdate()
        {
            // A local copy of the reference, so the whole loop reads one snapshot of the cache.
            AdapterCache acs = Adapter;
            pnlView.SuspendLayout();
            for (int i = 0; i < ChgrView.Length; i++)
            {
                if (acs.Count > i)
                {
                    ChgrView[i].Visible = true;
                    ChgrView[i].Update(acs[i]);
                }
                else
                {
                    ChgrView[i].Visible = false;
                }
            }
            pnlView.ResumeLayout();
        }

        /// <summary>
        /// Hides every panel but leaves the cache as it is; failClear pairs this with
        /// Adapter.Clear.
        /// </summary>
        private void ViewClear()
        {
            foreach (ChargerPanel cp in ChgrView)
            {
                cp.Visible = false;
            }
        }

        #endregion

        #region AdapterCache

        /// <summary>
        /// Builds a fresh cache from this read, then for each new entry looks up the previous entry
        /// by host name, lets ConditionUpdate compare against it (null for an adapter not seen
        /// before) and carries the four channel graphs over, so graphs already loaded survive a
        /// refresh. The new cache replaces Adapter only after all entries are processed. The
        /// AdapterCache constructor takes the USB list before the network list.
        /// </summary>
        private void AdapterCacheUpdate(AdapterInfo[] net_ai, AdapterInfo[] usb_ai)
        {
            /* 今回読み込んだ値(一次保存用の値)をAdapter_Cacheにコピー */
            AdapterCache acw = new AdapterCache(BmsConfig.ViewMax, usb_ai, net_ai);

            /* 前回の状態とグラフ情報をコピー */
            for (int i = 0; i < acw.Count; i++)
            {
                string hname = acw[i].hostName;
                AdapterInfo ac = Adapter[hname];
                acw[i].ConditionUpdate(BmsConfig.CellBalance, ac);
                if (ac != null)
                {
                    for (int j = 0; j < 4; j++)
                    {
                        acw[i].Channel[j].Graph = ac.Channel[j].Graph;
                    }
                }
            }
            Adapter = acw;
        }

        /// <summary>
        /// Reads network and USB adapters in parallel background tasks, each under its own ifLock,
        /// then rebuilds the cache and view on the UI thread after the awaits. When the cache is
        /// empty, as on the first pass, USB is first read with false and drawn, onViewupdate runs,
        /// and a second USB read with true follows with another rebuild. Exceptions from either
        /// task surface at the awaits and reach the caller's catch blocks.
        /// </summary>
        private async Task AdapterUpdate(Action onViewupdate = null)
        {
            bool usbReadAll = true;
            if (Adapter.Count == 0)
            {
                usbReadAll = false;
            }

            /* Net Adapterの情報一括読込み  */
            Task<AdapterInfo[]> tNet = Task.Run(() =>
            {
                lock (NetAdapter.ifLock)
                {
                    return NetAdapter.SysInfoUpdate(false);
                }
            });

            /* USB Adapterの情報一括読込み  */
            Task<AdapterInfo[]> tUsb = Task.Run(() =>
            {
                lock (UsbAdapter.ifLock)
                {
                    return UsbAdapter.SysInfoUpdate(usbReadAll);
                }
            });
            // Both tasks are already running, so awaiting tNet first does not hold back the USB
            // read.
            AdapterInfo[] ainet = await tNet;
            AdapterInfo[] aiusb = await tUsb;
            AdapterCacheUpdate(ainet, aiusb);
            ViewUpdate();
            if (onViewupdate != null)
            {
                onViewupdate();
            }

            /* USB Adapter差分読込み */
            if (!usbReadAll)
            {
                tUsb = Task.Run(() =>
                {
                    lock (UsbAdapter.ifLock)
                    {
                        return UsbAdapter.SysInfoUpdate(true);
                    }
                });
                aiusb = await tUsb;
                // The second rebuild reuses the network list from the first read, so only USB data
                // is new; since Adapter now holds the first-pass entries, their conditions and
                // graphs carry over.
                AdapterCacheUpdate(ainet, aiusb);
                ViewUpdate();
            }
        }

        #endregion

        #region Control
        /// <summary>
        /// The button's Tag holds a key string; AdapterInfo turns it into the host name used to
        /// index Adapter. A button without a Tag throws here when ToString is called on null.
        /// </summary>
        private string btn2hostname(Button btn)
        {
            return AdapterInfo.keyString2hostName(btn.Tag.ToString());
        }

        /// <summary>
        /// Channel index taken from the same Tag, used to index the adapter's Channel array of
        /// four.
        /// </summary>
        private int btn2Channel(Button btn)
        {
            return AdapterInfo.keyString2Channel(btn.Tag.ToString());
        }

        /// <summary>
        /// Disables the bottom buttons, the link and every visible panel, and returns the control
        /// that had focus so ControlEnable can restore it later. Hidden panels are left as they
        /// are.
        /// </summary>
        private Control ControlDisable()
        {
            Control ret = ActiveControl;

            btnUpdate.Enabled = false;
            btnUpdateSetup.Enabled = false;
            btnAdpList.Enabled = false;
            btnExit.Enabled = false;
            lLabelHomePage.Enabled = false;

            for (int i = 0; i < ChgrView.Length; i++)
            {
                if (ChgrView[i].Visible)
                {
                    ChgrView[i].Disable();
                }
            }
            return ret;
        }

        /// <summary>
        /// Re-enables the same controls; each visible panel's Enable receives that panel's current
        /// cache entry. Focus then goes back to ctrl when one is given, and any error while
        /// focusing is swallowed.
        /// </summary>
        private void ControlEnable(Control ctrl)
        {
            AdapterCache acs = Adapter;

            btnUpdate.Enabled = true;
            btnUpdateSetup.Enabled = true;
            btnAdpList.Enabled = true;
            btnExit.Enabled = true;
            lLabelHomePage.Enabled = true;

            for (int i = 0; i < ChgrView.Length; i++)
            {
                if (ChgrView[i].Visible)
                {
                    ChgrView[i].Enable(acs[i]);
                }
            }

            if (ctrl == null)
            {
                return;
            }
            try
            {
                // Controls.Contains checks only direct children of the form, so a control inside a
                // panel, such as btnUpdate inside pnlBottom, is not made ActiveControl here but
                // can still receive Focus below.
                if (Controls.Contains(ctrl))
                {
                    ActiveControl = ctrl;
                    ctrl.Select();
                }
                if (ctrl.CanFocus)
                {
                    ctrl.Focus();
                }

            }
            catch
            {
            }
        }
        #endregion

        #region BMS Recording
        /// <summary>
        /// Asks for confirmation, starts recording on the USB channel, waits BmsWrAfterRd and reads
        /// the adapter back into ai, then returns whether the command was sent. Update repaints the
        /// form first because the calls that follow block the UI thread. The message shows the
        /// channel 1-based, so ch 0 appears as "CH 1". It is called while btnBmsRec_Click holds
        /// UsbAdapter.ifLock.
        /// </summary>
        private bool UsbAdapterRecordingStart(AdapterInfo ai, int ch)
        {
            if (MessageBox.Show(ai.Channel[ch].ChannelId + " (CH " + (ch + 1).ToString() + ")\n"
               + Resources.BmsRecordingStart,
                "BMS Recording",
                MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK)
            {
                Update();
                UsbAdapter.BmsRecordingStart(ai, ch);
                System.Threading.Thread.Sleep(BmsConfig.usbAdapter.BmsWrAfterRd);
                UsbAdapter.SysInfoUpdate(ai);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same sequence as UsbAdapterRecordingStart, but cancels the recording on the channel.
        /// </summary>
        private bool UsbAdapterRecordingCancel(AdapterInfo ai, int ch)
        {
            if (MessageBox.Show(ai.Channel[ch].ChannelId + " (CH " + (ch + 1).ToString() + ")\n"
               + Resources.BmsRecordingCancel,
                "BMS Recording",
                MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK)
            {
                Update();
                UsbAdapter.BmsRecordingCancel(ai, ch);
                System.Threading.Thread.Sleep(BmsConfig.usbAdapter.BmsWrAfterRd);
                UsbAdapter.SysInfoUpdate(ai);
                return true;
            }
            return false;
        }

        /// <summary>
        /// For network adapters, the discharge power and end voltage for the channel come from the
        /// stored AdapterSetting of the host and are sent with the start command; no read-back
        /// follows here.
        /// </summary>
        private bool NetAdapterRecordingStart(AdapterInfo ai, int ch)
        {
            if (MessageBox.Show(ai.Channel[ch].ChannelId + " (CH " + (ch + 1).ToString() + ")\n"
                + Resources.BmsRecordingStart,
                "BMS Recording",
                MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK)
            {
                Update();
                AdapterSetting ats = BmsConfig.AttachAdapterSetting(ai.hostName);
                byte dPow = ats.channels[ch].DisPow;
                byte dEnd = ats.channels[ch].EndVol;
                NetAdapter.BmsRecordingStart(ai, ch, dPow, dEnd);
                return true;
            }
            return false;
        }
        #endregion

        #region Automatic Update
        /// <summary>
        /// Applies the stored auto-update setting; the interval is kept in minutes, so Intval 5
        /// gives 5 × 60 × 1000 = 300000 ms. Called after each update pass, so the timer ends up
        /// running or stopped and the status text matches the mode.
        /// </summary>
        private void UpdateTimerSetup()
        {
            if (BmsConfig.AutoUpdate.Ena != 0)
            {
                UpdateTimer.Interval = BmsConfig.AutoUpdate.Intval * 60 * 1000;
                UpdateTimer.Start();
                tBoxStat.Text = Resources.StatusAuto;

            }
            else
            {
                UpdateTimerStop();
                tBoxStat.Text = Resources.StatusManual;
            }
        }

        /// <summary>
        /// Handlers stop the timer while they read, so no tick fires during their own read.
        /// </summary>
        private void UpdateTimerStop()
        {
            if (UpdateTimer.Enabled)
            {
                UpdateTimer.Stop();
            }
        }
        #endregion

        #region Clear
        /// <summary>
        /// Shared error path: hides every panel and empties the cache, so after a failure the
        /// window shows no adapters until the next successful update.
        /// </summary>
        private void failClear()
        {
            ViewClear();
            Adapter.Clear();
        }
        #endregion

        #region Event
        /// <summary>
        /// Restores the saved size when both dimensions are positive, then centres the window on
        /// the primary screen if it fits there, and otherwise places it at 50,50. A 1000 × 700
        /// window on a 1920 × 1080 screen goes to 460,190.
        /// </summary>
        private void frmMain_Load(object sender, EventArgs e)
        {
            /* windowサイズの更新 */
            if (BmsConfig.WinSize.Width > 0 && BmsConfig.WinSize.Height > 0)
            {
                Width = BmsConfig.WinSize.Width;
                Height = BmsConfig.WinSize.Height;
            }

            /* モニタをはみ出した場合は、ウィンドウ位置を左上に */
            if (Screen.PrimaryScreen.Bounds.Width > Width &&
                Screen.PrimaryScreen.Bounds.Height > Height)
            {
                Left = (Screen.PrimaryScreen.Bounds.Width - Width) / 2;
                Top = (Screen.PrimaryScreen.Bounds.Height - Height) / 2;
            }
            else
            {
                Left = 50;
                Top = 50;
            }

        }

        /// <summary>
        /// First pass after the window appears: disables controls, optionally checks for a newer
        /// release, then runs AdapterUpdate, whose callback re-enables controls once the first view
        /// is drawn while the second USB read goes on. Each exception type is logged and shown, the
        /// view cleared and controls re-enabled. The finally sets up the timer and opens
        /// AutoUpdateEnabled for the first time.
        /// </summary>
        private async void frmMain_Shown(object sender, EventArgs e)
        {
            updateRunning = true;
            try
            {
                Cursor = Cursors.WaitCursor;

                /* Controlの操作無効*/
                ControlDisable();

                /* 新バージョンの確認 */
                if (BmsConfig.VerCheck.Ena == 1)
                {
                    tBoxStat.Text = Resources.StatusVersionCheck;
                    Update();
                    NewReleaseCheck();
                    // NewReleaseCheck may have closed the form; this return still passes through
                    // the finally below.
                    if (IsDisposed)
                    {
                        return;
                    }
                }

                /* 状態欄表示 */
                tBoxStat.Text = Resources.StatusInitialize;
                Update();

                // The callback runs on the UI thread, because AdapterUpdate calls it after awaits
                // that resume in the WinForms context.
                await AdapterUpdate(() =>
                {
                    Cursor = Cursors.Default;
                    ControlEnable(btnUpdate);
                    tBoxStat.Text = Resources.StatusUpdating;
                    Update();
                });
            }
            catch (EnduraNetException eth)
            {
                failClear();
                Trace.Log(eth.Message, eth);
                MessageBox.Show(eth.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Cursor = Cursors.Default;
                ControlEnable(btnUpdate);
            }
            catch (VALNORIX.UsbDevice.DorritraUsbException usb)
            {
                failClear();
                Trace.Log(usb.Message, usb);
                MessageBox.Show(usb.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Cursor = Cursors.Default;
                ControlEnable(btnUpdate);
            }
            catch (BmsException bms)
            {
                failClear();
                Trace.Log(bms.Message, bms);
                MessageBox.Show(bms.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Cursor = Cursors.Default;
                ControlEnable(btnUpdate);
            }
            catch (Exception ex)
            {
                string err = Resources.ErrReadError;
                failClear();
                Trace.Log(err, ex);
                MessageBox.Show(err, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Cursor = Cursors.Default;
                ControlEnable(btnUpdate);
            }
            finally
            {
                /* 自動更新の開始 */
                UpdateTimerSetup();

                AutoUpdateEnabled = true;
                updateRunning = false;
            }
        }
        #endregion

        /// <summary>
        /// Opens the link label's own text through the shell, so the text must be something
        /// Process.Start can open; failures are only logged.
        /// </summary>
        private void lLabelHomePage_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                lLabelHomePage.LinkVisited = true;
                System.Diagnostics.Process.Start(lLabelHomePage.Text);
            }
            catch (Exception ex)
            {
                Trace.Log("Link Clicked Fail", ex);
            }
        }

        /// <summary>
        /// Manual refresh that returns at once if another read is running. The timer is stopped
        /// during the read and set up again in the finally; any error clears the view and the
        /// cache.
        /// </summary>
        private async void btnUpdate_Click(object sender, EventArgs e)
        {
            if (updateRunning)
            {
                return;
            }
            updateRunning = true;
            try
            {
                tBoxStat.Text = Resources.StatusUpdating;

                /* 自動更新の停止 */
                UpdateTimerStop();

                Update();

                await AdapterUpdate();
            }
            catch (EnduraNetException eth)
            {
                failClear();
                Trace.Log(eth.Message, eth);
                MessageBox.Show(eth.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (VALNORIX.UsbDevice.DorritraUsbException usb)
            {
                failClear();
                Trace.Log(usb.Message, usb);
                MessageBox.Show(usb.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (BmsException bms)
            {
                failClear();
                Trace.Log(bms.Message, bms);
                MessageBox.Show(bms.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                string err = Resources.ErrUpdateError;
                failClear();
                Trace.Log(err, ex);
                MessageBox.Show(err, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                /* 自動更新の開始 */
                UpdateTimerSetup();
                updateRunning = false;
            }
        }

        /// <summary>
        /// Opens the auto-update settings dialog on BmsConfig.AutoUpdate; when the dialog reports a
        /// change, the user settings are saved and the timer is set up again. A BmsException here
        /// also clears the view, while other errors are only reported. The dialog is disposed in
        /// the finally.
        /// </summary>
        private void btnUpdateSetup_Click(object sender, EventArgs e)
        {
            frmAutoUpdateSetting AutoUpdateSettingDlg = null;

            /* 自動更新設定を更新中の割り込みを禁ずる */
            try
            {
                AutoUpdateEnabled = false;

                AutoUpdateSettingDlg = new frmAutoUpdateSetting(BmsConfig.AutoUpdate);
                AutoUpdateSettingDlg.ShowDialog();
                if (AutoUpdateSettingDlg.SettingChenged)
                {
                    BmsConfig.SaveUserSetting();
                    /* 自動更新 */
                    UpdateTimerSetup();
                }
            }
            catch (BmsException bms)
            {
                failClear();
                Trace.Log(bms.Message, bms);
                MessageBox.Show(bms.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                string err = Resources.ErrUpdateSettingError;
                Trace.Log(err, ex);
                MessageBox.Show(err, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                if (AutoUpdateSettingDlg != null)
                {
                    AutoUpdateSettingDlg.Dispose();
                }
                AutoUpdateEnabled = true;
            }
        }

        /// <summary>
        /// Opens the charger settings dialog for the clicked panel's adapter and applies what
        /// changed. For USB adapters (uIndex &gt;= 0) the charger ID is kept only in the local
        /// configuration, while channel ID and discharge settings go to the device; network
        /// adapters receive the charger ID and channel settings through NetAdapter. With
        /// DischgSettingAll the discharge values go to every cached adapter and a full refresh
        /// follows; otherwise only this adapter's entry is written back and the view redrawn.
        /// </summary>
        private async void btnCharger_Click(object sender, EventArgs e)
        {
            frmChgrSetting frmSettingDlg = null;
            List<Task> tasks = new List<Task>();
            bool isUpdateAll = false;

            Control focusCtrl = null;

            /* 実行中に割り込みを禁ずる */
            try
            {
                string hname = btn2hostname((Button)sender);

                AutoUpdateEnabled = false;

                /* アダプタを開く */
                AdapterInfo ai = Adapter[hname];

                /* 設定ダイアログ */
                frmSettingDlg = new frmChgrSetting(ai);
                frmSettingDlg.SetOption(OptionKey);
                frmSettingDlg.ShowDialog();

                /* 更新がなければ何もしない */
                if (!frmSettingDlg.ChgrIDSettingChanged &&
                    !frmSettingDlg.DischgSettingChanged &&
                    !frmSettingDlg.ChannelIdSettingChanged)
                {
                    // Returning here still runs the finally, which re-enables controls and sets up
                    // the timer.
                    return;
                }

                UpdateTimerStop();
                tBoxStat.Text = Resources.StatusUpdating;
                Cursor = Cursors.WaitCursor;

                /* Controlの操作無効 */
                focusCtrl = ControlDisable();
                Update();

                /* 読みこみ中は停止 */
                if (updateRunning)
                {
                    // Waits on a pool thread, polling every 100 ms, until the running update
                    // clears updateRunning, so the UI stays responsive and that update can finish.
                    // Afterwards the controls are disabled again, since the update may have
                    // re-enabled them, as the Shown callback does.
                    await Task.Run(() =>
                    {
                        while (updateRunning)
                        {
                            Thread.Sleep(100);
                        }
                    });
                    tBoxStat.Text = Resources.StatusUpdating;
                    Cursor = Cursors.WaitCursor;
                    ControlDisable();
                    Update();
                }

                if (ai.uIndex >= 0)
                {
                    if (frmSettingDlg.ChgrIDSettingChanged)
                    {
                        AdapterSetting ats = BmsConfig.AttachAdapterSetting(ai.ModelName, ai.SerialStr());
                        ats.Id = frmSettingDlg.ChargerSetting.ChgrId;
                        BmsConfig.SaveAdapterSetting(ats);
                        // The displayed ID is rebuilt from the new ID, the model name and the
                        // serial, separated by four spaces.
                        ai.ViewID = string.Format("{0}    {1}    {2}", ats.Id, ai.ModelName, ai.SerialStr());
                    }
                    if (frmSettingDlg.DischgSettingChanged || frmSettingDlg.ChannelIdSettingChanged)
                    {
                        // Channel ID and, unless the all-adapters option is set, the discharge
                        // settings are written in one background task under the USB lock; the
                        // adapter is read back after ChgrWrAfterRd only if something was written.
                        tasks.Add(Task.Run(() =>
                        {
                            bool val = false;
                            lock (UsbAdapter.ifLock)
                            {
                                if (frmSettingDlg.ChannelIdSettingChanged)
                                {
                                    UsbAdapter.VmChannelIdSetting(ai, frmSettingDlg.ChargerSetting.ChannelId);
                                    val = true;
                                }

                                if (frmSettingDlg.DischgSettingChanged)
                                {
                                    if (!frmSettingDlg.DischgSettingAll)
                                    {
                                        UsbAdapter.VmDischgSetting(ai, ai.MaxChannel, frmSettingDlg.ChargerSetting.DisPow, frmSettingDlg.ChargerSetting.DisEndVol);
                                        val = true;
                                    }
                                }
                                if (val)
                                {
                                    Thread.Sleep(BmsConfig.usbAdapter.ChgrWrAfterRd);
                                    UsbAdapter.SysInfoUpdate(ai);
                                }
                            }
                        }));
                    }
                }
                else
                {
                    if (frmSettingDlg.ChgrIDSettingChanged)
                    {
                        // Only the ID change goes to a background task; the channel settings below
                        // are sent from the UI thread.
                        tasks.Add(Task.Run(() =>
                        {
                            lock (NetAdapter.ifLock)
                            {
                                NetAdapter.AdapterIdSetting(ai, frmSettingDlg.ChargerSetting.ChgrId);
                            }
                        }));
                    }

                    if (frmSettingDlg.DischgSettingChanged || frmSettingDlg.ChannelIdSettingChanged)
                    {
                        if (!frmSettingDlg.DischgSettingAll)
                        {
                            NetAdapter.ChannelSetting(ai, frmSettingDlg.ChargerSetting.ChannelId, frmSettingDlg.ChargerSetting.DisPow, frmSettingDlg.ChargerSetting.DisEndVol);
                        }
                    }
                }

                if (frmSettingDlg.DischgSettingChanged)
                {
                    if (frmSettingDlg.DischgSettingAll)
                    {
                        // acc fixes the current cache so the loops over all adapters work on one
                        // list. USB adapters are written in the background under the lock with one
                        // ChgrWrAfterRd wait at the end, while network adapters are sent from the
                        // UI thread.
                        AdapterCache acc = Adapter;
                        tasks.Add(Task.Run(() =>
                        {
                            lock (UsbAdapter.ifLock)
                            {
                                for (int j = 0; j < acc.Count; j++)
                                {
                                    if (acc[j].uIndex >= 0)
                                    {
                                        UsbAdapter.VmDischgSetting(acc[j], acc[j].MaxChannel, frmSettingDlg.ChargerSetting.DisPow, frmSettingDlg.ChargerSetting.DisEndVol);
                                    }
                                }
                                Thread.Sleep(BmsConfig.usbAdapter.ChgrWrAfterRd);
                            }
                        }));
                        for (int j = 0; j < acc.Count; j++)
                        {
                            if (acc[j].uIndex < 0)
                            {
                                NetAdapter.ChannelSetting(acc[j], frmSettingDlg.ChargerSetting.ChannelId, frmSettingDlg.ChargerSetting.DisPow, frmSettingDlg.ChargerSetting.DisEndVol);
                            }
                        }
                        // The full refresh at the end takes the place of the single-entry
                        // write-back below.
                        isUpdateAll = true;
                    }
                }

                if (tasks.Count > 0)
                {
                    await Task.WhenAll(tasks.ToArray());
                }

                if (!isUpdateAll)
                {
                    /* 設定更新 */
                    Adapter[hname] = ai;
                    Adapter.Sort();
                    ViewUpdate();
                }
            }
            catch (EnduraNetException eth)
            {
                failClear();
                Trace.Log(eth.Message, eth);
                MessageBox.Show(eth.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (VALNORIX.UsbDevice.DorritraUsbException usb)
            {
                failClear();
                Trace.Log(usb.Message, usb);
                MessageBox.Show(usb.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (BmsException bms)
            {
                failClear();
                Trace.Log(bms.Message, bms);
                MessageBox.Show(bms.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                string err = Resources.ErrSettingError;
                failClear();
                Trace.Log(err, ex);
                MessageBox.Show(err, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                if (frmSettingDlg != null)
                {
                    frmSettingDlg.Dispose();
                }
                ControlEnable(focusCtrl);
                UpdateTimerSetup();
                AutoUpdateEnabled = true;
                Cursor = Cursors.Default;
            }
            // Runs after the finally, so btnUpdate is enabled again; PerformClick raises Click
            // only on a button that can be selected.
            if (isUpdateAll)
            {
                btnUpdate.PerformClick();
            }
        }

        /// <summary>
        /// Shows the three cell-balance info lines; AutoUpdateEnabled is cleared while the message
        /// box is open.
        /// </summary>
        private void btnInfo_Click(object sender, EventArgs e)
        {
            try
            {
                AutoUpdateEnabled = false;
                MessageBox.Show(Resources.InfoMsgCellBalance1 + "\n" + Resources.InfoMsgCellBalance2 + "\n" + Resources.InfoMsgCellBalance3 + "\n", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch (Exception ex)
            {
                Trace.Log("Silent Error", ex);
            }
            finally
            {
                AutoUpdateEnabled = true;
            }
        }

        /// <summary>
        /// For USB adapters whose battery data for the channel is not fully read yet, reads it in a
        /// background task behind a progress dialog, then opens frmData with the USB interface;
        /// network adapters open frmData with the entry only. If the dialog reports a battery ID
        /// change, the entry is written back and the cache re-sorted.
        /// </summary>
        private async void btnData_Click(object sender, EventArgs e)
        {
            frmProgress ProgressDlg = null;
            frmData frmDataDlg = null;
            try
            {
                Cursor = Cursors.WaitCursor;

                string hname = btn2hostname((Button)sender);
                int ch = btn2Channel((Button)sender);
                /* アダプタを開く */
                AdapterInfo ai = Adapter[hname];

                AutoUpdateEnabled = false;

                if (ai.uIndex >= 0)
                {           
                    if (!ai.Channel[ch].Battery.readComplete)
                    {
                        ProgressDlg = new frmProgress();
                        ProgressDlg.Title = Resources.GraphProgressTitle;
                        ProgressDlg.Message = Resources.BatteryDataProgressMessage;
                        // The task starts before the modal dialog, so it polls every 10 ms until
                        // IsReady and only then sends progress; it reads under the USB lock with
                        // progress 80 and 100, and sends -1 last.
                        Task t = Task.Run(() =>
                        {
                            while (!ProgressDlg.IsReady)
                            {
                                Thread.Sleep(10);
                            }
                            lock (UsbAdapter.ifLock)
                            {
                                ProgressDlg.ValueUpdate(80);
                                UsbAdapter.BatteryInfoUpdate(ai, ch);
                                ProgressDlg.ValueUpdate(100);
                            }
                            ProgressDlg.ValueUpdate(-1);
                        });
                        // ShowDialog blocks until the dialog closes; awaiting t afterwards
                        // rethrows any read error into the catch blocks below.
                        ProgressDlg.ShowDialog();
                        await t;
                        ProgressDlg.Close();
                    }

                    frmDataDlg = new frmData(this, UsbAdapter, ai, ch);
                }
                else
                {
                    frmDataDlg = new frmData(ai, ch);
                }
                frmDataDlg.SetOption(OptionKey);
                frmDataDlg.ShowDialog();
                if (frmDataDlg.BattIdUpdate)
                {
                    /* データ更新チェックのため、キャッシュを更新 */
                    Adapter[hname] = ai;
                    Adapter.Sort();
                }
            }
            catch (EnduraNetException eth)
            {
                failClear();
                Trace.Log(eth.Message, eth);
                MessageBox.Show(eth.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (VALNORIX.UsbDevice.DorritraUsbException usb)
            {
                failClear();
                Trace.Log(usb.Message, usb);
                MessageBox.Show(usb.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (BmsException bms)
            {
                failClear();
                Trace.Log(bms.Message, bms);
                MessageBox.Show(bms.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                string err = Resources.ErrReadError;
                failClear();
                Trace.Log(err, ex);
                MessageBox.Show(err, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                if (ProgressDlg != null)
                {
                    ProgressDlg.Dispose();
                }
                if (frmDataDlg != null)
                {
                    frmDataDlg.Dispose();
                }
                AutoUpdateEnabled = true;
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Starts or stops BMS recording on the clicked channel. For USB adapters the current
        /// recording state picks cancel or start; network adapters can only be started here. The
        /// interface lock is held while the confirmation box is open, so background work on that
        /// interface waits for the user. When a command was sent, the entry is written back and the
        /// view redrawn.
        /// </summary>
        private async void btnBmsRec_Click(object sender, EventArgs e)
        {
            bool recorded = false;
            Control focusCtrl = null;
            try
            {
                Cursor = Cursors.WaitCursor;
                focusCtrl = ControlDisable();

                /* 読みこみ中は停止 */
                if (updateRunning)
                {
                    // Same wait as in btnCharger_Click: polls every 100 ms on a pool thread until
                    // the running update finishes, then disables the controls again.
                    await Task.Run(() =>
                    {
                        while (updateRunning)
                        {
                            Thread.Sleep(100);
                        }
                    });
                    Cursor = Cursors.WaitCursor;
                    ControlDisable();
                    Update();
                }

                string hname = btn2hostname((Button)sender);
                int ch = btn2Channel((Button)sender);
                AdapterInfo ai = Adapter[hname];

                AutoUpdateEnabled = false;

                if (ai.uIndex >= 0)
                {
                    lock (UsbAdapter.ifLock)
                    {
                        if (UsbAdapter.IsBmsRecordingNow(ai, ch))
                        {
                            recorded = UsbAdapterRecordingCancel(ai, ch);
                        }
                        else
                        {
                            recorded = UsbAdapterRecordingStart(ai, ch);
                        }
                    }
                }
                else
                {
                    lock (NetAdapter.ifLock)
                    {
                        recorded = NetAdapterRecordingStart(ai, ch);
                    }
                }
                if (recorded)
                {
                    Adapter[hname] = ai;
                    Adapter.Sort();
                    ViewUpdate();
                }
            }
            catch (EnduraNetException eth)
            {
                failClear();
                Trace.Log(eth.Message, eth);
                MessageBox.Show(eth.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (VALNORIX.UsbDevice.DorritraUsbException usb)
            {
                failClear();
                Trace.Log(usb.Message, usb);
                MessageBox.Show(usb.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (BmsException bms)
            {
                failClear();
                Trace.Log(bms.Message, bms);
                MessageBox.Show(bms.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                string err = Resources.ErrBmsRecError;
                failClear();
                Trace.Log(err, ex);
                MessageBox.Show(err, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                ControlEnable(focusCtrl);
                AutoUpdateEnabled = true;
                Cursor = Cursors.Default;
            }
        }


        /// <summary>
        /// Loads the channel's graph in a background task behind a progress dialog, shows it in
        /// frmGraph and stores it back in the cache entry, from where AdapterCacheUpdate carries it
        /// into later caches. graphDelete passes the USB channel state to the graph dialog and
        /// stays 0 for network adapters. If the user deletes the graph on a USB adapter, it is
        /// reset on the device, the status is read again and the view redrawn.
        /// </summary>
        private async void btnGraph_Click(object sender, EventArgs e)
        {
            frmProgress ProgressDlg = null;
            frmGraph frmGrpDlg = null;
            int graphDelete = 0;
            try
            {
                Cursor = Cursors.WaitCursor;
                Update();

                AutoUpdateEnabled = false;

                string hname = btn2hostname((Button)sender);
                int ch = btn2Channel((Button)sender);
                /* アダプタを開く */
                AdapterInfo ai = Adapter[hname];
                /* プログレス表示 */
                ProgressDlg = new frmProgress();
                ProgressDlg.Title = Resources.GraphProgressTitle;
                ProgressDlg.Message = Resources.GraphProgressMessage;

                GraphInfo graph;
                if (ai.uIndex >= 0)
                {
                    // Complite and Discharge both give 2; any other state gives 1.
                    if (ai.Channel[ch].VmcStat == _VmcStat.Complite)
                    {
                        graphDelete = 2; // グラフのみ削除
                    }
                    else if (ai.Channel[ch].VmcStat == _VmcStat.Discharge)
                    {
                        graphDelete = 2;
                    }
                    else
                    {
                        graphDelete = 1; //グラフとチャージャを初期化
                    }

                    // Same pattern as the battery read: wait for the dialog, read under the lock
                    // while GraphInfoUpdate reports progress to the dialog, send -1, and return
                    // the channel's Graph.
                    Task<GraphInfo> t = Task.Run(() =>
                    {
                        while (!ProgressDlg.IsReady)
                        {
                            Thread.Sleep(10);
                        }
                        lock (UsbAdapter.ifLock)
                        {
                            UsbAdapter.GraphInfoUpdate(ai, ch, ProgressDlg);
                        }
                        ProgressDlg.ValueUpdate(-1);
                        return ai.Channel[ch].Graph;
                    });
                    ProgressDlg.ShowDialog();
                    graph = await t;
                    ProgressDlg.Close();
                }
                else
                {
                    /* Net Adapter */
                    Task<GraphInfo> t = Task.Run(() =>
                    {
                        while (!ProgressDlg.IsReady)
                        {
                            Thread.Sleep(10);
                        }
                        lock (NetAdapter.ifLock)
                        {
                            NetAdapter.GraphInfoUpdate(ai, ch, ProgressDlg);
                        }
                        ProgressDlg.ValueUpdate(-1);
                        return ai.Channel[ch].Graph;
                    });
                    ProgressDlg.ShowDialog();
                    graph = await t;
                    ProgressDlg.Close();
                }

                string chID = ai.Channel[ch].ChannelId;
                /* グラフ表示 */
                frmGrpDlg = new frmGraph(graph, chID);
                frmGrpDlg.SetOption(OptionKey, graphDelete);
                frmGrpDlg.DrawGraph();
                frmGrpDlg.ShowDialog();

                // Looked up again because the cache may have been replaced or cleared while the
                // dialogs were open; a null entry skips both the write-back and the delete.
                ai = Adapter[hname];
                if (ai != null)
                {
                    ai.Channel[ch].Graph = graph;
                }

                // Deletion applies only to USB adapters.
                if (frmGrpDlg.IsDelete && ai != null && ai.uIndex >= 0)
                {
                    /* グラフ情報削除 */
                    lock (UsbAdapter.ifLock)
                    {
                        UsbAdapter.GraphInfoDelelte(ai, ch);   // グラフ情報リセット
                        /* ステータス更新 */
                        UsbAdapter.SysInfoUpdate(ai);
                    }
                    /* パネルの表示更新 */
                    Adapter[hname] = ai;
                    Adapter.Sort();
                    ViewUpdate();
                }
            }
            catch (EnduraNetException eth)
            {
                failClear();
                Trace.Log(eth.Message, eth);
                MessageBox.Show(eth.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (VALNORIX.UsbDevice.DorritraUsbException usb)
            {
                failClear();
                Trace.Log(usb.Message, usb);
                MessageBox.Show(usb.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (BmsException bms)
            {
                failClear();
                Trace.Log(bms.Message, bms);
                MessageBox.Show(bms.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                string err = Resources.ErrGraphReadError;
                failClear();
                Trace.Log(err, ex);
                MessageBox.Show(err, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                if (ProgressDlg != null)
                {
                    ProgressDlg.Dispose();
                }
                if (frmGrpDlg != null)
                {
                    frmGrpDlg.Dispose();
                }
                AutoUpdateEnabled = true;
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Timer refresh, skipped while a dialog handler has cleared AutoUpdateEnabled; the timer
        /// is not stopped in that case, so the next tick tries again. Otherwise the timer is
        /// stopped for the read and set up again by UpdateTimerSetup; errors clear the view and are
        /// logged without a message box.
        /// </summary>
        private async void UpdateTimer_Tick(object sender, EventArgs e)
        {
            if (!AutoUpdateEnabled)
            {
                return;
            }
            updateRunning = true;
            try
            {
                UpdateTimerStop();
                tBoxStat.Text = Resources.StatusUpdating;
                Update();

                await AdapterUpdate();
            }
            catch(Exception ex)
            {
                failClear();
                Trace.Log("AutoUpdate", ex);
            }
            finally
            {
                /* 自動更新の開始 */
                UpdateTimerSetup();
                updateRunning = false;
            }
        }

        /// <summary>
        /// Opens the adapter list with this form, the cache and the network interface; if the
        /// dialog reports a change, a full refresh follows through btnUpdate.PerformClick after the
        /// finally has reopened auto-update.
        /// </summary>
        private void btnAdpList_Click(object sender, EventArgs e)
        {
            bool changed = false;
            frmAdapterList frmDlg = null;

            /* 自動更新設定を更新中の割り込みを禁ずる */
            AutoUpdateEnabled = false;

            try
            {
                AutoUpdateEnabled = false;
                frmDlg = new frmAdapterList(this, Adapter, NetAdapter);
                frmDlg.ShowDialog();
                if (frmDlg.IsChanged)
                {
                    changed = true;
                }
            }
            catch (BmsException bms)
            {
                failClear();
                Trace.Log(bms.Message, bms);
                MessageBox.Show(bms.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                string err = Resources.ErrReadError;
                failClear();
                Trace.Log(err, ex);
                MessageBox.Show(err, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                if (frmDlg != null)
                {
                    frmDlg.Dispose();
                }
                AutoUpdateEnabled = true;
            }
            if (changed)
            {
                btnUpdate.PerformClick();
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Disables controls, then takes the USB lock and then the network lock, so no locked
        /// background read or write is in progress while the settings are saved. The window size is
        /// stored only in the normal state, so a maximized or minimized size is never saved.
        /// </summary>
        private void frmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            Cursor = Cursors.WaitCursor;

            /* Controlの操作無効 */
            ControlDisable();
            Update();
  
            lock (UsbAdapter.ifLock)
            {
                lock (NetAdapter.ifLock)
                {
                    if (WindowState == FormWindowState.Normal)
                    {
                        /* Formサイズの更新 */
                        BmsConfig.WinSize.Width = Width;
                        BmsConfig.WinSize.Height = Height;
                    }
                    /* 設定ファイルの保存 */
                    BmsConfig.SaveUserSetting();
                }
            }
        }

        private void frmMain_Resize(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// After a restore from minimized, turning AutoScroll off and back on makes the flow panel
        /// redo its scroll area; isMinSize then records whether the window is minimized now.
        /// </summary>
        private void frmMain_SizeChanged(object sender, EventArgs e)
        {
            if (isMinSize && WindowState == FormWindowState.Normal)
            {
                pnlView.AutoScroll = false;
                pnlView.AutoScroll = true;
            }
            if (WindowState == FormWindowState.Minimized)
            {
                isMinSize = true;
            }
            else
            {
                isMinSize = false;
            }
        }
    }
}
