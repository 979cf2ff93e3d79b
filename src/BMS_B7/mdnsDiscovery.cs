using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.IO;

namespace BMS_B7
{
    /// <summary>
    /// Describes one discovered device. mDnsParse fills only the four constructor values, leaving
    /// serial empty, productId 0 and the other fields at their defaults.
    /// </summary>
    public class devTarget
    {
        public string hostName;
        public string instanceName;
        public IPAddress address;
        public ushort port;
        public string serial = "";
        public ushort productId = 0;
        public ushort maxCh;
        public byte ver_h;
        public byte ver_l;
        public ushort manudate;
        public string chargerName;

        public devTarget( string hname , string iname , IPAddress ip , ushort pn )
        {
            hostName = hname;
            instanceName = iname;
            address = ip;
            port = pn;
        }
    }//! devTarget


    public class EnduraNetDiscovery
    {

        #region mdnsState
        /// <summary>
        /// Per-socket receive state, passed through BeginReceive as the AsyncState so the callback
        /// knows which socket and buffer to use and where to hand the data.
        /// </summary>
        public class mdnsState
        {
            public Socket s;
            /// <summary>
            /// One 4096-byte buffer per socket, reused for every receive on that socket.
            /// </summary>
            public byte[] buff = new byte[ 4096 ];
            public Action<byte[]> onRecv;
        }//! mdnsState

        #endregion mdnsState

        /// <summary>
        /// Sockets opened by StartBrowse, one per qualifying interface; a socket is added only
        /// after createSocket has fully configured it.
        /// </summary>
        private List<Socket> socList;

        /// <summary>
        /// Completion callback for a socket's receive. It ends the receive, hands a copy of the
        /// data to onRecv, then starts the next receive, so each socket keeps one receive pending
        /// until a call fails.
        /// </summary>
        private void OnmDnsReceive( IAsyncResult ar )
        {

            mdnsState mstate = ( mdnsState )ar.AsyncState;
            Socket soc = mstate.s;
            int len;
            try {
                // 受信したデータの長さを取得
                len = soc.EndReceive( ar );
            }
            catch {
                // When EndReceive throws, as it does once closeBrowse has closed the socket, the
                // callback returns without re-arming, which ends the loop for that socket.
                return;
            }
            //--------------------
            // データを取得
            //--------------------
            if ( len > 0 ) {
                // 受信したデータを配列にコピー
                byte[] recvBuff = new byte[ len ];
                // The copy gives onRecv an array of exactly len bytes that the next receive into
                // buff cannot overwrite.
                Array.Copy( mstate.buff , recvBuff , len );
                //--------------------
                // データも時の処理呼び出し
                //--------------------
                mstate.onRecv( recvBuff );
            }
            //--------------------
            // 非同期受信を再開する
            //--------------------
            try {
                // Re-arming happens even after a zero-length datagram. A failure here is swallowed
                // and ends the loop.
                soc.BeginReceive( mstate.buff , 0 , mstate.buff.Length , SocketFlags.None , new AsyncCallback( OnmDnsReceive ) , mstate );
            }
            catch {
                // closeBrowse closed the socket while the packet was handled.
            }

        }//!OnmDnsReceive 


        /// <summary>
        /// Returns a socket that receives mDNS traffic on one interface and sends its multicasts
        /// out through that interface.
        /// </summary>
        private Socket createSocket( int ifindex )
        {
            Socket _socket = new Socket( AddressFamily.InterNetwork , SocketType.Dgram , ProtocolType.Udp );
            try {
                // ReuseAddress must be set before Bind so that the per-interface sockets, and
                // other mDNS listeners on the host, can all bind to port 5353.
                _socket.SetSocketOption( SocketOptionLevel.Socket , SocketOptionName.ReuseAddress , true );
                // The interface index is passed in network byte order, the form in which this
                // option accepts an index rather than an address.
                _socket.SetSocketOption( SocketOptionLevel.IP , SocketOptionName.MulticastInterface , IPAddress.HostToNetworkOrder( ifindex ) );
                // With loopback off, the socket does not receive its own queries back.
                _socket.MulticastLoopback = false;
                _socket.Bind( new IPEndPoint( IPAddress.Any , 5353 ) );
                IPAddress addr = IPAddress.Parse( "224.0.0.251" );
                // Joining the group on this interface index lets the socket receive multicast
                // replies that arrive there.
                _socket.SetSocketOption( SocketOptionLevel.IP , SocketOptionName.AddMembership , new MulticastOption( addr , ifindex ) );
                // A TTL of 1 keeps the query on the local link.
                _socket.SetSocketOption( SocketOptionLevel.IP , SocketOptionName.MulticastTimeToLive , 1 );
            }
            catch {
                // The socket is closed before the exception is rethrown, because it never reaches
                // socList and closeBrowse could not close it.
                _socket.Close();
                throw;
            }
            return _socket;
        }


