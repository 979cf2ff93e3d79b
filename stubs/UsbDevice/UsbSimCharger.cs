using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Valnorix.UsbDevice
{
    /// <summary>
    /// Stand-in for the USB chargers themselves. Each is a memory image built from a Charger
    /// element of the XML file named by VALNORIX_USB_SIM (unset or no file: no charger; example:
    /// stubs/usb-sim.xml). The file is read again when its name, time or size changes; until then
    /// the chargers keep what is written to them. Requests and replies follow the layout at the
    /// top of EnduraUsb.
    ///
    /// Memory by command (address = high byte * 256 + low byte):
    ///  0x40 read   0 product ID, 1 firmware version (major &lt;&lt; 4 | minor), 2..11 name,
    ///              12..13 channel count, 14..17 serial, 18 discharge box, 19..50 channel IDs (8 each)
    ///  0x4d read   9..10 discharge power max, 11..12 min, 13..14 end voltage max, 15..16 min
    ///  0x57 read   0x124 + 4 * channel: time left, 2 bytes
    ///  0x4f write  [0, channel]: the channel that the commands below address
    ///  0x4e read   0x06 discharge power, 0x08 end voltage, 0x0b status bits (0x01 none, 0x02/0x08
    ///              waiting, 0x10 charging, 0x04 discharging, 0x20 complete, 0x80 BMS recording),
    ///              0x0d 1 = digital battery, 0x16 BMS/graph state, 0x17 curve sample count high byte
    ///  0x4e write  0x00 channel ID (8 bytes), 0x01 [0, power], 0x02 [0, end voltage],
    ///              0x0a [0, 1] starts / [0, 5] cancels recording, 0x17 [0] deletes the stored curve
    ///  0x81 read / 0x80 write  battery register (address low; one value each, see Battery below);
    ///              register 0x33 selects the pack that the cell registers 0x53..0x56 show
    ///  0x99 read   battery serial string: 0 length, 1.. characters
    ///  0x22 read   stored curve: 0..3 battery serial, 13 interval (s), 15 bytes per sample (4),
    ///              16..17 voltage scale, 18..19 current scale, 20..21 sample count, 0x39 battery ID,
    ///              0x3a version, 0x3b initial capacity, 0x7a..0x7b first full charge date,
    ///              0x7c serial string, 0x8e.. samples (analog byte, 12 bits current, 12 bits voltage)
    /// Result codes: 0 done, 1 no battery answers, 2 unknown command, address or value.
    /// </summary>
    class UsbSimCharger
    {
        public const string SimVariable = "VALNORIX_USB_SIM";
        static readonly Guid InterfaceGuid = new Guid(VALNORIXProf.WINUSB_ENDURA_GUID_STRING);
        static readonly object simLock = new object();
        static string loadedFile = null;
        static List<UsbSimCharger> chargers = new List<UsbSimCharger>();

        public string Path;
        // key: command for 0x40, 0x4d and 0x57, channel * 256 + command for the others
        Dictionary<int, byte[]> mem = new Dictionary<int, byte[]>();
        // battery registers per channel (pack p's cells under (p + 1) * 256 + register); null: none
        Dictionary<int, byte[]>[] battery = new Dictionary<int, byte[]>[4];
        int channel = 0;
        byte[] reply = new byte[0];

        public static void Refresh()
        {
            lock (simLock)
            {
                string file = Environment.GetEnvironmentVariable(SimVariable);
                string key = null;
                if (!String.IsNullOrEmpty(file) && File.Exists(file))
                {
                    FileInfo fi = new FileInfo(file);
                    key = file + "|" + fi.LastWriteTimeUtc.Ticks + "|" + fi.Length;
                }
                if (key == loadedFile)
                {
                    return;
                }
                chargers = new List<UsbSimCharger>();
                if (key != null)
                {
                    foreach (XElement c in XDocument.Load(file).Root.Elements("Charger"))
                    {
                        chargers.Add(new UsbSimCharger(c));
                    }
                }
                loadedFile = key;
            }
        }

        public static string PathAt(Guid guid, int index)
        {
            lock (simLock)
            {
                if (guid != InterfaceGuid || index < 0 || index >= chargers.Count)
                {
                    return null;
                }
                return chargers[index].Path;
            }
        }

        public static UsbSimCharger Find(string path)
        {
            lock (simLock)
            {
                return chargers.FirstOrDefault(c => c.Path == path);
            }
        }

        public void Request(byte[] req)
        {
            lock (simLock)
            {
                reply = new byte[0];
                if (req.Length < 5)
                {
                    return;
                }
                int addr = req[2] << 8 | req[3];
                byte[] data = null;
                byte result;
                if (req[1] == 0)
                {
                    result = Read(req[0], addr, req[4], out data);
                }
                else
                {
                    result = Write(req[0], addr, req.Skip(5).ToArray());
                }
                reply = new byte[] { req[0], result, req[2], req[3] }.Concat(data ?? new byte[0]).ToArray();
            }
        }

        public int Reply(byte[] buffer, int max)
        {
            lock (simLock)
            {
                int n = Math.Min(max, reply.Length);
                Array.Copy(reply, buffer, n);
                reply = new byte[0];
                return n;
            }
        }

        int Key(int cmd)
        {
            return (cmd == 0x40 || cmd == 0x4d || cmd == 0x57) ? cmd : (channel << 8 | cmd);
        }

        static int CellKey(Dictionary<int, byte[]> bat, int reg)
        {
            return (reg >= 0x53 && reg <= 0x56) ? ((bat[0x33][0] + 1) << 8 | reg) : reg;
        }

        byte Read(byte cmd, int addr, int length, out byte[] data)
        {
            data = null;
            byte[] src;
            if (cmd == 0x81 || cmd == 0x99)
            {
                Dictionary<int, byte[]> bat = battery[channel];
                if (bat == null)
                {
                    return 1;
                }
                if (!bat.TryGetValue((cmd == 0x99) ? 0x99 : CellKey(bat, addr), out src))
                {
                    src = new byte[0];
                }
                addr = (cmd == 0x99) ? addr : 0;
            }
            else if (!mem.TryGetValue(Key(cmd), out src))
            {
                return 2;
            }
            // Bytes past the end of a memory or register read as 0.
            data = new byte[length];
            Array.Copy(src, Math.Min(addr, src.Length), data, 0, Math.Max(0, Math.Min(length, src.Length - addr)));
            return 0;
        }

        byte Write(byte cmd, int addr, byte[] data)
        {
            if (cmd == 0x4f && data.Length == 2 && data[1] < 4)
            {
                channel = data[1];
                return 0;
            }
            if (cmd == 0x80)
            {
                if (battery[channel] == null)
                {
                    return 1;
                }
                battery[channel][CellKey(battery[channel], addr)] = data;
                return 0;
            }
            byte[] reg = mem[Key(0x4e)];
            if (cmd != 0x4e || data.Length == 0)
            {
                return 2;
            }
            if (addr == 0x00)
            {
                Array.Copy(data, 0, mem[0x40], 19 + 8 * channel, Math.Min(8, data.Length));
            }
            else if ((addr == 0x01 || addr == 0x02) && data.Length == 2)
            {
                reg[(addr == 0x01) ? 0x06 : 0x08] = data[1];
            }
            else if (addr == 0x0a && data.Length == 2 && (data[1] == 1 || data[1] == 5))
            {
                reg[0x0b] = (byte)((data[1] == 1) ? (reg[0x0b] | 0x80) : (reg[0x0b] & 0x7f));
            }
            else if (addr == 0x17 && data[0] == 0)
            {
                mem[Key(0x22)] = new byte[0x8e];
                reg[0x16] = 0;
                reg[0x17] = 0;
            }
            else
            {
                return 2;
            }
            return 0;
        }

        UsbSimCharger(XElement c)
        {
            byte[] sys = new byte[64];
            Put(sys, 0, c, "pid", "version", "name:a10", "channels:2", "serial:h4", "disbox");
            byte[] limit = new byte[17];
            Put(limit, 9, c, "powMax:2", "powMin:2", "endVolMax:2", "endVolMin:2");
            byte[] time = new byte[0x134];
            mem[0x40] = sys;
            mem[0x4d] = limit;
            mem[0x57] = time;
            Path = String.Format(@"\\?\usb#vid_0000&pid_{0:x4}#{1:x2}{2:x2}{3:x2}{4:x2}#{5:B}", sys[0], sys[14], sys[15], sys[16], sys[17], InterfaceGuid);

            XElement[] chs = c.Elements("Channel").ToArray();
            for (int ch = 0; ch < 4; ch++)
            {
                XElement x = (ch < chs.Length) ? chs[ch] : new XElement("Channel");
                Put(sys, 19 + 8 * ch, x, "id:a8");
                Put(time, 0x124 + 4 * ch, x, "timeLeft:2");
                byte[] reg = new byte[0x20];
                Put(reg, 0x06, x, "disPow");
                Put(reg, 0x08, x, "disEndVol");
                Put(reg, 0x0b, x, "status");
                Put(reg, 0x16, x, "bmsStat");
                XElement b = x.Element("Battery");
                reg[0x0d] = (byte)((x.Attribute("vmt") != null) ? Num(x.Attribute("vmt").Value) : ((b != null) ? 1 : 0));
                mem[ch << 8 | 0x4e] = reg;
                mem[ch << 8 | 0x22] = Curve(x.Element("Graph"), reg);
                if (b != null)
                {
                    battery[ch] = Battery(b);
                }
            }
        }

        /// <summary>
        /// Battery registers from a Battery element: attributes pid, rcap, cycles, nominalCap, lot,
        /// serial (4 bytes hex), serialString, version, initialCap, shipDate, hiLoadCnt, ffcDate,
        /// userId; three DisRec (date load time temp) and ChgRec (date cur time temp); MinVolCnt
        /// (date count), MinVol (date vol), HiLoadRec (date vol cur temp), LoTemp and HiTemp (date
        /// temp); one Pack (cells="v1 v2 v3 v4", mV) per pack.
        /// </summary>
        static Dictionary<int, byte[]> Battery(XElement b)
        {
            Dictionary<int, byte[]> r = new Dictionary<int, byte[]>();
            r[0x14] = Fields(b, "pid");
            r[0x07] = Fields(b, "rcap");
            r[0x10] = Fields(b, "cycles:2");
            r[0x11] = Fields(b, "nominalCap");
            r[0x12] = Fields(b, "lot:a4");
            r[0x13] = Fields(b, "serial:h4");
            r[0x15] = Fields(b, "version");
            r[0x16] = Fields(b, "initialCap");
            r[0x1b] = Fields(b, "shipDate:2");
            r[0x1c] = Fields(b, "hiLoadCnt:2");
            r[0x2a] = Fields(b, "ffcDate:2");
            r[0x2b] = Fields(b, "userId:a5");
            for (int i = 0; i < 3; i++)
            {
                r[0x1d + i] = Fields(b.Elements("DisRec").ElementAtOrDefault(i), "date:2", "load", "time", "temp");
                r[0x20 + i] = Fields(b.Elements("ChgRec").ElementAtOrDefault(i), "date:2", "cur", "time", "temp");
            }
            r[0x23] = Fields(b.Element("MinVolCnt"), "date:2", "count");
            r[0x24] = Fields(b.Element("MinVol"), "date:2", "vol");
            r[0x25] = Fields(b.Element("HiLoadRec"), "date:2", "vol", "cur", "temp");
            r[0x26] = Fields(b.Element("LoTemp"), "date:2", "temp");
            r[0x27] = Fields(b.Element("HiTemp"), "date:2", "temp");
            r[0x33] = new byte[1];
            r[0x99] = SerialString(b, 16);
            int p = 0;
            foreach (XElement pack in b.Elements("Pack"))
            {
                string[] cells = Words((string)pack.Attribute("cells"));
                for (int i = 0; i < 4; i++)
                {
                    r[(p + 1) << 8 | (0x53 + i)] = Field((i < cells.Length) ? cells[i] : null, "2");
                }
                p++;
            }
            return r;
        }

        /// <summary>
        /// The stored curve from a Graph element: attributes serial, serialString, interval,
        /// vLsb, aLsb, pid, version, initialCap, ffcDate; text "analog current voltage; ..." in
        /// raw counts (12 bits for current and voltage).
        /// </summary>
        static byte[] Curve(XElement g, byte[] reg)
        {
            if (g == null)
            {
                return new byte[0x8e];
            }
            string[][] samples = g.Value.Split(';').Select(Words).Where(s => s.Length == 3).ToArray();
            byte[] m = new byte[0x8e + 4 * samples.Length];
            Put(m, 0, g, "serial:h4");
            Put(m, 13, g, "interval");
            m[15] = 4;
            Put(m, 16, g, "vLsb:2", "aLsb:2");
            m[20] = (byte)(samples.Length >> 8);
            m[21] = (byte)samples.Length;
            Put(m, 0x39, g, "pid", "version", "initialCap");
            Put(m, 0x7a, g, "ffcDate:2");
            SerialString(g, 16).CopyTo(m, 0x7c);
            for (int i = 0; i < samples.Length; i++)
            {
                int ana = Num(samples[i][0]);
                int cur = Num(samples[i][1]);
                int vol = Num(samples[i][2]);
                int at = 0x8e + 4 * i;
                m[at] = (byte)ana;
                m[at + 1] = (byte)(cur >> 4);
                m[at + 2] = (byte)(((cur & 0x0f) << 4) | ((vol >> 8) & 0x0f));
                m[at + 3] = (byte)vol;
            }
            reg[0x17] = m[20];
            return m;
        }

        static string[] Words(string s)
        {
            return (s ?? "").Split(new char[] { ' ', ',', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        static byte[] SerialString(XElement e, int size)
        {
            string s = (string)e.Attribute("serialString") ?? "";
            byte[] b = new byte[size];
            b[0] = (byte)Math.Min(s.Length, size - 1);
            Encoding.ASCII.GetBytes(s, 0, b[0], b, 1);
            return b;
        }

        static void Put(byte[] m, int at, XElement e, params string[] fields)
        {
            Fields(e, fields).CopyTo(m, at);
        }

        /// <summary>
        /// Attribute values of e one after another ("name" one byte, "name:2" 16 bits big-endian,
        /// "name:aN" N ASCII bytes, "name:hN" N bytes in hex); missing ones are zeros.
        /// </summary>
        static byte[] Fields(XElement e, params string[] fields)
        {
            List<byte> b = new List<byte>();
            foreach (string f in fields)
            {
                string[] nf = f.Split(':');
                b.AddRange(Field((e == null) ? null : (string)e.Attribute(nf[0]), (nf.Length > 1) ? nf[1] : ""));
            }
            return b.ToArray();
        }

        static byte[] Field(string value, string fmt)
        {
            int width = (fmt == "") ? 1 : Int32.Parse(fmt.TrimStart('a', 'h'));
            byte[] b = new byte[width];
            if (value == null)
            {
                return b;
            }
            if (fmt.StartsWith("a"))
            {
                byte[] s = Encoding.ASCII.GetBytes(value);
                Array.Copy(s, b, Math.Min(s.Length, width));
            }
            else if (fmt.StartsWith("h"))
            {
                for (int i = 0; i < width; i++)
                {
                    b[i] = Convert.ToByte(value.Substring(2 * i, 2), 16);
                }
            }
            else
            {
                int v = Num(value);
                for (int i = 0; i < width; i++)
                {
                    b[i] = (byte)(v >> (8 * (width - 1 - i)));
                }
            }
            return b;
        }

        /// <summary>
        /// A number: decimal, 0x hex, "major.minor" (one byte, a nibble each) or a date
        /// "yyyy-MM-dd" (7 bits years past 2000, 4 bits month, 5 bits day).
        /// </summary>
        static int Num(string s)
        {
            if (s.Length == 10 && s[4] == '-')
            {
                DateTime d = DateTime.ParseExact(s, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                return (d.Year - 2000) << 9 | d.Month << 5 | d.Day;
            }
            if (s.Contains("."))
            {
                string[] v = s.Split('.');
                return Int32.Parse(v[0]) << 4 | Int32.Parse(v[1]);
            }
            if (s.StartsWith("0x"))
            {
                return Convert.ToInt32(s.Substring(2), 16);
            }
            return Int32.Parse(s, CultureInfo.InvariantCulture);
        }
    }
}
