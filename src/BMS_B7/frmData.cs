/*
 * Shows one adapter channel's battery record in read-only text boxes. DataSetUp copies the fields
 * of ChInfo.Battery into those boxes, scaling and formatting them. Both constructors call it, and
 * the setup click calls it again after a user ID write. The first constructor keeps the setup
 * button visible only when the ship date is nonzero. The second has no adapter and always hides
 * the button. Both constructors hide the version and cell-voltage rows, and SetOption(true)
 * reveals them.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace BMS_B7
{
	public partial class frmData : Form
	{
		private frmMain mainView;
		private UsbAdapters Adp;
		private AdapterInfo adpInfo;
		private int channel;
		private ChannelInfo ChInfo;
		/// <summary>
		/// Set to true only after a user ID write and battery reread both succeed, so a caller can
		/// tell the record changed; the second constructor sets it to false explicitly.
		/// </summary>
		public bool BattIdUpdate;

		private void DataSetUp()
		{
			ValnorixDigitalInfo bd = ChInfo.Battery;
			tBoxChid.Text = ChInfo.ChannelId;
			// yBase is static on ValnorixDate, so this assignment happens before any date below is
			// formatted and also affects every other ValnorixDate formatted afterwards.
			ValnorixDate.yBase = 2000;
			tBoxModel.Text = bd.BatteryModelStr(BmsConfig.BatteryConfigs, "E-");
			tBoxSerial.Text = bd.SerialStr();
			tBoxLotNo.Text = bd.LotStr();
			tBoxUserID.Text = bd.UsreidStr();
			tBoxCycle.Text = string.Format("{0}", bd.Cyc);
			// NominalCap is held in tenths of an amp-hour, for example 125 becomes "12.5Ah", while
			// InitialCap is printed unscaled as watt-hours.
			tBoxCapacity.Text = string.Format("{0:0.0}Ah/{1}Wh", bd.NominalCap / 10.0, bd.InitialCap);
			tBoxFfcDate.Text = bd.Ffcdate.Str();
			tBoxDisDate1.Text = bd.DisRec[0].idate.Str();
			tBoxDisLoad1.Text = string.Format("{0}W", bd.DisRec[0].load);
			tBoxDisTime1.Text = string.Format("{0}min", bd.DisRec[0].time);
			tBoxDisTemp1.Text = string.Format("{0:0.0}degC / {1:0.0}F", bd.DisRec[0].itemp.cStr(), bd.DisRec[0].itemp.fStr());
			tBoxDisDate2.Text = bd.DisRec[1].idate.Str();
			tBoxDisLoad2.Text = string.Format("{0}W", bd.DisRec[1].load);
			tBoxDisTime2.Text = string.Format("{0}min", bd.DisRec[1].time);
			tBoxDisTemp2.Text = string.Format("{0:0.0}degC / {1:0.0}F", bd.DisRec[1].itemp.cStr(), bd.DisRec[1].itemp.fStr());
			tBoxDisDate3.Text = bd.DisRec[2].idate.Str();
			tBoxDisLoad3.Text = string.Format("{0}W", bd.DisRec[2].load);
			tBoxDisTime3.Text = string.Format("{0}min", bd.DisRec[2].time);
			tBoxDisTemp3.Text = string.Format("{0:0.0}degC / {1:0.0}F", bd.DisRec[2].itemp.cStr(), bd.DisRec[2].itemp.fStr());
			tBoxChgDate1.Text = bd.ChgRec[0].idate.Str();
			// Charge currents are stored in tenths of an amp, for example 153 becomes 15.3 and
			// shows as "15.3A".
			double cur = bd.ChgRec[0].cur / 10.0;
			tBoxChgCur1.Text = string.Format("{0:0.0}A", cur);
			tBoxChgTime1.Text = string.Format("{0}min", bd.ChgRec[0].time);
			tBoxChgTemp1.Text = string.Format("{0:0.0}degC / {1:0.0}F", bd.ChgRec[0].itemp.cStr(), bd.ChgRec[0].itemp.fStr());
			tBoxChgDate2.Text = bd.ChgRec[1].idate.Str();
			cur = bd.ChgRec[1].cur / 10.0;
			tBoxChgCur2.Text = string.Format("{0:0.0}A", cur);
			tBoxChgTime2.Text = string.Format("{0}min", bd.ChgRec[1].time);
			tBoxChgTemp2.Text = string.Format("{0:0.0}degC / {1:0.0}F", bd.ChgRec[1].itemp.cStr(), bd.ChgRec[1].itemp.fStr());
			tBoxChgDate3.Text = bd.ChgRec[2].idate.Str();
			cur = bd.ChgRec[2].cur / 10.0;
			tBoxChgCur3.Text = string.Format("{0:0.0}A", cur);
			tBoxChgTime3.Text = string.Format("{0}min", bd.ChgRec[2].time);
			tBoxChgTemp3.Text = string.Format("{0:0.0}degC / {1:0.0}F", bd.ChgRec[2].itemp.cStr(), bd.ChgRec[2].itemp.fStr());
			tBoxMinVolCnt.Text = string.Format("{0}", bd.MinVolCnt.count);
			double vol = bd.MinVol.vol / 10.0;
			tBoxMinVol.Text = string.Format("{0:0.0}V", vol);
			tBoxMinVolDate.Text = bd.MinVol.idate.Str();
			tBoxhiLoadCnt.Text = string.Format("{0}", bd.HiLoadCnt);
			tBoxhiLoadDate.Text = bd.HiLoadRec.idate.Str();
			vol = bd.HiLoadRec.vol / 10.0;
			cur = bd.HiLoadRec.cur / 10.0;
			// Power is derived from the scaled values, for example vol 260 and cur 500 give 26.0 V
			// times 50.0 A, which shows as "1300W".
			double pow = vol * cur;
			tBoxhiLoadPow.Text = string.Format("{0:0}W", pow);
			tBoxhiLoadVol.Text = string.Format("{0:0.0}V", vol);
			tBoxhiLoadCur.Text = string.Format("{0:0.0}A", cur);
			tBoxhiLoadTemp.Text = string.Format("{0:0.0}degC / {1:0.0}F", bd.HiLoadRec.itemp.cStr(), bd.HiLoadRec.itemp.fStr());
			tBoxLoTempT.Text = string.Format("{0:0.0}degC / {1:0.0}F", bd.LoTemp.itemp.cStr(), bd.LoTemp.itemp.fStr());
			tBoxLoTempDate.Text = bd.LoTemp.idate.Str();
			tBoxHiTempT.Text = string.Format("{0:0.0}degC / {1:0.0}F", bd.HiTemp.itemp.cStr(), bd.HiTemp.itemp.fStr());
			tBoxHiTempDate.Text = bd.HiTemp.idate.Str();
			// Without cell voltage data, all four cell boxes show dashes instead of values.
			if (bd.vcells != null)
			{
				// A negative result from ConditionError makes rSelect the index of the cell group
				// shown; otherwise the returned index is displayed.
				int max_cell_id = bd.vcells.ConditionError();
				if (max_cell_id < 0)
				{
					max_cell_id = bd.vcells.rSelect;
				}
				tBoxCell1.Text = string.Format("{0}mV", bd.vcells[max_cell_id].v1);
				tBoxCell2.Text = string.Format("{0}mV", bd.vcells[max_cell_id].v2);
				tBoxCell3.Text = string.Format("{0}mV", bd.vcells[max_cell_id].v3);
				tBoxCell4.Text = string.Format("{0}mV", bd.vcells[max_cell_id].v4);
			}
			else
			{
				tBoxCell1.Text = "----";
				tBoxCell2.Text = "----";
				tBoxCell3.Text = "----";
				tBoxCell4.Text = "----";
			}
			// Shown as "high.low", for example VersionH 1 and VersionL 5 give "1.5".
			tBoxVer.Text = string.Format("{0}.{1}", bd.VersionH, bd.VersionL);
		}

		public frmData(frmMain mView, UsbAdapters adp, AdapterInfo ai, int ch)
		{
			InitializeComponent();
			mainView = mView;
			Adp = adp;
			adpInfo = ai;
			ChInfo = ai.Channel[ch];
			channel = ch;
			this.Text = Application.ProductName;
			// A zero ship date hides the button, so the user ID cannot be edited for that battery.
			if (ChInfo.Battery.Shipdate.date == 0)
			{
				btnSetup.Visible = false;
			}
			DataSetUp();
			//OPTION
			lblVer.Visible = false;
			tBoxVer.Visible = false;
			lblCell1.Visible = false;
			tBoxCell1.Visible = false;
			lblCell2.Visible = false;
			tBoxCell2.Visible = false;
			lblCell3.Visible = false;
			tBoxCell3.Visible = false;
			lblCell4.Visible = false;
			tBoxCell4.Visible = false;
		}

		public frmData(AdapterInfo ai, int ch)
		{
			InitializeComponent();
			mainView = null;
			Adp = null;
			adpInfo = ai;
			ChInfo = ai.Channel[ch];
			channel = ch;
			BattIdUpdate = false;
			this.Text = Application.ProductName;
			btnSetup.Visible = false;
			DataSetUp();
			//OPTION
			lblVer.Visible = false;
			tBoxVer.Visible = false;
			lblCell1.Visible = false;
			tBoxCell1.Visible = false;
			lblCell2.Visible = false;
			tBoxCell2.Visible = false;
			lblCell3.Visible = false;
			tBoxCell3.Visible = false;
			lblCell4.Visible = false;
			tBoxCell4.Visible = false;
		}

		/// <summary>
		/// Passing false changes nothing, so the rows hidden by the constructor stay hidden.
		/// </summary>
		public void SetOption(bool opt)
		{
			if (opt)
			{
				lblVer.Visible = true;
				tBoxVer.Visible = true;
				lblCell1.Visible = true;
				tBoxCell1.Visible = true;
				lblCell2.Visible = true;
				tBoxCell2.Visible = true;
				lblCell3.Visible = true;
				tBoxCell3.Visible = true;
				lblCell4.Visible = true;
				tBoxCell4.Visible = true;
			}
		}

		private async void btnUserIDSetup_Click(object sender, EventArgs e)
		{
			// Adp is null only when the form was built with the second constructor, which has no
			// adapter to write through.
			if (Adp == null)
				return;

			frmBatterySetup frm = new frmBatterySetup(tBoxUserID.Text);
			frm.ShowDialog();
			// Results are read from the dialog before Dispose releases it.
			bool setted = frm.SettingChenged;
			string uid = frm.UserID;
			frm.Dispose();

			if (setted)
			{
				this.Cursor = Cursors.WaitCursor;
				this.Update();
				// メイン画面の更新処理が実行中なら停止を待つ
				if (mainView != null && mainView.updateRunning)
				{
					// Polls the main view's update flag every 100 ms on a pool thread so the UI
					// thread keeps running; there is no timeout, so the wait lasts until the flag
					// clears.
					await Task.Run(() => 
					{
						while (mainView.updateRunning)
						{
							Task.Delay(100).Wait();
						}
						return;
					});
					this.Cursor = Cursors.WaitCursor;
					this.Update();
				}

				try
				{
					// Holding ifLock keeps other adapter traffic out of this sequence: check the
					// battery, write the ID, wait the configured delay, then reread. The sleep
					// happens on the UI thread while the lock is held.
					lock (Adp.ifLock)
					{
						Adp.IsCurrentBattery(adpInfo, channel);
						Adp.UserIdSetting(adpInfo, channel, uid);
						System.Threading.Thread.Sleep(BmsConfig.usbAdapter.BatteryWrAfterRd);
						Adp.BatteryInfoUpdate(adpInfo, channel);
					}
					BattIdUpdate = true;
					DataSetUp();
				}
				catch (VALNORIX.UsbDevice.DorritraUsbException ue)
				{
					// On a USB error the message is logged and shown, and the form closes without
					// setting BattIdUpdate.
					Trace.Log(ue.Message, ue);
					MessageBox.Show(ue.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
					Close();
				}
				finally
				{
					// The wait cursor is cleared whether the write succeeded or failed.
					this.Cursor = Cursors.Default;
				}
			}
		}

		private void btnClose_Click(object sender, EventArgs e)
		{
			this.Close();
		}
	}
}