        public EnduraNetDiscovery()
        {
            socList = new List<Socket>();
        }


        /// <summary>
        /// Opens one socket per usable IPv4 multicast interface, starts receiving, then sends a PTR
        /// query for _valnorix_bms._tcp.local on each one. On any failure all sockets are closed and
        /// EnduraNetException is thrown.
        /// </summary>
        public void StartBrowse( Action<byte[]> recv )
        {
            // This first block only opens sockets. If any interface fails, closeBrowse closes the
            // sockets already opened, the original error goes to Trace.Log and the caller gets
            // EnduraNetException. When no interface qualifies, the list stays empty, no query is
            // sent and no exception is thrown.
            try {
                // DNS向け マルチキャスト ソケット開く
                foreach ( NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces() ) {
                    // マルチキャストの出来ないものを外す
                    if ( ( ni.NetworkInterfaceType != NetworkInterfaceType.Loopback )
                        && ( ni.NetworkInterfaceType != NetworkInterfaceType.Tunnel )
                        && ni.SupportsMulticast
                        && ni.Supports( NetworkInterfaceComponent.IPv4 )
                        && ( ni.OperationalStatus == OperationalStatus.Up ) ) {

                        // The IPv4 index serves both as the outgoing multicast interface and as
                        // the interface for the group membership in createSocket.
                        int ifindex = ni.GetIPProperties().GetIPv4Properties().Index;

                        Socket soc = this.createSocket( ifindex );
                        socList.Add( soc );
                    }
                }
            }
            catch ( Exception ex ) {
                Trace.Log( ex.Message , ex );
                this.closeBrowse();
                throw new EnduraNetException( "mdns open fail." );
            }

            try {
                foreach ( Socket s in socList ) {
                    //--------------------
                    // 非同期受信開始
                    //--------------------
                    mdnsState mstate = new mdnsState() { s = s , onRecv = recv };
                    // Receiving starts before the query is sent, so a receive is already pending
                    // when early replies arrive.
                    s.BeginReceive( mstate.buff , 0 , mstate.buff.Length , SocketFlags.None , new AsyncCallback( OnmDnsReceive ) , mstate );

                    List<byte> BrwsArr = new List<byte>();
                    // An ID of 0 and all-zero flags make a standard query with one question and no
                    // records.
                    BrwsArr.AddRange( new byte[] { 0x0 , 0x0 } );                //ID
                    BrwsArr.AddRange( new byte[] { 0x0 , 0x0 } );                //FLAG
                    BrwsArr.AddRange( new byte[] { 0x0 , 0x1 } );                //QDCOUNT
                    BrwsArr.AddRange( new byte[] { 0x0 , 0x0 } );                //ANCOUNT
                    BrwsArr.AddRange( new byte[] { 0x0 , 0x0 } );                //NSCOUNT
                    BrwsArr.AddRange( new byte[] { 0x0 , 0x0 } );                //ARCOUNT

                    string serviceName = "_valnorix_bms";
                    // Each label is written as a length byte followed by its ASCII text, which is
                    // 13, 4 and 5 bytes here.
                    BrwsArr.Add( ( byte )serviceName.Length );
                    BrwsArr.AddRange( System.Text.Encoding.ASCII.GetBytes( serviceName ) );
                    string protocol = "_tcp";
                    BrwsArr.Add( ( byte )protocol.Length );
                    BrwsArr.AddRange( System.Text.Encoding.ASCII.GetBytes( protocol ) );
                    string domain = "local";
                    BrwsArr.Add( ( byte )domain.Length );
                    BrwsArr.AddRange( System.Text.Encoding.ASCII.GetBytes( domain ) );

                    // A zero byte ends the name, followed by QTYPE 0x000C (PTR) and QCLASS 0x0001
                    // (IN). The whole query is 12 + (1 + 13) + (1 + 4) + (1 + 5) + 5 = 42 bytes.
                    BrwsArr.AddRange( new byte[] { 0x0 , 0x0 , 0xc , 0x0 , 0x01 } );

                    // The query goes to the mDNS group address and port, out through the interface
                    // chosen in createSocket.
                    s.SendTo( BrwsArr.ToArray() , BrwsArr.ToArray().Length , SocketFlags.None , new IPEndPoint( IPAddress.Parse( "224.0.0.251" ) , 5353 ) );
                }
            } catch ( Exception ex ) {
                Trace.Log( ex.Message , ex );
                this.closeBrowse();
                throw new EnduraNetException( "mdns fail." );
            }
        }


