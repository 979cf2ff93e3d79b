using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using VALNORIX.Types;
using Xunit;

namespace BMS_B7.Tests
{
    /// <summary>
    /// The support classes the adapters rest on: the mDNS answer as EnduraNetDiscovery.mDnsParse
    /// reads it (through Tmds.MDns.DnsMessageReader), and the AdapterCache frmMain keeps.
    /// </summary>
    public class SupportTests
    {
        const string Service = "_valnorix_bms._tcp.local.";

        /// <summary>
        /// Builds a DNS message; Name writes labels and then, if given, a pointer to an earlier
        /// offset, and returns the offset the name starts at.
        /// </summary>
        class Msg
        {
            public List<byte> B = new List<byte>();

            public Msg(ushort flags, int qd, int an, int ar)
            {
                U16(0); U16(flags); U16(qd); U16(an); U16(0); U16(ar);
            }

            public void U16(int v)
            {
                B.Add((byte)(v >> 8));
                B.Add((byte)v);
            }

            public int Name(string labels, int pointer = -1)
            {
                int at = B.Count;
                foreach (string l in labels.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    B.Add((byte)l.Length);
                    B.AddRange(Encoding.ASCII.GetBytes(l));
                }
                if (pointer >= 0)
                {
                    U16(0xc000 | pointer);
                }
                else
                {
                    B.Add(0);
                }
                return at;
            }

            /// <summary>
            /// Record header with cache-flush class and the given data; returns the data offset.
            /// </summary>
            public int Record(int type, byte[] data)
            {
                U16(type); U16(0x8001); U16(0); U16(120); U16(data.Length);
                int at = B.Count;
                B.AddRange(data);
                return at;
            }
        }

        static byte[] Srv(int port, string target)
        {
            List<byte> d = new List<byte> { 0, 0, 0, 0, (byte)(port >> 8), (byte)port };
            foreach (string l in target.Split('.'))
            {
                d.Add((byte)l.Length);
                d.AddRange(Encoding.ASCII.GetBytes(l));
            }
            d.Add(0);
            return d.ToArray();
        }

        /// <summary>
        /// A responder's answer to the program's PTR query: the question echoed, a PTR answer,
        /// then TXT, an SRV of another service, our SRV and an A record, names compressed by
        /// pointers into earlier records.
        /// </summary>
        static byte[] Answer(string service = Service, ushort flags = 0x8400)
        {
            Msg m = new Msg(flags, 1, 1, 4);
            int svc = m.Name(service);
            m.U16(12); m.U16(0x8001);                                   // QU question
            m.Name("", svc);
            // PTR data: "Chg1" + pointer to the service name; the instance name lives here.
            m.U16(12); m.U16(1); m.U16(0); m.U16(120); m.U16(7);
            int inst = m.Name("Chg1", svc);
            m.Name("", inst);
            m.Record(16, Encoding.ASCII.GetBytes("\u0005ver=7\u0008model=X4"));
            m.Name("Printer._ipp._tcp.local");
            m.Record(33, Srv(631, "printer.local"));
            m.Name("", inst);
            int srvData = m.Record(33, Srv(57423, "chg1.local"));
            m.Name("", srvData + 6);
            m.Record(1, new byte[] { 10, 200, 0, 2 });
            return m.B.ToArray();
        }

        [Fact]
        public void MdnsParse_AnswerWithPtrTxtSrvA_GivesHostAddressPort()
        {
            byte[] buf = Answer();
            devTarget dt = new EnduraNetDiscovery().mDnsParse(buf, buf.Length, Service);

            Assert.NotNull(dt);
            Assert.Equal("Chg1", dt.hostName);
            Assert.Equal("Chg1." + Service, dt.instanceName);
            Assert.Equal(IPAddress.Parse("10.200.0.2"), dt.address);
            Assert.Equal(57423, dt.port);
        }

        /// <summary>
        /// Another service, the program's own query heard back and a message cut short give no
        /// target.
        /// </summary>
        [Theory]
        [InlineData("other")]
        [InlineData("query")]
        [InlineData("short")]
        public void MdnsParse_NotOurAnswer_GivesNull(string kind)
        {
            byte[] buf = Answer(kind == "other" ? "_http._tcp.local." : Service,
                (ushort)(kind == "query" ? 0x0000 : 0x8400));
            int len = kind == "short" ? buf.Length - 3 : buf.Length;
            Assert.Null(new EnduraNetDiscovery().mDnsParse(buf, len, Service));
        }

        static AdapterInfo Info(string host, string viewId, string chId = "")
        {
            AdapterInfo ai = new AdapterInfo(host) { ViewID = viewId };
            ai.Channel[0].ChannelId = chId;
            return ai;
        }

        [Fact]
        public void AdapterCache_KeepsViewOrderAndLimit_FindsByHostName()
        {
            AdapterInfo[] usb = { Info("u2", "B"), Info("u1", "A", "2") };
            AdapterInfo[] net = { Info("n1", "A", "1"), Info("n3", "C") };
            AdapterCache ac = new AdapterCache(3, usb, net);

            Assert.Equal(new[] { "n1", "u1", "u2" }, Enumerable.Range(0, ac.Count).Select(i => ac[i].hostName));
            Assert.Same(usb[1], ac["u1"]);
            Assert.Null(ac["n3"]);

            AdapterInfo moved = Info("n1", "Z");
            ac["n1"] = moved;
            ac["n3"] = Info("n3", "0");
            ac.Sort();
            Assert.Equal(new[] { "u1", "u2", "n1" }, Enumerable.Range(0, ac.Count).Select(i => ac[i].hostName));
            Assert.Same(moved, ac["n1"]);

            ac.Clear();
            Assert.Equal(0, ac.Count);
            Assert.Null(ac["u1"]);
        }
    }
}
