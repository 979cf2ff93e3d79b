/*
 * Finds network adapters by mDNS browsing and opens a session to each on bmsPort to read status,
 * logs and network settings, or to write names, settings, time and recording starts. Each public
 * search resets the shared queue, address cache, flags and MdnsEvent. It then starts a timer that
 * requests a browse query every mdnsCyc interval and ends the search after mdnsRetry ticks, and
 * waits on MdnsEvent, which the timer and the browse callback both set. Packets are filtered by a
 * GetMdnsTarget overload, session work is retried up to Retry times, and the browse is closed on
 * exit. Because every search resets these fields, calls on one instance have to run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Sockets;
using System.Net;
using System.Timers;
using System.Windows.Forms;
using VALNORIX.Tools;

namespace BMS_B7 {
    public class NetAdapters {
        /// <summary>
        /// Port that every session opens on a discovered adapter address.
        /// </summary>
        int bmsPort = 57423;
        EnduraNetDiscovery MdnsProc;
        /// <summary>
        /// Raw packets handed over by the browse callback; the wait loops take them one at a time.
        /// </summary>
        SyncQueue<byte[]> MdnsQue;
        AutoResetEvent MdnsEvent;
        AutoResetEvent completeEvent;
        /// <summary>
        /// Addresses already accepted during the current search; a later answer from the same
        /// address is dropped, so each adapter is handled once per search.
        /// </summary>
        Dictionary<System.Net.IPAddress, devTarget> MdnsCash;
        /// <summary>
        /// Set by the timer after its last tick, or by SysInfoUpdate once enough reads have
        /// started; the wait loops end on it.
        /// </summary>
        bool MdnsStop;
        /// <summary>
        /// Set by the timer and cleared by the wait loop after it sends BrowseQuery, so the query
        /// goes out from the loop's thread and not the timer's.
        /// </summary>
        bool MdnsReq;
        public object ifLock;

        ///  <summary>
        ///  ネットワークアダプタのプロダクトIDから対象情報を取り出す
        /// 
        /// </summary>
        AdapterModel AdapterTypeIsFound(ushort id) {
			AdapterModel ret = null;

            // Returns the first configured model whose ProductID matches, or null when none does;
            // SysInfoUpdate drops adapters that get null.
            foreach(var V in BmsConfig.AdapterConfigs) {
                if(V.ProductID == id) {
                    ret = V;
                    break;
                }
            }
            return ret;
        }

        #region 情報読み込み単位毎の関数化
        void ChannelInfoRead(EnduraNetSession ens, int ch, ChannelInfo ci) {
            // Uses the one-argument SelectChannel before the status read; SysInfoRead runs this
            // before the battery and log reads for the same channel.
            ens.SelectChannel((byte)ch);
            ens.ChannelStatusRead(ci);
        }

        void BatteryInfoRead(EnduraNetSession ens, int ch, ChannelInfo ci) {
            ens.BatteryDataRead(ci, BmsConfig.netAdapter.battRdWait);
            // When the status is Complite or Wait but Vmt came back as 0, the read is repeated
            // once; a second zero is kept as it is.
            if(ci.VmcStat == _VmcStat.Complite || ci.VmcStat == _VmcStat.Wait) {
                if(ci.Vmt == 0) {
                    ens.BatteryDataRead(ci, BmsConfig.netAdapter.battRdWait);
                }
            }
        }

        void GraphInfoRead(EnduraNetSession ens, int ch, ChannelInfo ci, bool withLogRec, frmProgress progress) {
            // Selects the channel with a second argument of 0, unlike ChannelInfoRead. Records are
            // read only when the header read left a Graph. SysInfoRead passes false and no
            // progress form; GraphInfoUpdate passes true.
            ens.SelectChannel((byte)ch, 0);
            ens.LogHeaderRead(ci, withLogRec);
            if(ci.Graph != null) {
                ens.LogRecRead(ci.Graph, progress);
            }
        }

        void SysInfoRead(EnduraNetSession ens, devTarget target, AdapterInfo ai) {
            ens.Open(target.address, bmsPort);
            // ChargerInfoRead fills target, and the adapter fields below are copied from it rather
            // than from the mDNS answer.
            ens.ChargerInfoRead(target);

            ai.Pid = target.productId;
            ai.SerialString = target.serial;
            ai.VersionH = target.ver_h;
            ai.VersionL = target.ver_l;
            ai.uIndex = -1;
            ai.Name = target.chargerName;
            ai.MaxChannel = target.maxCh;

            //最大4チャンネル
            if(ai.MaxChannel > 4) {
                // A reported count of 6 becomes 4, so the loop reads channels 0 to 3 at most.
                ai.MaxChannel = 4;
            }
            for(int j = 0; j < ai.MaxChannel; j++) {
                // 0xFFFF goes in before the reads; if it is still there afterwards, the time
                // adjustment below is skipped.
                ai.Channel[j].TimeLeft = 0xFFFF;
                ChannelInfoRead(ens, j, ai.Channel[j]);
                BatteryInfoRead(ens, j, ai.Channel[j]);
                GraphInfoRead(ens, j, ai.Channel[j], false, null);
                //表示タイム値 補正
                if(ai.Pid == 0x3A && ai.Channel[j].TimeLeft != 0xFFFF) {
                    //表示時間補正値 = デフォルト[秒] = 5秒
                    if(ai.Channel[j].TimeLeft > 5) {
                        // Only for product ID 0x3A: 12 becomes 7, while 5 or less becomes 0, so
                        // nothing is subtracted from a value of 5 or below.
                        ai.Channel[j].TimeLeft -= 5;
                    } else {
                        ai.Channel[j].TimeLeft = 0;
                    }
                }
            }
        }

        bool AdapterIdSetting(EnduraNetSession ens, AdapterInfo ai, devTarget target, string chgname) {
            ens.Open(target.address, bmsPort);
            ens.ChargerNameWrite(chgname);
            // Waits WriteWait between the name write and the read-back; the name put into ai comes
            // from that read-back, not from chgname.
            Thread.Sleep(BmsConfig.netAdapter.WriteWait);
            ens.ChargerInfoRead(target);
            ai.VersionH = target.ver_h;
            ai.VersionL = target.ver_l;
            ai.uIndex = -1;
            ai.Name = target.chargerName;
            // Every path that finishes returns true; any failure reaches the caller as an
            // exception, which the public AdapterIdSetting retries.
            return true;
        }

        #endregion

        #region mdns データの作成
        /// <summary>
        /// 対象のミドルウェアか確認
        /// </summary>
        devTarget GetMdnsTarget(byte[] buff, Dictionary<System.Net.IPAddress, devTarget> cash, List<string> hnames) {
            devTarget dt = MdnsProc.mDnsParse(buff, buff.Length, "_valnorix_bms._tcp.local.");
            if(dt == null) return null;
            // An address already accepted in this search is ignored, so an adapter that answers
            // several browse queries is processed once.
            if(cash.ContainsKey(dt.address)) return null;

            // The host name only has to start with one of the configured names, so "ABC" accepts
            // "ABC-01". A name matching none is not cached, and its later answers are parsed and
            // rejected again.
            foreach(var s in hnames) {
                if(dt.hostName.StartsWith(s)) {
                    cash.Add(dt.address, dt);
                    return dt;
                }
            }
            return null;
        }
        devTarget GetMdnsTarget(byte[] buff, Dictionary<System.Net.IPAddress, devTarget> cash) {
            devTarget dt = MdnsProc.mDnsParse(buff, buff.Length, "_valnorix_bms._tcp.local.");
            if(dt == null) return null;
            // Accepts only hosts that have an adapter setting in BmsConfig; SysInfoUpdate relies
            // on that setting existing later.
            var s = BmsConfig.AttachAdapterSetting(dt.hostName);
			if (s == null) return null;

			if (cash.ContainsKey(dt.address)) return null;

            cash.Add(dt.address, dt);
            return dt;
        }
        devTarget GetMdnsTarget(byte[] buff, Dictionary<System.Net.IPAddress, devTarget> cash, string hname) {
            devTarget dt = MdnsProc.mDnsParse(buff, buff.Length, "_valnorix_bms._tcp.local.");
            if(dt == null) return null;
            // Requires an exact, case-sensitive match with the one requested host name.
            if(dt.hostName != hname) return null;
            if(cash.ContainsKey(dt.address)) return null;

            cash.Add(dt.address, dt);
            return dt;
        }
        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public NetAdapters() {
            MdnsProc = new EnduraNetDiscovery();
            MdnsQue = new SyncQueue<byte[]>(128);
            MdnsEvent = new AutoResetEvent(false);
            completeEvent = new AutoResetEvent(false);
            MdnsCash = new Dictionary<IPAddress, devTarget>();
            ifLock = new object();
        }

        /// <summary>
        /// MDNS で見つかるデバイスを MDNSのビューに表示する
        /// onRecv : Mdns(DeviceSerch) で見つかった devtarget ごとにコールバックされる
        /// </summary>
        /// <param name="onRecv"></param>
        public void SeachAll(Action<devTarget> onRecv) {
            // Clears the state left by any earlier call on this instance, so adapters found then
            // are reported again.
            MdnsStop = false;
            MdnsReq = false;
            MdnsQue.Clear();
            MdnsCash.Clear();
            MdnsEvent.Reset();
            using(System.Timers.Timer tm = new System.Timers.Timer(BmsConfig.netAdapter.mdnsCyc)) {
                int cyc = 0;
                // Raised on a thread-pool thread. With mdnsRetry = 3, ticks 0 to 2 request a query
                // and the fourth tick stops the timer and ends the loop, so the search lasts about
                // four mdnsCyc intervals.
                tm.Elapsed += (sender, e) => {
                    if(cyc < BmsConfig.netAdapter.mdnsRetry) {
                        MdnsReq = true;
                        MdnsEvent.Set();
                    } else {
                        tm.Stop();
                        MdnsStop = true;
                        MdnsEvent.Set();
                    }
                    ++cyc;
                };
                tm.Start();
                try {
                    //recvはバックエンド側で受信で呼ばれている
                    MdnsProc.StartBrowse(recv: (buff) => { MdnsQue.Enqueue(buff); MdnsEvent.Set(); });

                    while(true) {
						// One AutoResetEvent serves both the timer and incoming packets. Several
						// signals before a wait count as one, so the event is set again after each
						// packet taken, until the queue is empty.
						MdnsEvent.WaitOne();
						// The stop flag is checked before the queue, so packets still queued at
						// that point are not processed.
						if (MdnsStop) break;

						if (MdnsReq) {
							//検出要求を発行
							MdnsProc.BrowseQuery();
							MdnsReq = false;
						}
						//検出したデバイスを処理する
						byte[] buff;
						// An empty queue sends the loop back to waiting.
						if (MdnsQue.Dequeue(out buff) == false) continue;
						MdnsEvent.Set();
						//デバイスかどうか
						devTarget tg = GetMdnsTarget(buff, MdnsCash, BmsConfig.NetAdaptersHostnames);
						if (tg == null) continue;
						
						//切断するまで接続する
						Exception ex = null;
						for (int i = 0; i < BmsConfig.netAdapter.Retry; i++) {
							try {
								// Each attempt uses a fresh session that is closed before onRecv
								// runs, so the callback gets tg as filled by ChargerInfoRead.
								using (EnduraNetSession ens = new EnduraNetSession(BmsConfig.netAdapter.SocTimeout)) {
									try {
										ens.Open(tg.address, bmsPort);
										ens.ChargerInfoRead(tg);
									} finally {
										ens.Close();
									}
									onRecv(tg);
								}
								ex = null;
								break;
							} catch (Exception err) {
								ex = err;
							}
							// Reached only after a failed attempt, including the last one; a
							// success breaks out before the wait.
							Thread.Sleep(BmsConfig.netAdapter.RetryWait);
						}
						// Only the last failure is logged; the loop then goes on with the next
						// queued packet.
						if (ex != null) {
							Trace.Log($@"SeachAll fiail. {tg.hostName}", ex);
						}
					}
                }
				catch (Exception ex) {
					//異常が発生したら放棄
					Trace.Log(ex.Message, ex);
				}
				finally {
					// Runs on every exit from the search, including after an exception, but closes
					// the browse only when IsOpend reports more than zero.
					if (MdnsProc.IsOpend() > 0) {
						MdnsProc.closeBrowse();
					}
				}
			}
        }

        /// <summary>
        /// MdnsでServicepathを探して返すオブジェクトリスト(AdajterInfoに詰めて返す)
        /// daytimeSetting : 見つかったオブジェクトにVmcサーバ用コマンドを送る
        /// </summary>
        /// <param name="daytimeSetting"></param>
        /// <returns></returns>
        public AdapterInfo[] SysInfoUpdate(bool daytimeSetting = false) {
            MdnsStop = false;
            MdnsReq = false;
            MdnsQue.Clear();
            MdnsCash.Clear();
            MdnsEvent.Reset();
            completeEvent.Reset();
            SyncList<AdapterInfo> alist = new SyncList<AdapterInfo>();
            // With no configured adapter settings, the method waits 100 ms and returns an empty
            // array without browsing.
            int tnum = BmsConfig.NetAdapterSettingsCount();
            if (tnum == 0) {
                Thread.Sleep(100);
                return alist.ToArray();
            }
            // The wait loop runs on its own task, while the calling thread starts the timer and
            // browse and then blocks on this task.
            Task tb = Task.Factory.StartNew(() => {
                List<Task> tlist = new List<Task>();
                while(true) {
                    MdnsEvent.WaitOne();
                    if(MdnsStop) {
                        // Waits for every started read before returning. A failed read makes
                        // WaitAll throw, which faults this task and reaches the AggregateException
                        // handler through Task.WaitAll(tb).
                        Task.WaitAll(tlist.ToArray());
                        return;
                    }
                    if(MdnsReq) {
                        // Queries stop going out once as many reads have started as there are
                        // configured adapters.
                        if(tnum > tlist.Count) {
                            MdnsProc.BrowseQuery();
                        }
                        MdnsReq = false;
                    }
                    byte[] buff;
                    if(MdnsQue.Dequeue(out buff) == false) continue;
                    MdnsEvent.Set();

                    // Uses the overload that requires a configured adapter setting for the host
                    // name.
                    var tg = GetMdnsTarget(buff, MdnsCash);
                    if(tg == null) continue;

                    var ai = new AdapterInfo(tg.hostName);
                    // Each accepted adapter is read on its own child task, so the loop keeps
                    // taking packets while earlier adapters are still being read. Since tg and ai
                    // are declared inside the loop, each task keeps its own pair.
                    tlist.Add(Task.Factory.StartNew(() => {
						Exception ex = null;
						bool added = false;
                        for(int i = 0; i < BmsConfig.netAdapter.Retry; i++) {
                            try {
                                using(EnduraNetSession ens = new EnduraNetSession(BmsConfig.netAdapter.SocTimeout)) {
                                    try {
                                        SysInfoRead(ens, tg, ai);
                                        // The adapter is added to the list before the time is
                                        // written. A failure in the time write does not undo the
                                        // add, and a retry does not add it again.
                                        if(!added) {
                                            alist.Add(ai);
                                            added = true;
                                        }

                                        // The time zone and date-time are written only when the
                                        // caller asks, within the same session as the read.
                                        if(daytimeSetting) {
                                            ens.TimezoneWrite();
                                            ens.DaytimeWrite();
                                        }
                                    } finally {
                                        ens.Close();
                                    }
                                }
                                return;
                            } catch(Exception ex1) {
                                ex = ex1;
                            }
                            Thread.Sleep(BmsConfig.netAdapter.RetryWait);
                        }
                        if (ex != null) {
							Trace.Log($@"SysInfoUpdateAsync fail. {tg.hostName}", ex);
						}
						// After Retry failed attempts the task throws, and only the last error is
						// logged. With Retry at 0 the loop never runs, nothing is logged, and the
						// task still throws.
						throw new EnduraNetException("read fail. (try over)");
                    }, TaskCreationOptions.AttachedToParent));

                    // Ends the search early once reads have started for all configured adapters.
                    // With two settings, the second accepted adapter sets the stop flag without
                    // waiting for the timer.
                    if(tnum <= tlist.Count) {
                        MdnsStop = true;
                        MdnsEvent.Set();
                    }
                }
            });

			try {
				using(System.Timers.Timer tm = new System.Timers.Timer(BmsConfig.netAdapter.mdnsCyc)) {
					int cyc = 0;
					tm.Elapsed += (sender, e) => {
						if(cyc < BmsConfig.netAdapter.mdnsRetry) {
							MdnsReq = true;
							MdnsEvent.Set();
						} else {
							tm.Stop();
							MdnsStop = true;
							MdnsEvent.Set();
						}
						++cyc;
					};
					tm.Start();

					MdnsProc.StartBrowse(recv: (buff) => { MdnsQue.Enqueue(buff); MdnsEvent.Set(); });
					// Returns only after the wait loop ends and all attached read tasks finish.
					Task.WaitAll(tb);
					tm.Stop();
				}
			}
			catch (AggregateException ex) {
				// Failed adapter reads arrive here as nested exceptions; each one is logged, and
				// the method still returns the adapters that were read.
				foreach (var err in ex.Flatten().InnerExceptions) {
					Trace.Log(err.Message, err);
				}
			}
			catch (Exception ex) {
				//異常が発生したら放棄
				Trace.Log(ex.Message, ex);
			}
			finally {
				if (MdnsProc.IsOpend() > 0) {
					MdnsProc.closeBrowse();
				}
			}

			// Adapters whose product ID matches no configured model are left out.
			AdapterInfo[] ret = alist.ToArray().Where(a => AdapterTypeIsFound(a.Pid) != null).ToArray();
			foreach(var ai in ret) {
				AdapterModel am = AdapterTypeIsFound(ai.Pid);
				ai.ModelName = am.ModelName;
				ai.DisPowMax = am.DisPowMax;
				ai.DisPowMin = am.DisPowMin;
				ai.DisEndVolMax = am.DisEndVolMax;
				ai.DisEndVolMin = am.DisEndVolMin;
				// Raises the minimum end voltage to at least 110: a model value of 100 becomes
				// 110, while 120 stays as it is.
				if(ai.DisEndVolMin < 110) {
					ai.DisEndVolMin = 110;
				}
				//VMC ID の作成
				string serial = ai.SerialStr();
				// The name, model name and serial are joined with four spaces; AdapterIdSetting
				// builds the same format after a rename.
				ai.ViewID = string.Format("{0}    {1}    {2}", ai.Name, ai.ModelName, serial);

				//ネットワークアダプタ設定の探索
				AdapterSetting setting = BmsConfig.AttachAdapterSetting(ai.hostName);
				// Runs over the full ai.Channel length, not MaxChannel, and overwrites any values
				// read from the adapter with the configured ID, power and end voltage.
				// setting.channels needs at least that many entries.
				for(int ch = 0; ch < ai.Channel.Length; ch++) {
					//ID等の登録／上書き
					ai.Channel[ch].ChannelId = setting.channels[ch].Id;
					ai.Channel[ch].DisPow = setting.channels[ch].DisPow;
					ai.Channel[ch].DisEndVol = setting.channels[ch].EndVol;
				}
			}
			return ret;
        }

        /// <summary>
        /// ログ情報の取得
        /// </summary>
        /// <param name="ai"></param>
        /// <param name="ch"></param>
        public void GraphInfoUpdate(AdapterInfo ai, int ch, frmProgress progress) {
			//自動的に切断される（自動接続を解除し手動で接続した場合も対象）

			bool ok = false;
            MdnsStop = false;
            MdnsReq = false;
            MdnsQue.Clear();
            MdnsCash.Clear();
            MdnsEvent.Reset();
            Exception ex1 = null;
            using (System.Timers.Timer tm = new System.Timers.Timer(BmsConfig.netAdapter.mdnsCyc)) {
                int cyc = 0;
                tm.Elapsed += (sender, e) => {
                    if (cyc < BmsConfig.netAdapter.mdnsRetry) {
                        MdnsReq = true;
                        MdnsEvent.Set();
                    } else {
                        tm.Stop();
                        MdnsStop = true;
                        MdnsEvent.Set();
                    }
                    ++cyc;
                };
                tm.Start();
                try {
                    MdnsProc.StartBrowse(recv: (buff) => { MdnsQue.Enqueue(buff); MdnsEvent.Set(); });
                    devTarget tg = null;
                    while (true) {
                        MdnsEvent.WaitOne();
                        if (MdnsStop) break;
                        if (MdnsReq) {
                            MdnsProc.BrowseQuery();
                            MdnsReq = false;
                        }
                        //検出したデバイスを処理する
                        byte[] buff;
                        if (MdnsQue.Dequeue(out buff) == false) continue;
                        MdnsEvent.Set();
                        //デバイスかどうか
                        tg = GetMdnsTarget(buff, MdnsCash, ai.hostName);
                        if (tg == null) continue;
						break;
                    }
					if (tg != null) {
						// BMSネットワーク識別 ポーリング停止
						//  ※ コネクション(セッション)は即切断 サーバ側でメンテする
						tm.Stop();

						//切断するまで接続する
						for(int i = 0; i < BmsConfig.netAdapter.Retry; i++) {
							try {
								using(EnduraNetSession ens = new EnduraNetSession(BmsConfig.netAdapter.SocTimeout)) {
									try {
										ens.Open(tg.address, bmsPort);
										// Passes true so the log records are read along with the
										// header, and the progress form is updated by LogRecRead.
										GraphInfoRead(ens, ch, ai.Channel[ch], true, progress);
									} finally {
										ens.Close();
									}
								}
								ok = true;
								ex1 = null;
								break;
							} catch(Exception err) {
								//読み込み失敗の場合、ゼロデータをセットする
								ai.Channel[ch].Graph = null;
								ok = false;
								ex1 = err;
							}
							Thread.Sleep(BmsConfig.netAdapter.RetryWait);
						}
					}
				}
				catch (Exception ex) {
					if (ex1 != null) {
						Trace.Log($@"GraphInfoUpdate fail. {ai.hostName}", ex1);
					}
					Trace.Log(ex.Message, ex);
					throw new EnduraNetException(Properties.Resources.ErrNetCommRead);
				}
				finally {
					if (MdnsProc.IsOpend() > 0) {
						MdnsProc.closeBrowse();
					}
				}
			}
			// A read that finished but left Graph null also counts as a failure, so the caller
			// gets either a Graph or an exception.
			if(!ok || ai.Channel[ch].Graph == null) {
				if(ex1 != null) {
					Trace.Log($@"GraphInfoUpdate fail. {ai.hostName}", ex1);
				}
				throw new EnduraNetException(Properties.Resources.ErrNetCommRead);
			}
		}
		/// <summary>
		/// Finds the adapter named exactly hname, reads its wired and Wi-Fi settings into ns, and
		/// writes the time zone and date-time in the same session. Throws EnduraNetException when
		/// the adapter is not found in time or every attempt fails.
		/// </summary>
		public void NetworkInofUpdate(string hname, NetworkSetting ns) {
            //自動的に切断される（自動接続を解除し手動で接続した場合も対象）
            bool ok = false;
            MdnsStop = false;
            MdnsReq = false;
            MdnsQue.Clear();
            MdnsCash.Clear();
            MdnsEvent.Reset();
            Exception ex1 = null;
            using (System.Timers.Timer tm = new System.Timers.Timer(BmsConfig.netAdapter.mdnsCyc)) {
                int cyc = 0;
                tm.Elapsed += (sender, e) => {
                    if (cyc < BmsConfig.netAdapter.mdnsRetry) {
                        MdnsReq = true;
                        MdnsEvent.Set();
                    } else {
                        tm.Stop();
                        MdnsStop = true;
                        MdnsEvent.Set();
                    }
                    ++cyc;
                };
                tm.Start();
                try {
                    MdnsProc.StartBrowse(recv: (buff) => { MdnsQue.Enqueue(buff); MdnsEvent.Set(); });
                    devTarget tg = null;
                    while (true) {
                        MdnsEvent.WaitOne();
                        if (MdnsStop) break;
                        if (MdnsReq) {
                            MdnsProc.BrowseQuery();
                            MdnsReq = false;
                        }
                        //検出したデバイスを処理する
                        byte[] buff;
                        if (MdnsQue.Dequeue(out buff) == false) continue;
                        MdnsEvent.Set();
                        //デバイスかどうか
                        tg = GetMdnsTarget(buff, MdnsCash, hname);
                        if (tg == null) continue;
						break;
                    }
					if (tg != null) {
						// BMSネットワーク識別 ポーリング停止
						//  ※ コネクション(セッション)は即切断 サーバ側でメンテする
						tm.Stop();

						//切断するまで接続する
						for(int i = 0; i < BmsConfig.netAdapter.Retry; i++) {
							try {
								using(EnduraNetSession ens = new EnduraNetSession(BmsConfig.netAdapter.SocTimeout)) {
									try {
										ens.Open(tg.address, bmsPort);
										// The reads come before the writes, so a failed time write
										// repeats the whole sequence, reads included, on the next
										// attempt.
										ens.NetworkInfoRead(ns);
										ens.WifiInfoRead(ns);
										ens.TimezoneWrite();
										ens.DaytimeWrite();
									} finally {
										ens.Close();
									}
								}
								ok = true;
								ex1 = null;
								break;
							} catch(Exception err) {
								ex1 = err;
								ok = false;
							}
							Thread.Sleep(BmsConfig.netAdapter.RetryWait);
						}
					}
				}
				catch(Exception ex) {
					if(ex1 != null) {
						Trace.Log($@"NetworkInofUpdate fail {hname}", ex1);
					}
					Trace.Log(ex.Message, ex);
					throw new EnduraNetException(Properties.Resources.ErrNetCommRead);
				}
				finally {
					if (MdnsProc.IsOpend() > 0) {
						MdnsProc.closeBrowse();
					}
				}
			}
			if(!ok) {
				if(ex1 != null) {
					Trace.Log($@"NetworkInofUpdate fail {hname}", ex1);
				}
				throw new EnduraNetException(Properties.Resources.ErrNetCommRead);
			}
		}

        /// <summary>
        /// 充放電記録開始
        /// </summary>
        /// <param name="ai"></param>
        /// <param name="ch"></param>
        /// <param name="pow"></param>
        /// <param name="evol"></param>
        public void BmsRecordingStart(AdapterInfo ai, int ch, byte pow, byte evol) {
            //自動的に切断される（自動接続を解除し手動で接続した場合も対象）
            bool ok = false;
            MdnsStop = false;
            MdnsReq = false;
            MdnsQue.Clear();
            MdnsCash.Clear();
            MdnsEvent.Reset();
            Exception ex1 = null;
            using (System.Timers.Timer tm = new System.Timers.Timer(BmsConfig.netAdapter.mdnsCyc)) {
                int cyc = 0;
                tm.Elapsed += (sender, e) => {
                    if (cyc < BmsConfig.netAdapter.mdnsRetry) {
                        MdnsReq = true;
                        MdnsEvent.Set();
                    } else {
                        tm.Stop();
                        MdnsStop = true;
                        MdnsEvent.Set();
                    }
                    ++cyc;
                };
                tm.Start();
                try {
                    MdnsProc.StartBrowse(recv: (buff) => { MdnsQue.Enqueue(buff); MdnsEvent.Set(); });
                    devTarget tg = null;
                    while (true) {
                        MdnsEvent.WaitOne();
                        if (MdnsStop) break;
                        if (MdnsReq) {
                            MdnsProc.BrowseQuery();
                            MdnsReq = false;
                        }
                        //検出したデバイスを処理する
                        byte[] buff;
                        if (MdnsQue.Dequeue(out buff) == false) continue;
                        MdnsEvent.Set();
                        //デバイスかどうか
                        tg = GetMdnsTarget(buff, MdnsCash, ai.hostName);
                        if (tg == null) continue;
                        break;
                    }
					if (tg != null) {
						// BMSネットワーク識別 ポーリング停止
						//  ※ コネクション(セッション)は即切断 サーバ側でメンテする
						tm.Stop();

						//切断するまで接続する
						for(int i = 0; i < BmsConfig.netAdapter.Retry; i++) {
							try {
								using(EnduraNetSession ens = new EnduraNetSession(BmsConfig.netAdapter.SocTimeout)) {
									try {
										ens.Open(tg.address, bmsPort);
										// The channel is selected first in the same session, so
										// the start command applies to channel ch.
										ens.SelectChannel((byte)ch);
										ens.BmsStartWrite(pow, evol);
										//ここで表示用情報の上書きを行う。(覚書)
										ai.Channel[ch].VmcStat = _VmcStat.Wait;
										ai.Channel[ch].IsBmsRec = true;
									} finally {
										ens.Close();
									}
								}
								ex1 = null;
								ok = true;
								break;
							} catch(Exception err) {
								ex1 = err;
								ok = false;
							}
							Thread.Sleep(BmsConfig.netAdapter.RetryWait);
						}
					}
				}
				catch(Exception ex) {
					if(ex1 != null) {
						Trace.Log($@"BmsRecordingStart fail. {ai.hostName}", ex1);
					}
					Trace.Log(ex.Message, ex);
					throw new EnduraNetException(Properties.Resources.ErrNetCommWrite);
				}
				finally {
					if (MdnsProc.IsOpend() > 0) {
						MdnsProc.closeBrowse();
					}
				}
			}
			if(!ok) {
				if(ex1 != null) {
					Trace.Log($@"BmsRecordingStart fail. {ai.hostName}", ex1);
				}
				// Unlike the read operations, failure here is reported with the write error
				// message.
				throw new EnduraNetException(Properties.Resources.ErrNetCommWrite);
			}
		}

        /// <summary>
        /// ネットワーク設定（ipより）
        /// </summary>
        /// <param name="hname"></param>
        /// <param name="ns"></param>
        public void AdapterSetting(string hname, NetworkSetting ns) {
            //自動的に切断される（自動接続を解除し手動で接続した場合も対象）
            bool ok = false;
            MdnsStop = false;
            MdnsReq = false;
            MdnsQue.Clear();
            MdnsCash.Clear();
            MdnsEvent.Reset();
            Exception ex1 = null;
            using (System.Timers.Timer tm = new System.Timers.Timer(BmsConfig.netAdapter.mdnsCyc)) {
                int cyc = 0;
                tm.Elapsed += (sender, e) => {
                    if (cyc < BmsConfig.netAdapter.mdnsRetry) {
                        MdnsReq = true;
                        MdnsEvent.Set();
                    } else {
                        tm.Stop();
                        MdnsStop = true;
                        MdnsEvent.Set();
                    }
                    ++cyc;
                };
                tm.Start();
                try {
                    MdnsProc.StartBrowse(recv: (buff) => { MdnsQue.Enqueue(buff); MdnsEvent.Set(); });
                    devTarget tg = null;
                    while (true) {
                        MdnsEvent.WaitOne();
                        if (MdnsStop) break;
                        if (MdnsReq) {
                            MdnsProc.BrowseQuery();
                            MdnsReq = false;
                        }
                        //検出したデバイスを処理する
                        byte[] buff;
                        if (MdnsQue.Dequeue(out buff) == false) continue;
                        MdnsEvent.Set();
                        //デバイスかどうか
                        tg = GetMdnsTarget(buff, MdnsCash, hname);
                        if (tg == null) continue;
                        break;
                    }
					if (tg != null) {
						// BMSネットワーク識別 ポーリング停止
						//  ※ コネクション(セッション)は即切断 サーバ側でメンテする
						tm.Stop();

						for(int i = 0; i < BmsConfig.netAdapter.Retry; i++) {
							try {
								//切断するまで接続する
								using(EnduraNetSession ens = new EnduraNetSession(BmsConfig.netAdapter.SocTimeout)) {
									try {
										ens.Open(tg.address, bmsPort);
										// The time zone and date-time are written on every call.
										// The name, IP and Wi-Fi settings are written only when
										// their flag in ns is set, in that order.
										ens.TimezoneWrite();
										ens.DaytimeWrite();
										if(ns.IsCnamechanged) {
											ens.ChargerNameWrite(ns.cname);
										}
										if(ns.IsIpChanged) {
											ens.NetworkInfoWrite(ns);
										}
										if(ns.IsWifiChanged) {
											ens.WifiInfoWrite(ns);
										}
									} finally {
										ens.Close();
									}
								}
								ok = true;
								ex1 = null;
								break;
							} catch(Exception err) {
								ex1= err;
								ok = false;
							}
							Thread.Sleep(BmsConfig.netAdapter.RetryWait);
						}
					}
				} catch(Exception ex) {
					if(ex1 != null) {
						Trace.Log($@"AdapterSetting fail. {hname}", ex1);
					}
					Trace.Log(ex.Message, ex);
					throw new EnduraNetException(Properties.Resources.ErrNetCommRead);
				}
				finally {
					if (MdnsProc.IsOpend() > 0) {
						MdnsProc.closeBrowse();
					}
				}
			}
			if(!ok) {
				if(ex1 != null) {
					Trace.Log($@"AdapterSetting fail. {hname}", ex1);
				}
				throw new EnduraNetException(Properties.Resources.ErrNetCommWrite);
			}
		}

        /// <summary>
        /// ネットワーク設定（ID)
        /// </summary>
        public void AdapterIdSetting(AdapterInfo ai, string id) {
            //自動的に切断される（自動接続を解除し手動で接続した場合も対象）
            bool ok = false;
            MdnsStop = false;
            MdnsReq = false;
            MdnsQue.Clear();
            MdnsCash.Clear();
            MdnsEvent.Reset();
            Exception ex1 = null;

            using(System.Timers.Timer tm = new System.Timers.Timer(BmsConfig.netAdapter.mdnsCyc)) {
                int cyc = 0;
                tm.Elapsed += (sender, e) => {
                    if(cyc < BmsConfig.netAdapter.mdnsRetry) {
                        MdnsReq = true;
                        MdnsEvent.Set();
                    } else {
                        tm.Stop();
                        MdnsStop = true;
                        MdnsEvent.Set();
                    }
                    ++cyc;
                };
                tm.Start();
                try {
                    MdnsProc.StartBrowse(recv: (buff) => { MdnsQue.Enqueue(buff); MdnsEvent.Set(); });
                    devTarget tg = null;
                    while(true) {
                        MdnsEvent.WaitOne();
                        if(MdnsStop) break;
                        if(MdnsReq) {
                            MdnsProc.BrowseQuery();
                            MdnsReq = false;
                        }
                        //検出したデバイスを処理する
                        byte[] buff;
                        if(MdnsQue.Dequeue(out buff) == false) continue;
                        MdnsEvent.Set();
                        //デバイスかどうか
                        tg = GetMdnsTarget(buff, MdnsCash, ai.hostName);
                        if(tg == null) continue;

						break;
                    }
					if (tg != null) {
						// BMSネットワーク識別 ポーリング停止
						//  ※ コネクション(セッション)は即切断 サーバ側でメンテする
						tm.Stop();

						//切断するまで接続する
						for(int i = 0; i < BmsConfig.netAdapter.Retry; i++) {
							try {
								using(EnduraNetSession ens = new EnduraNetSession(BmsConfig.netAdapter.SocTimeout)) {
									try {
										// The private overload opens the session itself, writes
										// the name and reads it back into ai and tg.
										AdapterIdSetting(ens, ai, tg, id);
									} finally {
										ens.Close();
									}
								}
								ex1 = null;
								ok = true;
								break;
							} catch(Exception err) {
								ex1 = err;
								ok = false;
							}
							Thread.Sleep(BmsConfig.netAdapter.RetryWait);
						}
					}
				}
				catch(Exception ex) {
					if(ex1 != null) {
						Trace.Log($@"AdapterIdSettingAsync fail. {ai.hostName}", ex1);
					}
					Trace.Log(ex.Message, ex);
					throw new EnduraNetException(Properties.Resources.ErrNetCommWrite);
				}
				finally {
					if (MdnsProc.IsOpend() > 0) {
						MdnsProc.closeBrowse();
					}
				}
			}
			if(!ok) {
				if (ex1 != null) {
					Trace.Log($@"AdapterIdSettingAsync fail. {ai.hostName}", ex1);
					Trace.Log(ex1.Message, ex1);
				}
				throw new EnduraNetException(Properties.Resources.ErrNetCommWrite);
			}
			// Rebuilds ViewID only after success, using the name read back from the adapter; on
			// failure the exception above leaves ViewID unchanged.
			string serial = ai.SerialStr();
			ai.ViewID = string.Format("{0}    {1}    {2}", ai.Name, ai.ModelName, serial);
		}

		/// <summary>
		/// 容量設定
		/// </summary>
		/// <param name="ai"></param>
		/// <param name="chid"></param>
		/// <param name="dispow"></param>
		/// <param name="endvol"></param>
		public void ChannelSetting(AdapterInfo ai, string[] chid, byte[] dispow, byte[] endvol) {
            // Only the locally stored setting and ai are changed here; nothing is sent to the
            // adapter. chid, dispow and endvol each need at least MaxChannel entries.
            AdapterSetting setting = BmsConfig.AttachAdapterSetting(ai.hostName);
            //この段階ではサーバーへの設定はしない
            //完了後の情報取得時に使用する
            for(int ch = 0; ch < ai.MaxChannel; ch++) {
                //パワ下限・上給確認
                byte pow = dispow[ch];
                // Clamps into the model range: with DisPowMin 10 and DisPowMax 50, 5 becomes 10,
                // 60 becomes 50, and 30 stays as it is.
                if(pow < ai.DisPowMin) {
                    pow = (byte)ai.DisPowMin;
                } else if(pow > ai.DisPowMax) {
                    pow = (byte)ai.DisPowMax;
                }
                byte evol = endvol[ch];
                // Same clamp for the end voltage; after SysInfoUpdate has raised DisEndVolMin to
                // 110, a requested 100 becomes 110.
                if(evol < ai.DisEndVolMin) {
                    evol = (byte)ai.DisEndVolMin;
                } else if(evol > ai.DisEndVolMax) {
                    evol = (byte)ai.DisEndVolMax;
                }
                //アダプタ設定上書き
                setting.channels[ch].Id = chid[ch];
                setting.channels[ch].DisPow = pow;
                setting.channels[ch].EndVol = evol;
                //表示情報上書き
                ai.Channel[ch].ChannelId = chid[ch];
                ai.Channel[ch].DisPow = pow;
                ai.Channel[ch].DisEndVol = evol;
            }
            // The whole setting is saved once, after every channel has been updated.
            BmsConfig.SaveAdapterSetting(setting);
        }
    }
}