        /// <summary>
        /// Sends the same 42-byte query again on the sockets already open, without opening new
        /// ones; before StartBrowse or after closeBrowse it sends nothing. A send failure closes
        /// every socket, so StartBrowse must run again before any further queries or replies.
        /// </summary>
        public void BrowseQuery()
        {
            try {
                foreach ( Socket s in socList ) {
                    List<byte> qArr = new List<byte>();
                    qArr.AddRange( new byte[] { 0x0 , 0x0 } );                //ID
                    qArr.AddRange( new byte[] { 0x0 , 0x0 } );                //FLAG
                    qArr.AddRange( new byte[] { 0x0 , 0x1 } );                //QDCOUNT
                    qArr.AddRange( new byte[] { 0x0 , 0x0 } );                //ANCOUNT
                    qArr.AddRange( new byte[] { 0x0 , 0x0 } );                //NSCOUNT
                    qArr.AddRange( new byte[] { 0x0 , 0x0 } );                //ARCOUNT

                    string serviceName = "_valnorix_bms";
                    qArr.Add( ( byte )serviceName.Length );
                    qArr.AddRange( System.Text.Encoding.ASCII.GetBytes( serviceName ) );
                    string protocol = "_tcp";
                    qArr.Add( ( byte )protocol.Length );
                    qArr.AddRange( System.Text.Encoding.ASCII.GetBytes( protocol ) );
                    string domain = "local";
                    qArr.Add( ( byte )domain.Length );
                    qArr.AddRange( System.Text.Encoding.ASCII.GetBytes( domain ) );
                    qArr.AddRange( new byte[] { 0x0 , 0x0 , 0xc , 0x0 , 0x01 } );

                    s.SendTo( qArr.ToArray() , qArr.ToArray().Length , SocketFlags.None , new IPEndPoint( IPAddress.Parse( "224.0.0.251" ) , 5353 ) );
                }
            }
            catch ( Exception ex ) {
                Trace.Log( ex.Message , ex );
                this.closeBrowse();
                throw new EnduraNetException( "mdns fail." );
            }
        }


