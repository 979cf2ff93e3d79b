// Stand-in for the network battery chargers (ESC-2i, product ID 0x3A) that BMS_B7 reaches through
// NetAdapters. No charger exists here: this program plays one charger per XML file named on the
// command line (examples in stubs/net-chargers/). It answers the mDNS PTR query for
// _valnorix_bms._tcp.local. with the PTR, SRV and A records of each charger, and serves the
// commands EnduraNetSession sends on TCP port 57423 of each charger's address, with the replies
// laid out at the offsets that class reads (result word at 0-1, payload length at 4-5, data from
// 6). What is written (name, network and Wi-Fi settings, time zone and time, BMS start, channel
// selection) is kept in memory while it runs. Run it inside the bms_chg namespace (stubs/netns).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using BMS_B7;

namespace NetCharger
{
    class Charger
    {
        public const int Port = 57423;
        public readonly XElement X;
        public readonly IPAddress Address;
        public readonly string HostName;
        readonly XElement[] channels;
        readonly object sync = new object();
        int selected;

        // Commands whose length word counts a payload that follows; for the others it is the reply
        // length asked for.
        static readonly Command[] writes = { Command.NetworkInfoWrite, Command.WifiInfoWrite,
            Command.ChargerNameWrite, Command.TimezoneWrite, Command.DaytimeWrite,
            Command.SelectChannel, Command.BmsStartWrite };

        public Charger(XElement x)
        {
            X = x;
            Address = IPAddress.Parse(S(x, "Address"));
            HostName = S(x, "HostName");
            channels = x.Elements("Channel").ToArray();
        }

        // ---- XML values: elements or attributes, numbers decimal or 0x hex ----
        static string S(XElement e, string name)
        {
            if (e == null) return "";
            var v = (string)e.Element(name) ?? (string)e.Attribute(name);
            return v == null ? "" : v.Trim();
        }
        static int N(XElement e, string name)
        {
            string v = S(e, name);
            if (v == "") return 0;
            return v.StartsWith("0x") ? Convert.ToInt32(v.Substring(2), 16) : int.Parse(v);
        }
        static void Set(XElement e, string name, object v)
        {
            e.SetElementValue(name, v);
        }
        // Packed date word: years past 2000 in the top 7 bits, month in 4, day in 5.
        static int Date(XElement e, string name)
        {
            string v = S(e, name);
            if (v == "") return 0;
            DateTime d = DateTime.ParseExact(v, "yyyy-MM-dd", CultureInfo.InvariantCulture);
            return ((d.Year - 2000) << 9) | (d.Month << 5) | d.Day;
        }
        static byte[] Ip(XElement e, string name)
        {
            string v = S(e, name);
            return v == "" ? new byte[4] : IPAddress.Parse(v).GetAddressBytes();
        }

        // ---- reply layout ----
        static byte[] Reply(int len, int result = 0)
        {
            byte[] r = new byte[6 + len];
            Le(r, 0, result);
            Le(r, 4, len);
            return r;
        }
        static void Le(byte[] r, int off, int v) { r[off] = (byte)v; r[off + 1] = (byte)(v >> 8); }
        static void Be(byte[] r, int off, int v) { r[off] = (byte)(v >> 8); r[off + 1] = (byte)v; }
        static void Bytes(byte[] r, int off, byte[] b) { Array.Copy(b, 0, r, off, b.Length); }
        // A length byte at off, then at most max ASCII bytes.
        static void LStr(byte[] r, int off, string s, int max)
        {
            byte[] b = Encoding.ASCII.GetBytes(s);
            int n = Math.Min(b.Length, max);
            r[off] = (byte)n;
            Array.Copy(b, 0, r, off + 1, n);
        }
        // A zero-terminated string in a field of size bytes.
        static void ZStr(byte[] r, int off, string s, int size)
        {
            byte[] b = Encoding.ASCII.GetBytes(s);
            Array.Copy(b, 0, r, off, Math.Min(b.Length, size - 1));
        }
        static string ZStr(byte[] q, int off, int size)
        {
            int n = 0;
            while (n < size && off + n < q.Length && q[off + n] != 0) n++;
            return Encoding.ASCII.GetString(q, off, n);
        }
        static string IpStr(byte[] q, int off)
        {
            return new IPAddress(new[] { q[off], q[off + 1], q[off + 2], q[off + 3] }).ToString();
        }

        public static bool HasPayload(byte cmd)
        {
            return writes.Contains((Command)cmd);
        }

