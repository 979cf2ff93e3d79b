/*
 * Opens frmData and frmGraph on a VL-4Si read through UsbAdapters from a per-test copy of the
 * example charger file, and checks their text by walking every control. ReadUsb loads settings,
 * copies the file, points the variable at the copy, and reads channel 0's battery record and
 * graph, which both windows need. Dispose clears the variable and deletes the copy. The trace test
 * fills the log until it rolls over.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace BMS_B7.Tests
{
    /// <summary>
    /// The battery data and graph windows as frmMain opens them, on a USB charger read from the
    /// example stand-in; the trace log.
    /// </summary>
    [Collection("BmsConfig")]
    public class WindowTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own copy name.
        /// </summary>
        string simFile = Path.Combine(Path.GetTempPath(), "usb-sim-" + Guid.NewGuid().ToString("N") + ".xml");

        AdapterInfo ReadUsb([CallerFilePath] string here = "")
        {
            BmsConfig.Initialize(Application.ProductName);
            File.Copy(Path.Combine(Path.GetDirectoryName(here), "..", "..", "stubs", "usb-sim.xml"), simFile);
            Environment.SetEnvironmentVariable("VALNORIX_USB_SIM", simFile);
            UsbAdapters usb = new UsbAdapters();
            AdapterInfo vl = usb.SysInfoUpdate(true).Single(a => a.ModelName == "VL-4Si");
            usb.BatteryInfoUpdate(vl, 0);
            usb.GraphInfoUpdate(vl, 0, null);
            return vl;
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("VALNORIX_USB_SIM", null);
            File.Delete(simFile);
        }

        /// <summary>
        /// Each control's text is followed by " | ", so a pattern such as "| ELITE |" matches only
        /// a control whose whole Text is that value.
        /// </summary>
        static string AllText(Control c)
        {
            return c.Text + " | " + string.Join("", c.Controls.Cast<Control>().Select(AllText));
        }

        /// <summary>
        /// Reaches the window's private save methods by reflection, passing the target file
        /// directly.
        /// </summary>
        static void Call(object form, string method, string file)
        {
            form.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { file });
        }

        [Fact]
        public void DataWindow_ShowsTheBatteryRecord()
        {
            AdapterInfo vl = ReadUsb();
            using (frmData dlg = new frmData(vl, 0))
            {
                string text = AllText(dlg);
                foreach (string s in new[] { "| ELITE |", "| EL2401234 |", "| L123 |", "| U0001 |", "| 123 |", "| 9.8Ah/97Wh |", "| 30W |", "| 95min |", "| 4.0A |" })
                {
                    Assert.Contains(s, text);
                }
            }
        }

        [Fact]
        public void GraphWindow_ShowsTheCurveAndSavesCsvAndImage()
        {
            AdapterInfo vl = ReadUsb();
            string csv = Path.Combine(Path.GetTempPath(), "graph-" + Guid.NewGuid().ToString("N") + ".csv");
            string bmp = Path.ChangeExtension(csv, ".bmp");
            using (frmGraph dlg = new frmGraph(vl.Channel[0].Graph, vl.Channel[0].ChannelId))
            {
                dlg.SetOption(false, 2);
                dlg.DrawGraph();
                string text = AllText(dlg);
                foreach (string s in new[] { "| CAM-A |", "| ELITE |", "| 72.5W |", "| 12.0min |", "| 15% |" })
                {
                    Assert.Contains(s, text);
                }
                // Without the option key, the delete button stays hidden.
                Assert.False(dlg.Controls.Find("btnDelete", true).Single().Visible);

                Call(dlg, "SaveCSV", csv);
                Call(dlg, "SaveImage", bmp);

                // Behind the option key the analog curve can be chosen.
                dlg.Show();
                dlg.SetOption(true, 2);
                Assert.True(dlg.Controls.Find("cBoxAnalog", true).Single().Visible);
            }
            string[] lines = File.ReadAllLines(csv, Encoding.GetEncoding("shift_jis"));
            File.Delete(csv);
            // Eight header lines plus one line for each of the 20 samples. The first sample is at
            // 0.6 min (one 36 s interval), and the last is at 12.0 min with 16.4 − 0.2 × 19 =
            // 12.600 V.
            Assert.Equal(8 + 20, lines.Length);
            Assert.Equal(new[] { "Model, ELITE", "Load, 72.5W", "time(min), voltage(V)", "0.6, 16.400", "12.0, 12.600" },
                new[] { lines[0], lines[2], lines[7], lines[8], lines[27] });
            using (Image img = Image.FromFile(bmp))
            {
                // Only a minimum size is checked, not an exact one.
                Assert.True(img.Width > 700 && img.Height > 380);
            }
            File.Delete(bmp);
        }

        [Fact]
        public void TraceLog_RollsOverAtTheLimit()
        {
            Trace.Init();
            string log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Application.ProductName, "Trace.log");
            // Removing an old rolled file makes the loop stop at this test's own rollover. Entries
            // of 1000 characters need about 103 writes to pass 102400 bytes, well under the cap of
            // 200.
            File.Delete(log + "_");
            for (int i = 0; i < 200 && !File.Exists(log + "_"); i++)
            {
                Trace.Log("Test", new string('x', 1000));
            }
            Assert.True(new FileInfo(log + "_").Length >= 1024 * 100);
            Assert.Contains("[Trace] Continue", File.ReadAllText(log));
            Assert.True(new FileInfo(log).Length < 1000);
        }
    }
}