        /// <summary>
        /// Reads the first len bytes of buff with Tmds.MDns. It returns a devTarget, or null when
        /// the message is not a no-error response, cannot be read, or lacks a matching SRV record
        /// with a port and an A record for its target. scode records the outcome: 1 means read
        /// without trouble, 2 means not a no-error response and 0 means a read exception.
        /// </summary>
        public devTarget mDnsParse( byte[] buff , int len , string serviceName )
        {
            devTarget req = null;
            Tmds.MDns.DnsMessageReader Reader = new Tmds.MDns.DnsMessageReader( new MemoryStream( buff , 0 , len ) );
            int scode = 1;
            string instanceName = "-";
            IPAddress target = IPAddress.Parse( "0.0.0.0" );
            string hostName = null;
            // A records are keyed by owner name, and a later record for the same name replaces an
            // earlier one.
            Dictionary<string , IPAddress> hostAddrs = new Dictionary<string , IPAddress>();
            ushort port = 0;
            try {
                Tmds.MDns.Header Header = Reader.ReadHeader();
                // レスポンスメッセージでエラーの無いことを確認
                if ( Header.IsResponse && Header.IsNoError ) {
                    //--------------------
                    // 質問セクションを読み飛ばす
                    //--------------------
                    for ( int i = 0; i < Header.QuestionCount; i++ ) {
                        // The questions must be read past so the reader is positioned at the first
                        // record.
                        Reader.ReadQuestion();
                    }
                    //--------------------
                    // 質問レスポンス、権威レスポンス、追加レスポンスを読み込む
                    //--------------------
                    for ( int i = 0; i < Header.AnswerCount + Header.AuthorityCount + Header.AdditionalCount; i++ ) {
                        // Answer, authority and additional records are read as one run, so an A
                        // record is found whether it comes before or after the SRV record.
                        Tmds.MDns.RecordHeader recordHeader = Reader.ReadRecordHeader();
                        //--------------------
                        // Aレコード対応
                        //--------------------
                        if ( recordHeader.Type == Tmds.MDns.RecordType.A ) {
                            hostAddrs[ recordHeader.Name.ToString() ] = Reader.ReadARecord();
                        }
                        //--------------------
                        // SRVレコード対応
                        //--------------------
                        else if ( recordHeader.Type == Tmds.MDns.RecordType.SRV ) {
                            Tmds.MDns.Name name = recordHeader.Name;
                            //--------------------
                            // サービス名は`_valnorix_bms`のもののみ処理対象とする
                            //--------------------
                            if ( name.SubName( 1 ).ToString() == serviceName ) {
                                // When several SRV records match, the last one read wins.
                                instanceName = name.ToString();

                                // The SRV body is read only for a matching record. The data of
                                // records left unread (PTR, TXT, other SRV) is passed over by the
                                // next ReadRecordHeader.
                                Tmds.MDns.SrvRecord srvRecord = Reader.ReadSrvRecord();
                                hostName = srvRecord.Target.ToString();
                                port = srvRecord.Port;
                            }
                        } //!SRV
                    }
                }
                else {
                    scode = 2;
                }
            }
            catch {
                // Any read failure, such as a truncated or malformed message, gives scode 0 and
                // therefore a null result.
                scode = 0;
            }
            // The address is the A record of the SRV target host.
            if ( scode == 1 && port > 0 && hostAddrs.TryGetValue( hostName , out target ) )   // 正常応答の場合
            {
                // The first label of a four-label name becomes hostName, for example "Chg1" from
                // "Chg1._valnorix_bms._tcp.local".
                string[] s = instanceName.Split( '.' );
                // Port above zero is tested before the lookup, so a message with no matching SRV
                // never asks the dictionary for a hostName that is still null. An instance name
                // with fewer than four dot-separated parts gives null.
                if ( s.Length >= 4 ) {
                    // devTarget.hostName receives the first label of the instance name; the SRV
                    // target host is used only to look up the address.
                    req = new devTarget(s[ 0 ], instanceName, target, port );
                }
            }

            return req;
        }


        /// <summary>
        /// Returns 0 before StartBrowse, after closeBrowse and after any failure in StartBrowse or
        /// BrowseQuery.
        /// </summary>
        public int IsOpend()
        {
            return ( socList.Count );
        }

        
        /// <summary>
        /// Closing a socket makes its pending receive complete with an error, which ends the
        /// OnmDnsReceive loop for that socket.
        /// </summary>
        public void closeBrowse()
        {
            foreach ( Socket s in socList ) {
                if ( s != null ) {
                    s.Close();
                }
            }
            // Clearing the list makes IsOpend return 0 and lets a later StartBrowse start with no
            // sockets.
            socList.Clear();
        }

    }

}