        public byte[] Handle(byte[] q)
        {
            lock (sync)
            {
                int want = q[4] | (q[5] << 8);
                XElement ch = channels[selected];
                XElement bat = ch.Element("Battery");
                XElement net = X.Element("Network");
                XElement wifi = X.Element("Wifi");
                byte[] r;
                switch ((Command)q[0])
                {
                    case Command.ChargerInfoRead:
                        r = Reply(48);
                        LStr(r, 6, S(X, "Serial"), 13);
                        Le(r, 20, N(X, "ProductId"));
                        Le(r, 22, channels.Length);
                        r[24] = (byte)N(X, "VersionL");
                        r[25] = (byte)N(X, "VersionH");
                        Le(r, 30, Date(X, "ManufactureDate"));
                        LStr(r, 36, S(X, "Name"), 16);
                        return r;
                    case Command.NetworkInfoRead:
                        r = Reply(50);
                        Bytes(r, 18, Ip(net, "Ip"));
                        Bytes(r, 22, Ip(net, "Mask"));
                        Bytes(r, 26, Ip(net, "Gateway"));
                        Bytes(r, 30, Ip(net, "Dns"));
                        r[34] = (byte)N(net, "Dhcp");
                        return r;
                    case Command.NetworkInfoWrite:
                        Set(net, "Ip", IpStr(q, 18));
                        Set(net, "Mask", IpStr(q, 22));
                        Set(net, "Gateway", IpStr(q, 26));
                        Set(net, "Dns", IpStr(q, 30));
                        Set(net, "Dhcp", q[34]);
                        Log("network <- {0}/{1} gw {2} dns {3} dhcp {4}", S(net, "Ip"), S(net, "Mask"), S(net, "Gateway"), S(net, "Dns"), q[34]);
                        return Reply(0);
                    case Command.WifiInfoRead:
                        r = Reply(96);
                        ZStr(r, 6, S(wifi, "Ssid"), 32);
                        ZStr(r, 38, S(wifi, "Password"), 64);
                        return r;
                    case Command.WifiInfoWrite:
                        Set(wifi, "Ssid", ZStr(q, 6, 32));
                        Set(wifi, "Password", ZStr(q, 38, 64));
                        Log("wifi <- ssid '{0}'", S(wifi, "Ssid"));
                        return Reply(0);
                    case Command.ChargerNameWrite:
                        Set(X, "Name", Encoding.ASCII.GetString(q, 7, Math.Min(q[6], q.Length - 7)));
                        Log("name <- '{0}'", S(X, "Name"));
                        return Reply(0);
                    case Command.TimezoneWrite:
                        Set(X, "TimeZone", (short)(q[6] | (q[7] << 8)));
                        Log("time zone <- {0}", S(X, "TimeZone"));
                        return Reply(0);
                    case Command.DaytimeWrite:
                        Set(X, "Time", new DateTime(1980 + q[11], q[10], q[9], q[8], q[7], q[6]).ToString("s"));
                        Log("time <- {0}", S(X, "Time"));
                        return Reply(0);
                    case Command.SelectChannel:
                        if (q[2] >= channels.Length) return Reply(0, 1);
                        selected = q[2];
                        return Reply(0);
                    case Command.ChannelStatusRead:
                        r = Reply(28);
                        r[23] = (byte)(S(ch, "DisBox") == "true" ? 0x01 : 0xdd);
                        r[28] = (byte)N(ch, "Status");
                        r[29] = (byte)N(ch, "BmsCode");
                        return r;
                    case Command.BatteryDataReq:
                        return Reply(0);
                    case Command.BatteryDataRead:
                        return BatteryData(bat);
                    case Command.LogHeaderRead:
                        return LogHeader(bat, Records(ch), N(ch.Element("Log"), "Interval"));
                    case Command.LogRecRead:
                        {
                            int[][] recs = Records(ch);
                            int off = q[2] | (q[3] << 8), n = want / 18;
                            if (off + n > recs.Length) return Reply(want, 2);
                            r = Reply(n * 18);
                            for (int i = 0; i < n; i++)
                            {
                                Le(r, 6 + i * 18, recs[off + i][0]);
                                Le(r, 8 + i * 18, recs[off + i][1]);
                            }
                            return r;
                        }
                    case Command.BmsStartWrite:
                        // Recording starts with the charge: status 3 (charge, BMS recording).
                        Set(ch, "Status", 3);
                        Set(ch, "BmsCode", 0);
                        Set(ch, "BmsStart", string.Format("pow {0} evol {1}", q[7], q[8]));
                        Log("ch{0} BMS start <- {1}", selected, S(ch, "BmsStart"));
                        return Reply(0);
                    default:
                        return Reply(HasPayload(q[0]) ? 0 : want, 1);
                }
            }
        }

