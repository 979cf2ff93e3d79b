/*
 * Talks to a networked charger over one TCP connection using a small request/response framing.
 * Every request and reply starts with a 6-byte header whose bytes 4-5 hold the little-endian
 * payload length, and each reply's first two bytes hold a device result code. Open connects within
 * a timeout; each public command then builds a header plus payload, Request writes it and reads
 * until the size announced in the reply header is met, and the command checks the result and
 * copies fixed-offset fields into the caller's setting, channel, battery or graph objects.
 * LastError and SockError keep the cause of the latest failure alongside the thrown exception.
 * LogHeaderRead reads the channel state that ChannelStatusRead writes, so the status read should
 * come first.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Net;
using System.IO;
using System.Windows.Forms;

using VALNORIX.Tools;

namespace BMS_B7
{
    /// <summary>
    /// Wraps one TcpClient that lives for the whole session. Close, Cancel and Dispose all close
    /// it, and only the constructor creates one, so a closed session cannot connect again and a new
    /// instance is needed to reconnect.
    /// </summary>
    public class EnduraNetSession : IDisposable
    {
        /// <summary>
        /// Created once in the constructor and shared by every command; all traffic goes through
        /// its single stream.
        /// </summary>
        private TcpClient tClient;
        /// <summary>
        /// Receive chunk buffer of 2048 bytes reused by every read. It limits the size of one read
        /// call, not of a reply, because streamRead appends chunks into a MemoryStream. Because it
        /// is a field, two requests on the same session must not run at the same time.
        /// </summary>
        private byte[] rBuff;

        /// <summary>
        /// Milliseconds to wait for the connect, for each write and for each read chunk. The limit
        /// applies per operation, so a reply arriving in several chunks can take several times this
        /// long in total.
        /// </summary>
        private int time_out;
        /// <summary>
        /// Kept as text because Connect parses it, and reused in timeout messages; every Open
        /// overload sets it before connecting.
        /// </summary>
        private string destIP;
        private int destPort;

        /// <summary>
        /// Holds either a NetErr code for transport, size or missing-reply failures, or the device
        /// result word from reply bytes 0-1. A successful command leaves it 0, because the result
        /// word it stores last is 0.
        /// </summary>
        private int lastError;
        /// <summary>
        /// Socket error code of the last SocketException, or 0 when the latest failure was not a
        /// socket error.
        /// </summary>
        private int sockError;
        /// <summary>
        /// Set only by Cancel and never cleared, so it stays true for the rest of the session.
        /// </summary>
        private bool isCancel;

        //private
        private void Connect()
        {
            // Connects with a bounded wait. The address text is parsed first, then an asynchronous
            // connect is started and its wait handle is given time_out milliseconds; on success
            // EndConnect completes the connection, and on expiry a TimeoutException is raised.
            // Every failure records the connect code in lastError before rethrowing, so callers
            // can read LastError after catching.
            IPAddress adr;

            try
            {
                // IPAddress.Parse throws for null or malformed text; the catch below turns that
                // into the connect code with sockError 0 before the client is touched.
                adr = IPAddress.Parse(this.destIP);
            }
            catch (Exception ex)
            {
                lastError = (int)NetErr.c_connect;
                sockError = 0;
                throw ex;
            }
            IAsyncResult r = this.tClient.BeginConnect(adr, this.destPort,
                                                        null, null);
            // The handle is taken once so the finally block can close it on every path, including
            // the timeout throw.
            System.Threading.WaitHandle wh = r.AsyncWaitHandle;

            try
            {
                // WaitOne returns false when time_out elapses before the connect completes.
                if (!r.AsyncWaitHandle.WaitOne(
                    TimeSpan.FromMilliseconds(this.time_out),
                    false))
                {
                    // timeout
                    throw new TimeoutException(
                        string.Format("time out {0}:{1}", this.destIP, this.destPort));
                }
                // EndConnect is what surfaces a refused or failed connection as a SocketException,
                // so it must run even after the wait has signalled.
                this.tClient.EndConnect(r);
            }
            catch (SocketException se)
            {
                // A SocketException keeps its own code in sockError, so the caller can tell one
                // socket failure from another.
                lastError = (int)NetErr.c_connect;
                sockError = se.ErrorCode;
                throw se;
            }
            catch (Exception ex)
            {
                // Reached for the TimeoutException raised above as well as for other errors; all
                // are reported as connect failures with no socket code.
                lastError = (int)NetErr.c_connect;
                sockError = 0;
                throw ex;
            }
            finally
            {
                // Closing the handle here frees it whether the wait succeeded, timed out or
                // EndConnect threw.
                wh.Close();
            }
        }
        /// <summary>
        /// Blocking connect with no time_out bound: it waits as long as the socket's own connect
        /// attempt takes, and records errors the same way Connect does.
        /// </summary>
        private void Connect_()
        {
            try
            {
                IPAddress adr = IPAddress.Parse(this.destIP);
                this.tClient.Connect(adr, this.destPort);
            }
            catch (SocketException se)
            {
                lastError = (int)NetErr.c_connect;
                sockError = se.ErrorCode;
                throw se;
            }
            catch (Exception ex)
            {
                lastError = (int)NetErr.c_connect;
                sockError = 0;
                throw ex;
            }
        }
        /// <summary>
        /// Closes the shared client; any operation still pending on its stream then ends with an
        /// exception that its own catch records.
        /// </summary>
        private void Disconect()
        {
            this.tClient.Close();
        }
        /// <summary>
        /// Sends the whole request in one asynchronous write bounded by time_out. A timeout raises
        /// EnduraNetException, which the general catch records as the write code with sockError 0.
        /// </summary>
        private void streamWrite(NetworkStream ns, byte[] req)
        {
            IAsyncResult r = ns.BeginWrite(req, 0, req.Length, null, null);
            System.Threading.WaitHandle wh = r.AsyncWaitHandle;

            try
            {
                if (!r.AsyncWaitHandle.WaitOne(
                    TimeSpan.FromMilliseconds(this.time_out),
                    false))
                {
                    // timeout
                    throw new EnduraNetException(
                        string.Format("time out {0}:{1}", this.destIP, this.destPort));
                }
                // EndWrite rethrows any failure of the send, for example when the connection has
                // already been closed.
                ns.EndWrite(r);
            }
            catch (SocketException se)
            {
                lastError = (int)NetErr.c_write;
                sockError = se.ErrorCode;
                throw se;
            }
            catch (Exception ex)
            {
                lastError = (int)NetErr.c_write;
                sockError = 0;
                throw ex;
            }
            finally
            {
                wh.Close();
            }
        }
        /// <summary>
        /// Reads one reply by appending chunks of up to 2048 bytes to a MemoryStream until the
        /// total reaches the size announced in the reply header. The header's bytes 4-5 give the
        /// payload length, and 6 is added for the header itself. For example, a header announcing
        /// 96 makes the loop run until 102 bytes are gathered, whether they arrive in one chunk or
        /// several.
        /// </summary>
        private void streamRead(NetworkStream ns, out byte[] res)
        {
            try
            {
                int readSize;

                using (MemoryStream ms = new MemoryStream())
                {
                    long tsize = 0;
                    do
                    {
                        // Each chunk gets its own time_out wait, so the limit restarts for every
                        // chunk.
                        IAsyncResult r = ns.BeginRead(this.rBuff, 0, this.rBuff.Length, null, null);
                        System.Threading.WaitHandle wh = r.AsyncWaitHandle;
                        try
                        {
                            // Wait until a message is returned for this asynchronous request.
                            if (!r.AsyncWaitHandle.WaitOne(
                                TimeSpan.FromMilliseconds(this.time_out),
                                false))
                            {
                                // timeout
                                throw new EnduraNetException(
                                    string.Format("time out {0}:{1}", this.destIP, this.destPort));
                            }
                            // EndRead returns the number of bytes actually received, which may be
                            // fewer than the buffer holds and fewer than the reply.
                            readSize = ns.EndRead(r);
                        }
                        finally
                        {
                            wh.Close();
                        }

                        // Zero means the peer closed the connection. The loop stops and the bytes
                        // gathered so far become the reply, which the calling command's length
                        // check then rejects if it is too short.
                        if (readSize == 0)
                            break;                          // disconnected

                        // The size is learned only from the first chunk, and only when that chunk
                        // holds the whole 6-byte header. If the first chunk is shorter, tsize
                        // stays 0, the while test fails and the loop ends after that chunk.
                        if ((tsize == 0) && (readSize >= 6))
                        {
                            // Bytes 4-5 are read little-endian; for example 0xDE 0x00 gives 222,
                            // so tsize becomes 228.
                            tsize = cbuf.GetWord(this.rBuff, 4, cbuf.Endian.Little);
                            tsize += 6;                     // add header size
                        }
                        // The chunk is appended after the size check, so the header stays part of
                        // the returned reply and callers count their offsets from the start of the
                        // header.
                        ms.Write(this.rBuff, 0, readSize);

                    } while (tsize > ms.Length);

                    // Any bytes received past tsize in the last chunk stay in the result.
                    res = ms.ToArray();
                }
            }
            catch (SocketException se)
            {
                lastError = (int)NetErr.c_read;
                sockError = se.ErrorCode;
                throw se;
            }
            catch (Exception ex)
            {
                lastError = (int)NetErr.c_read;
                sockError = 0;
                throw ex;
            }
        }
        /// <summary>
        /// Runs one exchange: the request is written, then exactly one reply is read from the same
        /// stream. Nothing pairs a reply with its request except this order, so exchanges on one
        /// session must not overlap.
        /// </summary>
        private void Request(byte[] req, out byte[] res)
        {
            NetworkStream ns = this.tClient.GetStream();

            this.streamWrite(ns, req);
            this.streamRead(ns, out res);
        }
        /// <summary>
        /// Closes the client whether it is called from Dispose or from the finalizer; the disposing
        /// flag is not consulted.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            this.tClient.Close();
        }

        //public
        public EnduraNetSession(int to)
        {
            this.rBuffReset();

            // The client is created unconnected. One of the Open overloads must succeed before any
            // command, because Request takes its stream from this client.
            this.tClient = new TcpClient();
            this.rBuff = new byte[0x800];               // 2k
            this.sockError = 0;
            this.lastError = 0;
            // The value is in milliseconds and can be changed later through TimeOut.
            this.time_out = to;
            this.isCancel = false;
        }
        /// <summary>
        /// Runs only if Dispose was not called, because Dispose suppresses finalization.
        /// </summary>
        ~EnduraNetSession()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            // Closes the client, then tells the runtime that the finalizer no longer needs to run.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        public int LastError
        {
            get { return this.lastError; }
        }
        public int SockError
        {
            get { return this.sockError; }
        }
        public bool IsCancel
        {
            get { return this.isCancel; }
        }
        /// <summary>
        /// Replaces the receive buffer with a new zeroed 2048-byte array. It must not be called
        /// during a read, because streamRead copies each chunk out of this.rBuff after the read
        /// completes and would then copy from the new empty array.
        /// </summary>
        public void rBuffReset()
        {
            this.rBuff = new byte[0x800];               // 2k
        }
        public int TimeOut
        {
            // A new value applies to the next connect, write or read wait, not to one that is
            // already waiting.
            get { return this.time_out; }
            set { this.time_out = value; }
        }
        /// <summary>
        /// Records the endpoint and connects within time_out. The string must be a literal IP
        /// address, because Connect parses it with IPAddress.Parse, which does no name lookup.
        /// </summary>
        public void Open(string ipaddr, int port)
        {
            this.destIP = ipaddr;
            this.destPort = port;
            this.Connect();
        }
        public void Open(IPAddress ipaddr, int port)
        {
            // The address is turned into text here and parsed back in Connect, so every overload
            // goes through the same path.
            this.destIP = ipaddr.ToString();
            this.destPort = port;
            this.Connect();
        }
        public void Open(IPEndPoint ipendp)
        {
            this.destIP = ipendp.Address.ToString();
            this.destPort = ipendp.Port;
            this.Connect();
        }
        /// <summary>
        /// Marks the session cancelled and closes the connection, which makes a command still
        /// waiting on the stream end with an exception. The session cannot be used again
        /// afterwards.
        /// </summary>
        public void Cancel()
        {
            this.isCancel = true;
            this.Disconect();
        }
        /// <summary>
        /// Closes the connection the same way Cancel does, but leaves IsCancel unchanged.
        /// </summary>
        public void Close()
        {
            this.Disconect();
        }

        // network
        public void WifiInfoRead(NetworkSetting ns)
        {
            // Requests the stored network name and key. The header asks for a 96-byte payload, so
            // a valid reply is at least 102 bytes. The name comes from the 32 bytes at offset 6
            // and the key from the 64 bytes at 38, the same layout WifiInfoWrite sends.
            byte[] res;
            byte[] req = new byte[6];

            req[0] = (byte)Command.WifiInfoRead;
            req[1] = 0;
            req[2] = 0;
            req[3] = 0;
            req[4] = 96;
            req[5] = 0;

            this.Request(req, out res);

            // A code already held in lastError is kept; only a zero value is replaced with the
            // generic internal error. Every command repeats this check.
            if (res == null)
            {
                if (this.lastError == 0) { this.lastError = (int)NetErr.i_err; }
                throw new EnduraNetException("read wifiinfo fail.");
            }

            // The length check comes before any offset is read, so a short reply fails here with
            // the packet-size code rather than with an index error further down.
            if (res.Length < 102)
            {
                this.lastError = (int)NetErr.c_packetSize;
                throw new EnduraNetException("read wifiinfo packe size fail.");
            }

            // The device result word replaces lastError, so a success resets it to 0, and a
            // nonzero result is both stored and shown in the exception message.
            this.lastError = cbuf.GetWord(res, 0, cbuf.Endian.Little);
            if (this.lastError != 0)
            {
                throw new EnduraNetException(String.Format("read wifiinfo fail. result:{0}", this.lastError));
            }

            ns.ssid = cbuf.GetString(res, 6, 32);
            ns.password = cbuf.GetString(res, 38, 64);
        }
        public void NetworkInfoRead(NetworkSetting ns)
        {
            // Reads the wired settings, a 50-byte payload (56 bytes in all). It copies four 4-byte
            // IPv4 addresses from bytes 18-33 in address, mask, gateway and DNS order, plus the
            // DHCP flag at byte 34; bytes 6-17 are not used.
            byte[] res;
            byte[] req = new byte[6];

            req[0] = (byte)Command.NetworkInfoRead;
            req[1] = 0;
            req[2] = 0;
            req[3] = 0;
            req[4] = 50;
            req[5] = 0;

            this.Request(req, out res);

            if (res == null)
            {
                if (this.lastError == 0) { this.lastError = (int)NetErr.i_err; }
                throw new EnduraNetException("read netinfo fail.");
            }

            if (res.Length < 56)
            {
                this.lastError = (int)NetErr.c_packetSize;
                throw new EnduraNetException("read netinfo packe size fail.");
            }

            this.lastError = cbuf.GetWord(res, 0, cbuf.Endian.Little);
            if (this.lastError != 0)
            {
                throw new EnduraNetException(String.Format("read netinfo fail. result:{0}", this.lastError));
            }

            // Each address keeps its wire order, so the byte at the lowest offset becomes element
            // 0, the first octet.
            ns.ipaddr[0] = res[18];
            ns.ipaddr[1] = res[19];
            ns.ipaddr[2] = res[20];
            ns.ipaddr[3] = res[21];
            ns.netmask[0] = res[22];
            ns.netmask[1] = res[23];
            ns.netmask[2] = res[24];
            ns.netmask[3] = res[25];
            ns.geteway[0] = res[26];
            ns.geteway[1] = res[27];
            ns.geteway[2] = res[28];
            ns.geteway[3] = res[29];
            ns.dns[0] = res[30];
            ns.dns[1] = res[31];
            ns.dns[2] = res[32];
            ns.dns[3] = res[33];
            ns.dhcp = res[34];
        }

        // charger
        public void ChargerInfoRead(devTarget mt)
        {
            // Reads a 48-byte payload (54 bytes in all) describing the charger and writes it into
            // mt. Every field sits at a fixed offset counted from the start of the reply header.
            byte[] res;
            byte[] req = new byte[6];

            req[0] = (byte)Command.ChargerInfoRead;
            req[1] = 0;
            req[2] = 0;
            req[3] = 0;
            req[4] = 48;
            req[5] = 0;

            this.Request(req, out res);

            if (res == null)
            {
                if (this.lastError == 0) { this.lastError = (int)NetErr.i_err; }
                throw new EnduraNetException("read chinfo fail.");
            }

            if (res.Length < 54)
            {
                this.lastError = (int)NetErr.c_packetSize;
                throw new EnduraNetException("read chinfo packe size fail.");
            }

            this.lastError = cbuf.GetWord(res, 0, cbuf.Endian.Little);
            if (this.lastError != 0)
            {
                throw new EnduraNetException(String.Format("read chinfo fail. result:{0}", this.lastError));
            }

            // The serial length byte is capped at 13, so the serial occupies at most bytes 7-19
            // and cannot run into the product id at 20. For example, a length byte of 20 reads
            // only 13 characters.
            int serial_len = cbuf.GetByte(res, 6);
            if (serial_len > 14 - 1)
                serial_len = 14 - 1;            // max 13
            mt.serial = cbuf.GetSerialStr(res, 7, serial_len);
            mt.productId = cbuf.GetWord(res, 20, cbuf.Endian.Little);
            mt.maxCh = cbuf.GetWord(res, 22, cbuf.Endian.Little);
            // The two version bytes are stored low byte first: byte 25 is the high part and byte
            // 24 the low part.
            mt.ver_h = cbuf.GetByte(res, 25);
            mt.ver_l = cbuf.GetByte(res, 24);
            mt.manudate = cbuf.GetWord(res, 30, cbuf.Endian.Little);

            // The name length is capped at 16, so the read ends by byte 52, inside the 54-byte
            // minimum checked above.
            byte len_max = cbuf.GetByte(res, 36);   // max 16
            if (len_max > 16)
                len_max = 16;
            mt.chargerName = cbuf.GetString(res, 37, len_max);
        }

        // channel
        public void SelectChannel(byte ch)
        {
            // Sends the channel number in header byte 2 with no payload. The reply carries no
            // data; only its result word is checked.
            byte[] res;
            byte[] req = new byte[6];

            req[0] = (byte)Command.SelectChannel;
            req[1] = 0;
            req[2] = ch;
            req[3] = 0;
            req[4] = 0;
            req[5] = 0;

            this.Request(req, out res);

            if (res == null)
            {
                if (this.lastError == 0) { this.lastError = (int)NetErr.i_err; }
                throw new EnduraNetException("chselect fail.");
            }

            if (res.Length < 6)
            {
                this.lastError = (int)NetErr.c_packetSize;
                throw new EnduraNetException("chselect packe size fail.");
            }

            this.lastError = cbuf.GetWord(res, 0, cbuf.Endian.Little);
            if (this.lastError != 0)
            {
                throw new EnduraNetException(String.Format("chselect fail. result:{0}", this.lastError));
            }
        }
        public void SelectChannel(byte ch, byte logtype)
        {
            // Any logtype above 1 is sent as 1, so the device only ever receives 0 or 1.
            if (logtype > 1)
            {
                logtype = 1;
            }

            byte[] res;
            // Same header as the one-argument form, but it announces a 1-byte payload that carries
            // logtype at byte 6.
            byte[] req = new byte[7];

            req[0] = (byte)Command.SelectChannel;
            req[1] = 0;
            req[2] = ch;
            req[3] = 0;
            req[4] = 1;
            req[5] = 0;
            req[6] = logtype;

            this.Request(req, out res);

            if (res == null)
            {
                if (this.lastError == 0) { this.lastError = (int)NetErr.i_err; }
                throw new EnduraNetException("chselect fail.");
            }

            if (res.Length < 6)
            {
                this.lastError = (int)NetErr.c_packetSize;
                throw new EnduraNetException("chselect packe size fail.");
            }

            this.lastError = cbuf.GetWord(res, 0, cbuf.Endian.Little);
            if (this.lastError != 0)
            {
                throw new EnduraNetException(String.Format("chselect fail. result:{0}", this.lastError));
            }
        }
        public void ChannelStatusRead(ChannelInfo ci)
        {
            // Reads a 28-byte payload (34 bytes in all) and derives three values for ci: a box
            // flag from byte 23, and the charge state and record flag from bytes 28 and 29.
            byte[] res;
            byte[] req = new byte[6];

            req[0] = (byte)Command.ChannelStatusRead;
            req[1] = 0;
            req[2] = 0;
            req[3] = 0;
            req[4] = 28;
            req[5] = 0;

            this.Request(req, out res);

            if (res == null)
            {
                if (this.lastError == 0) { this.lastError = (int)NetErr.i_err; }
                throw new EnduraNetException("read chstat fail.");
            }

            if (res.Length < 34)
            {
                this.lastError = (int)NetErr.c_packetSize;
                throw new EnduraNetException("read chstat packe size fail.");
            }

            this.lastError = cbuf.GetWord(res, 0, cbuf.Endian.Little);
            if (this.lastError != 0)
            {
                throw new EnduraNetException(String.Format("read chstat fail. result:{0}", this.lastError));
            }

            // Only the exact value 0xdd yields 0; every other byte, 0 included, yields 1.
            if (cbuf.GetByte(res, 23) == 0xdd)
            {
                ci.Disbox = 0;
            }
            else
            {
                ci.Disbox = 1;
            }

            byte chStat = cbuf.GetByte(res, 28);
            // Maps the raw state to a VmcStat and to whether a BMS record is active. Codes 2 and 7
            // both map to Charge without a record, code 3 to Charge with one, and any code outside
            // 1-7 to None.
            switch (chStat)
            {
                case 1:
                    ci.VmcStat = _VmcStat.Wait; ci.IsBmsRec = false;
                    break;
                case 2:
                    ci.VmcStat = _VmcStat.Charge; ci.IsBmsRec = false;
                    break;
                case 3:
                    ci.VmcStat = _VmcStat.Charge; ci.IsBmsRec = true;
                    break;
                case 4:
                    ci.VmcStat = _VmcStat.Discharge; ci.IsBmsRec = true;
                    break;
                case 5:
                    ci.VmcStat = _VmcStat.ChargeLast; ci.IsBmsRec = true;
                    break;
                case 6:
                    ci.VmcStat = _VmcStat.Complite; ci.IsBmsRec = false;
                    break;
                case 7:
                    ci.VmcStat = _VmcStat.Charge; ci.IsBmsRec = false;
                    break;
                default:
                    ci.VmcStat = _VmcStat.None; ci.IsBmsRec = false;
                    break;
            }

            // A Wait state is refined with byte 29: codes 3-6 turn it into Charge and code 9 into
            // Complite, while the record flag stays false from the Wait case. For example, byte 28
            // = 1 and byte 29 = 4 end as Charge with IsBmsRec false.
            if (ci.VmcStat == _VmcStat.Wait)
            {
                byte bmsStat = cbuf.GetByte(res, 29);
                switch (bmsStat)
                {
                    case 3:
                    case 4:
                    case 5:
                    case 6:
                        ci.VmcStat = _VmcStat.Charge;
                        break;
                    case 9:
                        ci.VmcStat = _VmcStat.Complite;
                        break;
                    default:
                        ci.VmcStat = _VmcStat.Wait;
                        break;
                }
            }
        }
        public void BatteryStatusRead(ChannelInfo ci)
        {
        }

        /// <summary>
        /// Copies the digital battery record out of a BatteryDataRead reply. Multi-byte values here
        /// are big-endian, unlike the little-endian header and result word. Offsets count from the
        /// start of the reply, header included, and the largest one used, 126, lies inside the 154
        /// bytes BatteryDataRead requires.
        /// </summary>
        private void BatteryIbDataRead(byte[] res, ValnorixDigitalInfo Battery)
        {
            //
            // Overall
            //
            // Cycle
            Battery.Cyc = cbuf.GetWord(res, 44, cbuf.Endian.Big);

            // Remaining Capacity
            Battery.Rcap = res[31];

            // First Charge Date (Factory), packed
            Battery.Ffcdate.date = cbuf.GetWord(res, 120, cbuf.Endian.Big);

            // serial - version
            Battery.VersionH = (byte)((res[0x38] >> 4) & 0x0f);
            // The version byte at 0x38 holds two 4-bit parts; for example 0x23 gives VersionH 2
            // and VersionL 3.
            Battery.VersionL = (byte)(res[0x38] & 0x0f);

            // serial - lot number
            Battery.Lot[0] = res[47];
            Battery.Lot[1] = res[48];
            Battery.Lot[2] = res[49];
            Battery.Lot[3] = res[50];

            // Userid
            Battery.UserID[0] = res[122];
            Battery.UserID[1] = res[123];
            Battery.UserID[2] = res[124];
            Battery.UserID[3] = res[125];
            Battery.UserID[4] = res[126];

            // Nominal Cap.
            Battery.NominalCap = res[46];

            // Initial Cap.
            Battery.InitialCap = res[57];

            //
            // Record
            //

            // Discharge Records
            var offset = 0x43;
            // Three discharge records of 5 bytes each start at 0x43, so they sit at 67, 72 and 77.
            // Each is a 2-byte date followed by load, time and temperature bytes.
            for (int i = 0; i < 3; i++)
            {
                Battery.DisRec[i].idate.date = cbuf.GetWord(res, offset + (i * 5), cbuf.Endian.Big);
                Battery.DisRec[i].load = res[offset + (i * 5) + 2];
                Battery.DisRec[i].time = res[offset + (i * 5) + 3];
                Battery.DisRec[i].itemp.temp = res[offset + (i * 5) + 4];
            }

            // Charge Records
            offset = 0x52;
            // The three charge records use the same 5-byte layout from 0x52, at 82, 87 and 92,
            // with current in place of load. The dated records that follow start right after them
            // at 97, each a big-endian date followed by single-byte values.
            for (int i = 0; i < 3; i++)
            {
                Battery.ChgRec[i].idate.date = cbuf.GetWord(res, offset + (i * 5), cbuf.Endian.Big);
                Battery.ChgRec[i].cur = res[offset + (i * 5) + 2];
                Battery.ChgRec[i].time = res[offset + (i * 5) + 3];
                Battery.ChgRec[i].itemp.temp = res[offset + (i * 5) + 4];
            }

            // Cell Imbalance Count Record
            Battery.MinVolCnt.idate.date = cbuf.GetWord(res, 97, cbuf.Endian.Big);
            Battery.MinVolCnt.count = res[99];

            // Cell Minimum Voltage Record
            Battery.MinVol.idate.date = cbuf.GetWord(res, 100, cbuf.Endian.Big);
            Battery.MinVol.vol = res[102];

            // High Load Count
            Battery.HiLoadCnt = cbuf.GetWord(res, 65, cbuf.Endian.Big);

            // High Load Record
            Battery.HiLoadRec.idate.date = cbuf.GetWord(res, 103, cbuf.Endian.Big);
            Battery.HiLoadRec.vol = res[105];
            Battery.HiLoadRec.cur = res[106];
            Battery.HiLoadRec.itemp.temp = res[107];

            // Low Temperature Record
            Battery.LoTemp.idate.date = cbuf.GetWord(res, 108, cbuf.Endian.Big);
            Battery.LoTemp.itemp.temp = res[110];

            // High Temperature Record
            Battery.HiTemp.idate.date = cbuf.GetWord(res, 111, cbuf.Endian.Big);
            Battery.HiTemp.itemp.temp = res[113];
        }
        /// <summary>
        /// Converts a capacity word to a whole number, depending on bit 15 of bmode. With the bit
        /// set the value is divided by 100, so 5000 gives 50. Without it, scap times dvol is
        /// divided by 1,000,000, so 200 and 12000 give 2,400,000 and then 2. Both divisions
        /// truncate. The inputs come from 16-bit words, so their product is at most 4,294,836,225
        /// and fits in a uint.
        /// </summary>
        private uint sbd_to_valnorix_capacity(ushort bmode, uint dvol, uint scap)
        {
            uint cap;

            if ((bmode & 0x8000) != 0)
            {
                // scap is at most 65535 here, so the quotient is at most 655 and the ushort cast
                // keeps it whole.
                cap = (ushort)(scap / 100);   // mAh to Ah
            }
            else
            {
                cap = (scap * dvol) / 1000 / 1000;   // mWh to Ah
            }
            return cap;
        }
        /// <summary>
        /// Fills the capacity fields for the other battery type from little-endian words in the
        /// same BatteryDataRead reply: bmode at 30, dvol at 74, the remaining-capacity word at 54
        /// and the capacity word at 72.
        /// </summary>
        private void BatterySbDataRead(byte[] res, ValnorixDigitalInfo Battery)
        {
            //
            // Overall
            //
            // bmode
            ushort bmode = cbuf.GetWord(res, 30, cbuf.Endian.Little);

            // dvol
            uint dvol = cbuf.GetWord(res, 74, cbuf.Endian.Little);

            // Remaining Capacity
            uint tmp = cbuf.GetWord(res, 54, cbuf.Endian.Little);
            tmp = sbd_to_valnorix_capacity(bmode, dvol, tmp);
            // Results of 255 or more are stored as 255, the error value; for example 300 becomes
            // 255.
            if (tmp < 255)
                Battery.Rcap = (byte)tmp;
            else
                Battery.Rcap = 255;             // error

            // Initial Cap.
            tmp = cbuf.GetWord(res, 72, cbuf.Endian.Little);
            // Words below 100 clear both capacity fields. From 100 up, the word is divided by 100
            // with rounding, so 2450 gives 25 and 2449 gives 24. Bit 15 of bmode decides which
            // field receives the value, and the other field keeps what it had.
            if (tmp >= 100)
            {
                if ((bmode & 0x8000) != 0)
                    Battery.InitialCap = (byte)((tmp + 50) / 100);  // mAh to Ah
                else
                    Battery.NominalCap = (byte)((tmp + 50) / 100);  // mWh to Ah
            }
            else
            {
                Battery.InitialCap = 0;
                Battery.NominalCap = 0;
            }
        }
        /// <summary>
        /// Reads the battery on the current channel in two exchanges: a request command, a pause of
        /// wait milliseconds so the record can be ready, then a read command for a 0x94-byte
        /// payload (154 bytes with the header). The reply decides the battery type, serial string,
        /// product id and model name. If any of these differs from what ci already holds,
        /// ci.Battery is replaced with a new object, so data from a different battery is never
        /// merged into the old one.
        /// </summary>
        public void BatteryDataRead(ChannelInfo ci, int wait)
        {
            byte[] res;
            byte[] req = new byte[6];

            req[0] = (byte)Command.BatteryDataReq;     // data request cmd
            req[1] = 0;
            req[2] = 0;
            req[3] = 0;
            req[5] = 0;

            // Data Record Request!
            this.Request(req, out res);

            if (res == null)
            {
                if (this.lastError == 0) { this.lastError = (int)NetErr.i_err; }
                throw new EnduraNetException("read batdata req fail.");
            }

            if (res.Length < 6)
            {
                this.lastError = (int)NetErr.c_packetSize;
                throw new EnduraNetException("read batdata req packe size fail.");
            }

            this.lastError = cbuf.GetWord(res, 0, cbuf.Endian.Little);
            if (this.lastError != 0)
            {
                throw new EnduraNetException(String.Format("read batdata req fail. result:{0}", this.lastError));
            }

            //
            // Need Wait until data record rady!
            //
            System.Threading.Thread.Sleep(wait);

            // The same request array is reused for the read command; the pause above blocks the
            // calling thread for the whole wait.
            req[0] = (byte)Command.BatteryDataRead;     // data request cmd
            req[1] = 0;
            req[2] = 0;
            req[3] = 0;
            req[4] = 0x94;
            req[5] = 0;

            // Data Record Request!
            this.Request(req, out res);

            if (res == null)
            {
                if (this.lastError == 0) { this.lastError = (int)NetErr.i_err; }
                throw new EnduraNetException("read batdata fail.");
            }

            // 0x9a is 154, the header plus the 148-byte payload asked for in byte 4. The cell
            // voltages read last end exactly at byte 154.
            if (res.Length < 0x9a)
            {
                this.lastError = (int)NetErr.c_packetSize;
                throw new EnduraNetException("read batdata packe size fail.");
            }

            this.lastError = cbuf.GetWord(res, 0, cbuf.Endian.Little);
            if (this.lastError != 0)
            {
                throw new EnduraNetException(String.Format("read batdata fail. result:{0}", this.lastError));
            }

            // vt
            byte vt = cbuf.GetByte(res, 6);
            // Any type byte other than the two known battery types is treated as no battery.
            if (vt != (byte)BtType.VmtIbat && vt != (byte)BtType.VmtSbat)
                vt = (byte)BtType.VmtNone;

            // sn
            byte dummy = cbuf.GetByte(res, 7);

            // external serial number
            string extern_serial = "";
            byte serial_len = cbuf.GetByte(res, 8);
            // The serial is capped at 15 characters, so it occupies at most bytes 9-23.
            if (serial_len > 15)
                serial_len = 15;

            if (serial_len > 0)
            {
                extern_serial = cbuf.GetSerialStr(res, 9, serial_len);
                // A serial that starts with "UN_", is made only of digits, or equals "Unknown" is
                // discarded, which leaves the fallbacks below to decide the serial.
                if (extern_serial.StartsWith("UN_"))
                    extern_serial = "";
                else if (extern_serial.All(char.IsDigit))
                    extern_serial = "";
                else if (extern_serial == "Unknown")
                    extern_serial = "";
            }

            // serial number
            if (extern_serial == "" && vt == (byte)BtType.VmtIbat)
            {
                // With no usable external serial, an Ibat serial is built from bytes 51-54. If
                // byte 51 is printable ASCII (0x20-0x7e), it is passed as a character, followed by
                // bytes 52-54 as two-digit lowercase hex. Otherwise a space leads the three hex
                // pairs; for example, bytes 52-54 of 0x12 0xab 0x05 give " 12ab05".
                if (res[51] >= 0x20 && res[51] <= 0x7e)
                {
                    extern_serial = string.Format("{0:x2}{1:x2}{2:x2}{3:x2}",
                                                       Convert.ToChar(res[51]),
                                                       res[52], res[53], res[54]);
                }
                else
                {
                    extern_serial = string.Format(" {0:x2}{1:x2}{2:x2}",
                                                       res[52], res[53], res[54]);
                }
            }

            // pid
            byte pid = 0;
            // Only Ibat has a product id, at byte 55. A zero id downgrades the type to none, which
            // also skips the data copy below; for the other types pid stays 0.
            if (vt == (byte)BtType.VmtIbat)
            {
                pid = cbuf.GetByte(res, 55);
                if (pid == 0)
                    vt = (byte)BtType.VmtNone;
            }

            // model name
            string model_name = "";
            if (vt == (byte)BtType.VmtSbat)
            {
                // For Sbat the model name has its length byte at 98, capped at 15, and its text
                // from byte 99.
                serial_len = cbuf.GetByte(res, 98);
                if (serial_len > 15)
                    serial_len = 15;

                // symbol name
                model_name = cbuf.GetSerialStr(res, 99, serial_len);

                // fixed 2016.05.30
                if (model_name == "DUO-95" || model_name == "DUO-150")
                {
                    // Two specific model names always get " 000000" as their serial, even over a
                    // serial read above, so for them the identity check compares only pid and
                    // model.
                    extern_serial = " 000000";
                }

                // Without a serial, the battery is kept only when the maker string at 83 (length
                // at 82, capped at 15) matches the fixed name and the model is not "Unknown"; it
                // then gets " 000000". Otherwise model and serial are both cleared, and the empty
                // serial skips the Sbat data copy below.
                if (extern_serial == "")
                {
                    // symbol name
                    serial_len = cbuf.GetByte(res, 82);
                    if (serial_len > 15)
                        serial_len = 15;

                    // symbol name
                    if (cbuf.GetSerialStr(res, 83, serial_len) == "VALNORIX"
                        && model_name != "Unknown")
                    {
                        extern_serial = " 000000";
                    }
                    else
                    {
                        model_name = "";
                        extern_serial = "";
                    }
                }
            }

            // A change of type drops the stored battery, and for the same type any change in
            // serial, pid or model does too. When ci.Vmt equals vt, ci.Battery must already be
            // non-null, because its fields are read here.
            if (ci.Vmt != vt)
            {
                ci.Battery = null;
            }
            else
            {
                if (ci.Battery.SerialString != extern_serial)
                {
                    ci.Battery = null;
                }
                else if (ci.Battery.Pid != pid)
                {
                    ci.Battery = null;
                }
                else if (ci.Battery.ModelName != model_name)
                {
                    ci.Battery = null;
                }
            }

            // A new object starts with only the identity fields set; the readers below fill the
            // rest.
            if (ci.Battery == null)
            {
                ci.Vmt = vt;
                ci.Battery = new ValnorixDigitalInfo();
                ci.Battery.SerialString = extern_serial;
                ci.Battery.Pid = pid;
                ci.Battery.ModelName = model_name;
            }

            // Sbat data is copied only when a serial was settled above; otherwise nothing past the
            // identity fields is filled.
            if (ci.Vmt == (byte)BtType.VmtSbat)
            {
                if (extern_serial != "")
                {
                    ci.TimeLeft = cbuf.GetWord(res, 62, cbuf.Endian.Little);

                    // After the copy, ci.Vmt is set to Ibat. The next call that reads an Sbat type
                    // therefore finds a type mismatch at the identity check and builds a new
                    // Battery object.
                    this.BatterySbDataRead(res, ci.Battery);

                    // V-MAP
                    ci.Vmt = (byte)BtType.VmtIbat;
                }
            }
            else if (ci.Vmt == (byte)BtType.VmtIbat)
            {
                // Cell voltages are kept in one CellVoltages entry, created on first use and
                // reused while the battery stays the same.
                if (ci.Battery.vcells == null)
                    ci.Battery.vcells = new CellVoltages(1);

                // Four little-endian words at 146-153; MaxMin runs only after all four are stored.
                ci.Battery.vcells[0].v1 = cbuf.GetWord(res, 146, cbuf.Endian.Little);
                ci.Battery.vcells[0].v2 = cbuf.GetWord(res, 148, cbuf.Endian.Little);
                ci.Battery.vcells[0].v3 = cbuf.GetWord(res, 150, cbuf.Endian.Little);
                ci.Battery.vcells[0].v4 = cbuf.GetWord(res, 152, cbuf.Endian.Little);
                ci.Battery.vcells[0].MaxMin();

                this.BatteryIbDataRead(res, ci.Battery);
            }
        }

        // graph
        private void LogHeaderIbRead(byte[] res, GraphInfo gi)
        {
            // battery symbol
            gi.Pid = cbuf.GetByte(res, 119);      // bat_id

            // version
            byte ver = cbuf.GetByte(res, 120);        // bat_version
            // The digital log header holds the product id at 119, the version at 120 split into
            // two 4-bit parts (0x23 gives 2 and 3), the initial capacity at 121 and a big-endian
            // date at 0xb8 (184).
            gi.VersionH = (byte)((ver >> 4) & 0x0f);
            gi.VersionL = (byte)(ver & 0x0f);

            // initial capacity
            gi.initialCap = cbuf.GetByte(res, 121);   // initial_capacity

            // FFCDate
            gi.ffcdate.date = cbuf.GetWord(res, 0xb8, cbuf.Endian.Big);

        }
        private void LogHeaderSbRead(byte[] res, GraphInfo gi)
        {
            // For the other battery type the header holds bmode at 94, dvol at 138 and a capacity
            // word at 136, all little-endian. The capacity goes through sbd_to_valnorix_capacity
            // and is stored as initialCap, capped at 255. This layout has no date or product id,
            // so both are cleared.
            ushort bmode = cbuf.GetWord(res, 94, cbuf.Endian.Little);

            // dvol
            uint dvol = cbuf.GetWord(res, 138, cbuf.Endian.Little);

            // Remaining Capacity
            uint tmp = cbuf.GetWord(res, 136, cbuf.Endian.Little);
            tmp = sbd_to_valnorix_capacity(bmode, dvol, tmp);
            if (tmp < 255)
                gi.initialCap = (byte)tmp;
            else
                gi.initialCap = 255;             // error

            // empty data
            gi.ffcdate.date = 0;    // init date
            gi.Pid = 0;
        }
        /// <summary>
        /// Reads the 222-byte log header (228 bytes with the header) for the selected channel. It
        /// always sets ci.BmsStat from the record count and from the channel state that
        /// ChannelStatusRead left. Only when there are records and withGraph is true does it build
        /// ci.Graph, sized for that count, and fill its identity and capacity fields along with the
        /// interval that LogRecRead uses.
        /// </summary>
        public void LogHeaderRead(ChannelInfo ci, bool withGraph)
        {
            byte[] res;
            byte[] req = new byte[6];

            req[0] = (byte)Command.LogHeaderRead;
            req[1] = 0;
            req[2] = 0;
            req[3] = 0;
            req[4] = 222;
            req[5] = 0;

            this.Request(req, out res);

            if (res == null)
            {
                if (this.lastError == 0) { this.lastError = (int)NetErr.i_err; }
                throw new EnduraNetException("read loghead fail.");
            }

            if (res.Length < 228)
            {
                this.lastError = (int)NetErr.c_packetSize;
                throw new EnduraNetException("read loghead packe size fail.");
            }

            this.lastError = cbuf.GetWord(res, 0, cbuf.Endian.Little);
            if (this.lastError != 0)
            {
                throw new EnduraNetException(String.Format("read loghead fail. result:{0}", this.lastError));
            }

            // Record count, little-endian; 0 means there is no log.
            ushort pCnt = cbuf.GetWord(res, 0x0a, cbuf.Endian.Little);

            // Bms-log-status
            if (pCnt > 0)
            {
                // Uses VmcStat and IsBmsRec as ChannelStatusRead last set them. Only a discharge
                // with a record counts as a discharge log; every other state with records counts
                // as a charge log.
                if (ci.VmcStat == _VmcStat.Discharge && ci.IsBmsRec)
                {
                    // discharge bmslog
                    ci.BmsStat = (byte)_BmsStat.DisChg;
                }
                else
                {
                    // charge bmslog
                    ci.BmsStat = (byte)_BmsStat.Chg;
                }
            }
            else
            {
                // no bmslog
                ci.BmsStat = (byte)_BmsStat.None;
            }

            // no graph needed or empty graph
            if (pCnt == 0 || withGraph == false)
            {
                // Any previous graph is dropped, so callers find ci.Graph null both when the log
                // is empty and when no graph was asked for.
                ci.Graph = null;
                return;
            }

            // fill data
            ci.Graph = new GraphInfo(pCnt);
            // Sample interval byte, which LogRecRead uses when summing capacity.
            ci.Graph.interval = res[0x18];   // roffset interval

            // log is v-map or digital
            ushort gtype = res[0x46];     // datatype (0: nothing, 1: digital, 2: map)

            byte dummy = res[0x47];     // datacheck

            // external serial number
            string extern_serial = "";
            // Serial handling mirrors BatteryDataRead at header offsets: the length at 0x48 is
            // capped at 15, the text starts at 0x49, and the same "UN_", all-digit and "Unknown"
            // values are rejected.
            byte serial_len = res[0x48];
            if (serial_len > 15)
                serial_len = 15;

            if (serial_len > 0)
            {
                extern_serial = cbuf.GetSerialStr(res, 0x49, serial_len);
                if (extern_serial.StartsWith("UN_"))
                    extern_serial = "";
                else if (extern_serial.All(char.IsDigit))
                    extern_serial = "";
                else if (extern_serial == "Unknown")
                    extern_serial = "";
            }

            // serial number
            if (gtype == (byte)BtType.VmtIbat && extern_serial == "")
            {
                // The Ibat fallback is built from bytes 0x73-0x76 and formatted the same way as in
                // BatteryDataRead.
                if (res[0x73] >= 0x20 && res[0x73] <= 0x7e)
                {
                    extern_serial = string.Format("{0:x2}{1:x2}{2:x2}{3:x2}",
                                                       Convert.ToChar(res[0x73]),
                                                       res[0x74], res[0x75], res[0x76]);
                }
                else
                {
                    extern_serial = string.Format(" {0:x2}{1:x2}{2:x2}",
                                                       res[0x74], res[0x75], res[0x76]);
                }
            }

            // copy serial string
            if (extern_serial == "")
            {
                // "B000000" marks a log with no serial; the checks below test for this exact
                // string.
                extern_serial = "B000000";
            }
            ci.Graph.SerialString = extern_serial;

            // For Sbat logs the model name sits at 163 (length at 162) and the maker string at 147
            // (length at 146), and either rule can replace the empty marker with " 000000". A log
            // that ends with a real serial is converted and returned here. One left with the
            // marker falls through and is cleared by the non-Ibat branch below.
            if (gtype == (byte)BtType.VmtSbat)
            {
                serial_len = res[162];
                if (serial_len > 15)
                    serial_len = 15;

                // symbol name
                string extern_symbol = cbuf.GetSerialStr(res, 163, serial_len);

                // fixed 2016.05.30
                if (extern_symbol == "DUO-95" || extern_symbol == "DUO-150")
                {
                    if (ci.Graph.SerialString == "B000000")
                        ci.Graph.SerialString = " 000000";
                }

                // symbol name
                serial_len = res[146];
                if (serial_len > 15)
                    serial_len = 15;

                // symbol name
                if (cbuf.GetSerialStr(res, 147, serial_len) == "VALNORIX" && ci.Graph.SerialString == "B000000")
                {
                    ci.Graph.SerialString = " 000000";
                }

                // symbol name
                if (ci.Graph.SerialString != "B000000")            // not empty
                {
                    // convert to common data
                    this.LogHeaderSbRead(res, ci.Graph);

                    // ModelName is set only on this path; Ibat logs leave it unset here.
                    ci.Graph.ModelName = extern_symbol;

                    return;
                }
            }

            // Digital
            // 20160420 modify
            if (gtype != (byte)BtType.VmtIbat)
            {
                // empty data
                ci.Graph.ffcdate.date = 0;
                // Any non-Ibat type, including 0 for no data and Sbat logs without a serial, ends
                // with an empty date, id 0 and the no-serial marker, while the interval stays set.
                ci.Graph.Pid = 0;
                ci.Graph.SerialString = "B000000";

                return;
            }

            // convert Digital common data
            this.LogHeaderIbRead(res, ci.Graph);

            // 20160420 empty graph handling
            if (ci.Graph.Pid == 0)
            {
                // A digital header with product id 0 is treated as empty and also gets the
                // no-serial marker, even if a serial was built above.
                ci.Graph.ffcdate.date = 0;
                ci.Graph.Pid = 0;
                ci.Graph.SerialString = "B000000";
            }
        }
        public void LogRecRead(GraphInfo gi, frmProgress progress)
        {
            // Reads all gi.rec_count records in blocks of at most 14, each record 18 bytes long,
            // starting with a little-endian voltage word and a signed current word. Voltage and
            // absolute current are stored scaled by 1000. Their product per record is summed
            // twice: once as a plain total averaged into gi.load, and once divided by 3600 /
            // gi.interval to build gi.capacity. When progress is given, it gets a percentage after
            // each block and 100 at the end.
            int cnt = 0;
            double cap = 0;
            double load = 0;

            while (gi.rec_count > cnt)
            {
                // req next 14 records
                int rcnt = gi.rec_count - cnt;
                // 14 records make 252 bytes, which still fits the one-byte length field at req[4];
                // 15 records would need 270.
                if (rcnt > 14)              // max 14 log records
                {
                    rcnt = 14;
                }

                byte size = (byte)(rcnt * 18);  // 18 bytes per record

                byte[] res;
                byte[] req = new byte[6];

                req[0] = (byte)Command.LogRecRead;
                req[1] = 0;
                // The starting record index goes little-endian into bytes 2-3; for example 300
                // becomes 0x2c and 0x01.
                req[2] = (byte)cnt;            // offset
                req[3] = (byte)(cnt >> 8);     // offset
                req[4] = size;            // 18 bytes per log
                req[5] = 0;

                this.Request(req, out res);

                if (res == null)
                {
                    if (this.lastError == 0) { this.lastError = (int)NetErr.i_err; }
                    throw new EnduraNetException("read logrec fail.");
                }

                // The reply must hold the header and every requested record, for example 6 + 252 =
                // 258 bytes for a full block.
                if (res.Length < (6 + size))
                {
                    this.lastError = (int)NetErr.c_packetSize;
                    throw new EnduraNetException("read logrec packe size fail.");
                }

                this.lastError = cbuf.GetWord(res, 0, cbuf.Endian.Little);
                if (this.lastError != 0)
                {
                    throw new EnduraNetException(String.Format("read logrec fail. result:{0}", this.lastError));
                }

                for (int i = 0; i < rcnt; i++)
                {
                    int vol = cbuf.GetWord(res, (i * 18) + 6, cbuf.Endian.Little);
                    // The current word is signed, and its absolute value is used so both
                    // directions add positively; for example 0xFF38 is -200 and counts as 200.
                    short cur = (short)cbuf.GetWord(res, (i * 18) + 6 + 2, cbuf.Endian.Little);

                    // convert negative
                    int tcur;

                    if (cur < 0)
                        tcur = cur * (-1);
                    else
                        tcur = cur;

                    gi.gRec.vol[cnt + i] = vol * 1000;
                    gi.gRec.cur[cnt + i] = tcur * 1000;       // iBAT-B5
                    gi.gRec.ana[cnt + i] = 0;                 // clear

                    // Gauge Capacity Calc (mah)
                    double dcur = tcur / 1000.0;
                    double dvol = vol / 1000.0;
                    // For example, a raw voltage of 12000 and a current of 2000 give 12.0 times
                    // 2.0, so 24.0 is added to load; with an interval of 60 the divisor is 60, and
                    // 0.4 is added to cap.
                    double mah = dcur * dvol;    // mW

                    load += mah;
                    cap += (mah / (3600 / gi.interval));
                }

                cnt += rcnt;

                if (progress != null)
                {
                    // With 30 records, for example, progress shows 46 after the first block, 93
                    // after the second and 100 after the last.
                    int per = (cnt * 100) / gi.rec_count;
                    progress.ValueUpdate(per);
                }
            }
            if (progress != null)
            {
                // Also reached when there are no records and the loop never runs, so the bar still
                // ends full.
                progress.ValueUpdate(100);
            }

            // calc average load
            gi.load = load / gi.rec_count;

            // The capacity total is scaled by 10 and truncated to int; for example 12.37 becomes
            // 123.
            cap = cap * 10;
            gi.capacity = (int)cap;
        }
        public void TimezoneWrite()
        {
            // Sends the local UTC offset in minutes, with its sign flipped, as a little-endian
            // 16-bit two's-complement payload. A UTC+9 offset of 540 is sent as -540, which is
            // 0xFDE4 and goes out as 0xE4 then 0xFD. The offset is taken for the current moment,
            // so any daylight saving shift now in effect is included.
            TimeSpan ts = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now);
            short zone = (short)(ts.TotalMinutes);
            zone = (short)-zone;

            byte[] res;
            byte[] req = new byte[8];

            req[0] = (byte)Command.TimezoneWrite;
            req[1] = 0;
            req[2] = 0;
            req[3] = 0;
            req[4] = 2;
            req[5] = 0;
            req[6] = (byte)(((ushort)zone) & 0xff);
            req[7] = (byte)(((ushort)zone) >> 8);

            this.Request(req, out res);

            if (res == null)
            {
                if (this.lastError == 0) { this.lastError = (int)NetErr.i_err; }
                throw new EnduraNetException("tzone write fail.");
            }

            if (res.Length < 6)
            {
                this.lastError = (int)NetErr.c_packetSize;
                throw new EnduraNetException("tzone write size fail.");
            }

            this.lastError = cbuf.GetWord(res, 0, cbuf.Endian.Little);
            if (this.lastError != 0)
            {
                throw new EnduraNetException(String.Format("tzone write fail. result:{0}", this.lastError));
            }
        }
        public void DaytimeWrite()
        {
            // Sends the local time as six bytes: second, minute, hour, day, month, and the year
            // counted from 1980, so the byte covers years 1980 to 2235. The time zone is not part
            // of this command; TimezoneWrite sends it separately.
            DateTime dt = DateTime.Now;

            byte[] res;
            byte[] req = new byte[12];

            req[0] = (byte)Command.DaytimeWrite;
            req[1] = 0;
            req[2] = 0;
            req[3] = 0;
            req[4] = 6;
            req[5] = 0;
            req[6] = (byte)dt.Second;
            req[7] = (byte)dt.Minute;
            req[8] = (byte)dt.Hour;
            req[9] = (byte)dt.Day;
            req[10] = (byte)dt.Month;
            req[11] = (byte)(dt.Year - 1980);


            this.Request(req, out res);

            if (res == null)
            {
                if (this.lastError == 0) { this.lastError = (int)NetErr.i_err; }
                throw new EnduraNetException("daytime write fail.");
            }

            if (res.Length < 6)
            {
                this.lastError = (int)NetErr.c_packetSize;
                throw new EnduraNetException("daytime write size fail.");
            }

            this.lastError = cbuf.GetWord(res, 0, cbuf.Endian.Little);
            if (this.lastError != 0)
            {
                throw new EnduraNetException(String.Format("daytime write fail. result:{0}", this.lastError));
            }
        }

        // charger name
        public void ChargerNameWrite(string name)
        {
            // The name is ASCII-encoded, which turns characters outside ASCII into '?', and cut to
            // 16 bytes. The payload is a length byte followed by the name, so byte 4 holds the
            // length plus 1. For example, a 4-character name gives an 11-byte request with 5 in
            // byte 4 and 4 in byte 6.
            byte[] sData = Encoding.ASCII.GetBytes(name);
            int len = sData.Length;

            if (len > 16)
                len = 16;

            byte[] res;
            byte[] req = new byte[7 + len];

            req[0] = (byte)Command.ChargerNameWrite;
            req[1] = 0;
            req[2] = 0;
            req[3] = 0;
            req[4] = (byte)(len + 1);
            req[5] = 0;
            req[6] = (byte)len;

            for (int i = 0; i < len; i++)
            {
                req[7 + i] = sData[i];
            }

            this.Request(req, out res);

            if (res == null)
            {
                if (this.lastError == 0) { this.lastError = (int)NetErr.i_err; }
                throw new EnduraNetException("read chgname fail.");
            }

            if (res.Length < 6)
            {
                this.lastError = (int)NetErr.c_packetSize;
                throw new EnduraNetException("read chgname packe size fail.");
            }

            this.lastError = cbuf.GetWord(res, 0, cbuf.Endian.Little);
            if (this.lastError != 0)
            {
                throw new EnduraNetException(String.Format("read chgname fail. result:{0}", this.lastError));
            }
        }

        // network
        public void NetworkInfoWrite(NetworkSetting ns)
        {
            byte[] res;
            // Builds the 56-byte request with the same layout NetworkInfoRead reads: four
            // addresses at 18-33 and the DHCP flag at 34, with all other payload bytes left 0.
            byte[] req = new byte[56];

            req[0] = (byte)Command.NetworkInfoWrite;
            req[1] = 0;
            // Header bytes 2 and 3 carry the fixed pair 0xaa, 0x55 here, where the read command
            // sends 0.
            req[2] = 0xaa;
            req[3] = 0x55;
            req[4] = 50;
            req[5] = 0;

            req[18] = ns.ipaddr[0];
            req[19] = ns.ipaddr[1];
            req[20] = ns.ipaddr[2];
            req[21] = ns.ipaddr[3];
            req[22] = ns.netmask[0];
            req[23] = ns.netmask[1];
            req[24] = ns.netmask[2];
            req[25] = ns.netmask[3];
            req[26] = ns.geteway[0];
            req[27] = ns.geteway[1];
            req[28] = ns.geteway[2];
            req[29] = ns.geteway[3];
            req[30] = ns.dns[0];
            req[31] = ns.dns[1];
            req[32] = ns.dns[2];
            req[33] = ns.dns[3];
            req[34] = ns.dhcp;

            this.Request(req, out res);

            if (res == null)
            {
                if (this.lastError == 0) { this.lastError = (int)NetErr.i_err; }
                throw new EnduraNetException("net write fail.");
            }

            if (res.Length < 6)
            {
                this.lastError = (int)NetErr.c_packetSize;
                throw new EnduraNetException("net write packe size fail.");
            }

            this.lastError = cbuf.GetWord(res, 0, cbuf.Endian.Little);
            if (this.lastError != 0)
            {
                throw new EnduraNetException(String.Format("net write fail. result:{0}", this.lastError));
            }
        }
        public void WifiInfoWrite(NetworkSetting ns)
        {
            byte[] res;
            // Uses the same fields as WifiInfoRead: a 32-byte name field at 6-37 and a 64-byte key
            // field at 38-101, in a 102-byte request.
            byte[] req = new byte[102];

            req[0] = (byte)Command.WifiInfoWrite;
            req[1] = 0;
            req[2] = 0;
            req[3] = 0;
            req[4] = 96;
            req[5] = 0;

            byte[] sData = null;

            int len = 0;
            // An empty name copies nothing and leaves byte 6 as the zero terminator.
            if (ns.ssid != "")
            {
                sData = Encoding.ASCII.GetBytes(ns.ssid);
                len = sData.Length;

                // At most 31 bytes are copied so the terminating zero still fits the 32-byte
                // field; a 31-byte name puts the zero at byte 37, the field's last byte.
                if (len > 31)
                    len = 31;
            }

            if (len > 0)
            {
                for (int i = 0; i < len; i++)
                {
                    req[6 + i] = sData[i];
                }
            }

            // null
            req[6 + len] = 0;

            byte[] pData = null;
            int plen = 0;
            if (ns.password != "")
            {
                pData = Encoding.ASCII.GetBytes(ns.password);
                plen = pData.Length;

                // The key is cut to 63 bytes for the same reason; a 63-byte key ends with the zero
                // at byte 101, the last byte of the request.
                if (plen > 63)
                    plen = 63;
            }

            if (plen > 0)
            {
                for (int i = 0; i < plen; i++)
                {
                    req[38 + i] = pData[i];
                }
            }

            // null
            req[38 + plen] = 0;

            this.Request(req, out res);

            if (res == null)
            {
                if (this.lastError == 0) { this.lastError = (int)NetErr.i_err; }
                throw new EnduraNetException("wifi write fail.");
            }

            if (res.Length < 6)
            {
                this.lastError = (int)NetErr.c_packetSize;
                throw new EnduraNetException("wifi write packe size fail.");
            }

            this.lastError = cbuf.GetWord(res, 0, cbuf.Endian.Little);
            if (this.lastError != 0)
            {
                throw new EnduraNetException(String.Format("wifi write fail. result:{0}", this.lastError));
            }
        }

        // bms
        public void BmsStartWrite(byte pow, byte evol)
        {
            byte[] res;
            // Sends a 3-byte payload: a fixed first byte 0x55, then pow and evol as given, with no
            // range check here. Only the result word of the reply is checked.
            byte[] req = new byte[9];

            req[0] = (byte)Command.BmsStartWrite;
            req[1] = 0;
            req[2] = 0;
            req[3] = 0;
            req[4] = 3;
            req[5] = 0;
            req[6] = 0x55;
            req[7] = pow;
            req[8] = evol;

            this.Request(req, out res);

            if (res == null)
            {
                if (this.lastError == 0) { this.lastError = (int)NetErr.i_err; }
                throw new EnduraNetException("bms start fail.");
            }

            if (res.Length < 6)
            {
                this.lastError = (int)NetErr.c_packetSize;
                throw new EnduraNetException("bms start packe size fail.");
            }

            this.lastError = cbuf.GetWord(res, 0, cbuf.Endian.Little);
            if (this.lastError != 0)
            {
                throw new EnduraNetException(String.Format("bms start fail. result:{0}", this.lastError));
            }
        }
    }
}
