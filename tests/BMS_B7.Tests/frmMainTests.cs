using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using VALNORIX.Types;
using Xunit;

namespace BMS_B7.Tests
{
    /// <summary>
    /// The main window as Program.Main starts it: settings, first refresh, new-release check, close.
    /// </summary>
    [Collection("BmsConfig")]
    public class frmMainTests
    {
        static string SettingDir
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Application.ProductName); }
        }

        /// <summary>
        /// Stands for Application.Run's loop on the test thread: the window's awaits are posted
        /// here and run between the window's messages.
        /// </summary>
        class PumpContext : SynchronizationContext
        {
            readonly ConcurrentQueue<Tuple<SendOrPostCallback, object>> posted = new ConcurrentQueue<Tuple<SendOrPostCallback, object>>();

            public override void Post(SendOrPostCallback d, object state)
            {
                posted.Enqueue(Tuple.Create(d, state));
            }

            public void Pump(Func<bool> done)
            {
                var sw = Stopwatch.StartNew();
                while (!done() && sw.ElapsedMilliseconds < 30000)
                {
                    Tuple<SendOrPostCallback, object> work;
                    while (posted.TryDequeue(out work))
                    {
                        work.Item1(work.Item2);
                    }
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
                Assert.True(done());
            }
        }

        static int chargersRead, alertsShown;

        static string AllText(Control c)
        {
            return c.Text + " " + string.Join(" ", c.Controls.Cast<Control>().Select(AllText));
        }

        /// <summary>
        /// Starts the main window with the version file at verFile, closing any new-version dialog
        /// it offers as Open (open) or Close does; returns the texts of the dialogs offered, and
        /// sets chargersRead to the count of chargers the start read and alertsShown to the count of
        /// enabled cell-balance buttons.
        /// </summary>
        static List<string> StartAndClose(string verFile, int width, bool open = false)
        {
            BmsConfig.Initialize(Application.ProductName);
            BmsConfig.VerCheck.Ena = 1;
            BmsConfig.VerCheck.Urlen = verFile;
            BmsConfig.VerCheck.Urlja = verFile;
            BmsConfig.SaveUserSetting();

            // Mono's own context posts to a control of the thread that first made one, which a
            // test thread need not be: the controls made here leave this test's context in place.
            var context = SynchronizationContext.Current;
            var loop = new PumpContext();
            WindowsFormsSynchronizationContext.AutoInstall = false;
            var offered = new List<string>();
            using (var poll = new System.Windows.Forms.Timer { Interval = 50 })
            using (var f = new frmMain())
            {
                poll.Tick += (s, e) =>
                {
                    foreach (var dlg in Application.OpenForms.OfType<frmNewVerMessage>().ToArray())
                    {
                        offered.Add(AllText(dlg));
                        dlg.UrlOpen = open;
                        dlg.Close();
                    }
                };
                poll.Start();
                bool shown = false;
                f.Shown += (s, e) => shown = true;
                SynchronizationContext.SetSynchronizationContext(loop);
                f.Show();
                loop.Pump(() => shown && !f.updateRunning);
                chargersRead = ((AdapterCache)typeof(frmMain).GetField("Adapter", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f)).Count;
                alertsShown = Enumerable.Range(1, 4).Sum(ch => f.Controls.Find("btnInfomation" + ch + "_bms", true).Count(b => b.Enabled && b.Tag != null));
                f.Width = width;
                f.Close();
            }
            SynchronizationContext.SetSynchronizationContext(context);
            WindowsFormsSynchronizationContext.AutoInstall = true;
            return offered;
        }

        static string VersionFile(int version)
        {
            string file = Path.Combine(Path.GetTempPath(), "bms_latest_" + version + ".xml");
            File.WriteAllText(file, "<release><version>" + version + "</version><url>http://updates.example/bms/v" + version + "</url></release>");
            return file;
        }

        [Fact]
        public void NewerVersionIsOfferedWithItsUrl()
        {
            // Open closes the window: the start ends there, and the USB chargers are not read.
            Environment.SetEnvironmentVariable("VALNORIX_USB_SIM", UsbAdaptersTests.ExampleFile());
            var offered = StartAndClose(VersionFile(99999), 990, true);
            Environment.SetEnvironmentVariable("VALNORIX_USB_SIM", null);

            Assert.Single(offered);
            Assert.Contains("http://updates.example/bms/v99999", offered[0]);
            Assert.Equal(0, chargersRead);
        }

        [Fact]
        public void StartWithOlderVersionRefreshesAndSavesSettingsOnClose()
        {
            // The quick read and the full read that follows it raise CAM-B's alert.
            Environment.SetEnvironmentVariable("VALNORIX_USB_SIM", UsbAdaptersTests.ExampleFile());
            var offered = StartAndClose(VersionFile(0), 1010);
            Environment.SetEnvironmentVariable("VALNORIX_USB_SIM", null);

            Assert.Empty(offered);
            Assert.Equal(2, chargersRead);
            Assert.Equal(1, alertsShown);
            Assert.True(File.Exists(Path.Combine(SettingDir, "ModelSetting.xml")));
            Assert.True(File.Exists(Path.Combine(SettingDir, "Trace.log")));
            Assert.Contains("<Width>1010</Width>", File.ReadAllText(Path.Combine(SettingDir, "BmsSetting.xml")));
        }
    }
}