        // Stored log: "mV,mA" pairs separated by white space, current signed.
        static int[][] Records(XElement ch)
        {
            string v = S(ch.Element("Log"), "Records");
            return v.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split(',').Select(int.Parse).ToArray()).ToArray();
        }

        static byte[] BatteryData(XElement b)
        {
            byte[] r = Reply(0x94);
            int type = N(b, "Type");
            r[6] = (byte)type;
            LStr(r, 8, S(b, "Serial"), 15);
            if (type == (int)BtType.VmtIbat)
            {
                // Digital battery: words big-endian.
                r[31] = (byte)N(b, "RemainingCap");
                Be(r, 44, N(b, "Cycles"));
                r[46] = (byte)N(b, "NominalCap");
                ZStr(r, 47, S(b, "Lot"), 5);
                r[55] = (byte)N(b, "ProductId");
                r[56] = (byte)N(b, "Version");
                r[57] = (byte)N(b, "InitialCap");
                Be(r, 65, N(b, "HighLoadCount"));
                int i = 0;
                foreach (var d in b.Elements("Discharge").Take(3))
                {
                    Be(r, 67 + i * 5, Date(d, "Date"));
                    r[69 + i * 5] = (byte)N(d, "Load"); r[70 + i * 5] = (byte)N(d, "Time"); r[71 + i * 5] = (byte)N(d, "Temp");
                    i++;
                }
                i = 0;
                foreach (var c in b.Elements("Charge").Take(3))
                {
                    Be(r, 82 + i * 5, Date(c, "Date"));
                    r[84 + i * 5] = (byte)N(c, "Cur"); r[85 + i * 5] = (byte)N(c, "Time"); r[86 + i * 5] = (byte)N(c, "Temp");
                    i++;
                }
                XElement e = b.Element("Imbalance");
                Be(r, 97, Date(e, "Date")); r[99] = (byte)N(e, "Count");
                e = b.Element("MinVoltage");
                Be(r, 100, Date(e, "Date")); r[102] = (byte)N(e, "Vol");
                e = b.Element("HighLoad");
                Be(r, 103, Date(e, "Date")); r[105] = (byte)N(e, "Vol"); r[106] = (byte)N(e, "Cur"); r[107] = (byte)N(e, "Temp");
                e = b.Element("LowTemp");
                Be(r, 108, Date(e, "Date")); r[110] = (byte)N(e, "Temp");
                e = b.Element("HighTemp");
                Be(r, 111, Date(e, "Date")); r[113] = (byte)N(e, "Temp");
                Be(r, 120, Date(b, "FirstCharge"));
                ZStr(r, 122, S(b, "UserId"), 6);
                int[] cells = S(b, "Cells").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
                for (int k = 0; k < cells.Length && k < 4; k++) Le(r, 146 + k * 2, cells[k]);
            }
            else if (type == (int)BtType.VmtSbat)
            {
                // Map battery: words little-endian, capacities in mAh (Mode bit 15) or mWh.
                Le(r, 30, N(b, "Mode"));
                Le(r, 54, N(b, "RemainingCap"));
                Le(r, 62, N(b, "TimeLeft"));
                Le(r, 72, N(b, "InitialCap"));
                Le(r, 74, N(b, "DesignVoltage"));
                LStr(r, 82, S(b, "Maker"), 15);
                LStr(r, 98, S(b, "Model"), 15);
            }
            return r;
        }

        static byte[] LogHeader(XElement b, int[][] recs, int interval)
        {
            byte[] r = Reply(222);
            int type = N(b, "Type");
            Le(r, 0x0a, recs.Length);
            r[0x18] = (byte)interval;
            r[0x46] = (byte)type;
            LStr(r, 0x48, S(b, "Serial"), 15);
            if (type == (int)BtType.VmtIbat)
            {
                r[119] = (byte)N(b, "ProductId");
                r[120] = (byte)N(b, "Version");
                r[121] = (byte)N(b, "InitialCap");
                Be(r, 0xb8, Date(b, "FirstCharge"));
            }
            else if (type == (int)BtType.VmtSbat)
            {
                Le(r, 94, N(b, "Mode"));
                Le(r, 136, N(b, "RemainingCap"));
                Le(r, 138, N(b, "DesignVoltage"));
                LStr(r, 146, S(b, "Maker"), 15);
                LStr(r, 162, S(b, "Model"), 15);
            }
            return r;
        }

        void Log(string fmt, params object[] args)
        {
            Console.WriteLine(HostName + ": " + string.Format(fmt, args));
        }

