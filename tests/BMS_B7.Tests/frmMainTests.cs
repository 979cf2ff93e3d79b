using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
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

        static void Pump(Func<bool> done)
        {
            var sw = Stopwatch.StartNew();
            while (!done() && sw.ElapsedMilliseconds < 30000)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.True(done());
        }

        static string AllText(Control c)
        {
            return c.Text + " " + string.Join(" ", c.Controls.Cast<Control>().Select(AllText));
        }

        /// <summary>
        /// Starts the main window with the version file at verFile, closing any new-version dialog
        /// it offers; returns the texts of the dialogs offered.
        /// </summary>
        static List<string> StartAndClose(string verFile, int width)
        {
            BmsConfig.Initialize(Application.ProductName);
            BmsConfig.VerCheck.Ena = 1;
            BmsConfig.VerCheck.Urlen = verFile;
            BmsConfig.VerCheck.Urlja = verFile;
            BmsConfig.SaveUserSetting();

            var offered = new List<string>();
            using (var poll = new System.Windows.Forms.Timer { Interval = 50 })
            using (var f = new frmMain())
            {
                poll.Tick += (s, e) =>
                {
                    foreach (var dlg in Application.OpenForms.OfType<frmNewVerMessage>().ToArray())
                    {
                        offered.Add(AllText(dlg));
                        dlg.Close();
                    }
                };
                poll.Start();
                bool shown = false;
                f.Shown += (s, e) => shown = true;
                f.Show();
                Pump(() => shown && !f.updateRunning);
                f.Width = width;
                f.Close();
            }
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
            var offered = StartAndClose(VersionFile(99999), 990);

            Assert.Single(offered);
            Assert.Contains("http://updates.example/bms/v99999", offered[0]);
        }

        [Fact]
        public void StartWithOlderVersionRefreshesAndSavesSettingsOnClose()
        {
            var offered = StartAndClose(VersionFile(0), 1010);

            Assert.Empty(offered);
            Assert.True(File.Exists(Path.Combine(SettingDir, "ModelSetting.xml")));
            Assert.True(File.Exists(Path.Combine(SettingDir, "Trace.log")));
            Assert.Contains("<Width>1010</Width>", File.ReadAllText(Path.Combine(SettingDir, "BmsSetting.xml")));
        }
    }
}