        // ---- TCP ----
        public void Serve()
        {
            TcpListener l = new TcpListener(Address, Port);
            l.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient c = l.AcceptTcpClient();
                    new Thread(() => Session(c)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        static byte[] ReadFull(Stream s, int n)
        {
            byte[] b = new byte[n];
            for (int got = 0, k; got < n; got += k)
            {
                k = s.Read(b, got, n - got);
                if (k == 0) return null;
            }
            return b;
        }

        void Session(TcpClient c)
        {
            try
            {
                using (c)
                using (NetworkStream s = c.GetStream())
                {
                    byte[] h;
                    while ((h = ReadFull(s, 6)) != null)
                    {
                        byte[] p = ReadFull(s, HasPayload(h[0]) ? h[4] | (h[5] << 8) : 0);
                        if (p == null) return;
                        byte[] r = Handle(h.Concat(p).ToArray());
                        s.Write(r, 0, r.Length);
                    }
                }
            }
            catch (IOException) { }
            catch (SocketException) { }
        }

        // ---- mDNS answer: PTR, SRV and A in one response ----
        public byte[] MdnsAnswer()
        {
            const string svc = "_valnorix_bms._tcp.local";
            string inst = HostName + "." + svc, host = HostName + ".local";
            var m = new List<byte> { 0, 0, 0x84, 0, 0, 0, 0, 1, 0, 0, 0, 2 };
            Record(m, svc, 12, 1, Name(inst));
            Record(m, inst, 33, 0x8001, new byte[] { 0, 0, 0, 0, Port >> 8, Port & 0xff }.Concat(Name(host)));
            Record(m, host, 1, 0x8001, Address.GetAddressBytes());
            return m.ToArray();
        }
        static IEnumerable<byte> Name(string s)
        {
            var b = new List<byte>();
            foreach (string l in s.Split('.'))
            {
                b.Add((byte)l.Length);
                b.AddRange(Encoding.ASCII.GetBytes(l));
            }
            b.Add(0);
            return b;
        }
        static void Record(List<byte> m, string name, int type, int cls, IEnumerable<byte> data)
        {
            byte[] d = data.ToArray();
            m.AddRange(Name(name));
            m.AddRange(new byte[] { (byte)(type >> 8), (byte)type, (byte)(cls >> 8), (byte)cls, 0, 0, 0, 120,
                (byte)(d.Length >> 8), (byte)d.Length });
            m.AddRange(d);
        }
    }

    static class Program
    {
        // True for a query (not a response) asking PTR or ANY of the service.
        static bool IsServiceQuery(byte[] b, int n)
        {
            if (n < 12 || (b[2] & 0x80) != 0) return false;
            int p = 12;
            for (int q = (b[4] << 8) | b[5]; q > 0; q--)
            {
                var labels = new List<string>();
                while (p < n && b[p] != 0 && (b[p] & 0xc0) == 0)
                {
                    if (p + 1 + b[p] > n) return false;
                    labels.Add(Encoding.ASCII.GetString(b, p + 1, b[p]));
                    p += 1 + b[p];
                }
                p += (p < n && b[p] != 0) ? 2 : 1;      // compression pointer or root label
                if (p + 4 > n) return false;
                int type = (b[p] << 8) | b[p + 1];
                p += 4;
                if (string.Join(".", labels).ToLowerInvariant() == "_valnorix_bms._tcp.local" && (type == 12 || type == 255))
                    return true;
            }
            return false;
        }

        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: mono NetCharger.exe charger.xml [charger.xml ...]");
                return 2;
            }
            List<Charger> chargers = args.Select(a => new Charger(XDocument.Load(a).Root)).ToList();
            foreach (Charger c in chargers) c.Serve();

            IPAddress group = IPAddress.Parse("224.0.0.251");
            Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            s.Bind(new IPEndPoint(IPAddress.Any, 5353));
            foreach (IPAddress a in chargers.Select(c => c.Address).Distinct())
            {
                // Addresses on one interface join the group once; the later joins fail.
                try { s.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(group, a)); }
                catch (SocketException) { }
            }
            s.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, 1);
            s.MulticastLoopback = false;
            Console.WriteLine("NetCharger ready: " + string.Join(", ", chargers.Select(c => c.HostName + "@" + c.Address)));

            byte[] buf = new byte[9000];
            while (true)
            {
                EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                int n = s.ReceiveFrom(buf, ref from);
                if (!IsServiceQuery(buf, n)) continue;
                foreach (Charger c in chargers)
                {
                    s.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, c.Address.GetAddressBytes());
                    s.SendTo(c.MdnsAnswer(), new IPEndPoint(group, 5353));
                }
            }
        }
    }
}
