/*
 * Builds one WinForms group box per charger channel and refreshes it from adapter state. Each box
 * holds read-only text boxes for status, battery model, remaining capacity and remaining time,
 * their labels, and three image buttons. The constructor creates all eleven child controls at
 * fixed pixel positions. Update fills texts, colours and button Tags from one AdapterInfo channel;
 * Enable recomputes only the buttons' enabled states; Disable turns all four buttons off; Empty
 * blanks and greys the fields. cButton is a button that cannot take focus.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Drawing;

namespace BMS_B7
{
	/// <summary>
	/// Clearing ControlStyles.Selectable keeps the button from receiving focus when clicked.
	/// </summary>
	internal class cButton : Button
	{
		public cButton() { SetStyle(ControlStyles.Selectable, false); }
	}

	// ---------------------------- チャンネル情報表示のボタンとラベルのパネル

	public class ChannelPanel
	{
		/// <summary>
		/// Holds the eleven children in the order InitChannelPanel fills them; its size must match
		/// the number of Ctrl[index++] assignments there, or the last one throws
		/// IndexOutOfRangeException.
		/// </summary>
		private Control[] Ctrl;
		/// <summary>
		/// Zero-based channel index; captions and control names show Id + 1, so Id 0 gives group
		/// text CH 1.
		/// </summary>
		public int Id;
		public GroupBox gboxBase;
		public Button btnChid;
		public TextBox tboxStat;
		public TextBox tboxModel;
		public TextBox tboxRcap;
		public TextBox tboxRtim;
		public Label lblBattery;
		public Label lblRcap;
		public Label lblRtime;
		public Button btnInfo;
		public Button btnBms;
		public Button btnGraph;

		private void InitChannelPanel()
		{
			int index = 0;

			gboxBase = new GroupBox();
			gboxBase.Font = new Font("Arial", 9F, FontStyle.Regular, GraphicsUnit.Point, ((Byte)(0)));
			gboxBase.ForeColor = Color.White;
			gboxBase.Name = "gboxChannel" + (Id + 1).ToString();
			gboxBase.Width = 200;
			gboxBase.Height = 194;
			gboxBase.Text = "CH " + (Id + 1).ToString();
			gboxBase.TabStop = false;

			btnChid = new cButton();
			btnChid.Font = new Font("Arial", 14.25F, FontStyle.Bold, GraphicsUnit.Point, ((Byte)(0)));
			btnChid.BackColor = System.Drawing.SystemColors.Control;
			btnChid.ForeColor = System.Drawing.SystemColors.ControlText;
			btnChid.Left = 9;
			btnChid.Top = 16;
			btnChid.Name = "btnChannel" + (Id + 1).ToString() + "Id";
			btnChid.Width = 182;
			btnChid.Height = 32;
			// Texts set here are placeholders that Update overwrites with live channel data.
			btnChid.Text = string.Format("xx-{0}", Id);
			btnChid.TabStop = false;
			btnChid.UseVisualStyleBackColor = false;
			Ctrl[index++] = btnChid;

			tboxStat = new TextBox();
			tboxStat.Font = new Font("Arial", 11.25F, FontStyle.Bold, GraphicsUnit.Point, ((Byte)(0)));
			tboxStat.BackColor = BmsStateColor.Charge;
			tboxStat.ForeColor = Color.Black;
			tboxStat.Left = 9;
			tboxStat.Top = 55;
			tboxStat.Name = "tboxChannel" + (Id + 1).ToString() + "_stat";
			tboxStat.ReadOnly = true;
			tboxStat.ShortcutsEnabled = false;
			tboxStat.Width = 182;
			tboxStat.Height = 25;
			tboxStat.Text = "CHARGING";
			tboxStat.TextAlign = HorizontalAlignment.Center;
			tboxStat.TabStop = false;
			Ctrl[index++] = tboxStat;

			lblBattery = new Label();
			lblBattery.AutoSize = true;
			lblBattery.Font = new Font("Arial", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((Byte)(0)));
			lblBattery.Left = 6;
			lblBattery.Top = 98;
			lblBattery.Name = "lblBattery" + (Id + 1).ToString();
			lblBattery.Text = Properties.Resources.lblBattery;
			Ctrl[index++] = lblBattery;

			tboxModel = new TextBox();
			tboxModel.Font = new Font("Arial", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((Byte)(0)));
			tboxModel.BackColor = Color.LightSteelBlue;
			tboxModel.ForeColor = Color.Black;
			tboxModel.Left = 51;
			tboxModel.Top = 93;
			tboxModel.Name = "tboxChannel" + (Id + 1).ToString() + "_model";
			tboxModel.ReadOnly = true;
			tboxModel.ShortcutsEnabled = false;
			tboxModel.Width = 113;
			tboxModel.Height = 22;
			tboxModel.Text = "E-XXX";
			tboxModel.TextAlign = HorizontalAlignment.Center;
			tboxModel.TabStop = false;
			Ctrl[index++] = tboxModel;

			lblRcap = new Label();
			lblRcap.AutoSize = true;
			lblRcap.Font = new Font("Arial", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((Byte)(0)));
			lblRcap.Left = 6;
			lblRcap.Top = 129;
			lblRcap.Name = "lblRcap" + (Id + 1).ToString();
			lblRcap.Text = Properties.Resources.lblRcap;
			Ctrl[index++] = lblRcap;

			tboxRcap = new TextBox();
			tboxRcap.Font = new Font("Arial", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((Byte)(0)));
			tboxRcap.BackColor = Color.LightSteelBlue;
			tboxRcap.ForeColor = Color.Black;
			tboxRcap.Name = "tboxChannel" + (Id + 1).ToString() + "_rcap";
			tboxRcap.ReadOnly = true;
			tboxRcap.ShortcutsEnabled = false;
			// The capacity box is placed by UI culture. Under Japanese (Japan) it starts at x 63
			// and is 101 wide; otherwise it starts at x 97 and is 67 wide. Both end at x 164, just
			// left of the buttons at x 168.
			if(Thread.CurrentThread.CurrentUICulture.EnglishName == "Japanese (Japan)") {
				tboxRcap.Left = 63;
				tboxRcap.Top = 125;
				tboxRcap.Width = 101;
				tboxRcap.Height = 22;
			} else {
				tboxRcap.Left = 97;
				tboxRcap.Top = 125;
				tboxRcap.Width = 67;
				tboxRcap.Height = 22;
			}
			tboxRcap.Text = "12Wh";
			tboxRcap.TextAlign = HorizontalAlignment.Center;
			tboxRcap.TabStop = false;
			Ctrl[index++] = tboxRcap;

			lblRtime = new Label();
			lblRtime.AutoSize = true;
			lblRtime.Font = new Font("Arial", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((Byte)(0)));
			lblRtime.Left = 6;
			lblRtime.Top = 162;
			lblRtime.Name = "lblRtime" + (Id + 1).ToString();
			lblRtime.Text = Properties.Resources.lblRtime;
			Ctrl[index++] = lblRtime;

			tboxRtim = new TextBox();
			tboxRtim.Font = new Font("Arial", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((Byte)(0)));
			tboxRtim.BackColor = Color.LightSteelBlue;
			tboxRtim.ForeColor = Color.Black;
			tboxRtim.Name = "tboxChannel" + (Id + 1).ToString() + "_rtim";
			tboxRtim.ReadOnly = true;
			tboxRtim.ShortcutsEnabled = false;
			tboxRtim.Left = 73;
			tboxRtim.Top = 157;
			tboxRtim.Width = 91;
			tboxRtim.Height = 22;
			tboxRtim.Text = "120min";
			tboxRtim.TextAlign = HorizontalAlignment.Center;
			tboxRtim.TabStop = false;
			Ctrl[index++] = tboxRtim;

			btnInfo = new cButton();
			btnInfo.BackColor = System.Drawing.SystemColors.Control;
			btnInfo.Image = Properties.Resources.btn_info;
			btnInfo.Left = 168;
			btnInfo.Top = 92;
			btnInfo.Name = "btnInfomation" + (Id + 1).ToString() + "_bms";
			btnInfo.Width = 25;
			btnInfo.Height = 25;
			btnInfo.TabStop = false;
			btnInfo.UseVisualStyleBackColor = false;
			Ctrl[index++] = btnInfo;

			btnBms = new cButton();
			btnBms.BackColor = System.Drawing.SystemColors.Control;
			btnBms.Image = Properties.Resources.btn_bms;
			btnBms.Left = 168;
			btnBms.Top = 124;
			btnBms.Name = "btnChannel" + (Id + 1).ToString() + "_bms";
			btnBms.Width = 25;
			btnBms.Height = 25;
			btnBms.TabStop = false;
			btnBms.UseVisualStyleBackColor = false;
			Ctrl[index++] = btnBms;

			btnGraph = new cButton();
			btnGraph.BackColor = System.Drawing.SystemColors.Control;
			btnGraph.Image = Properties.Resources.btn_grp;
			btnGraph.Left = 168;
			btnGraph.Top = 156;
			btnGraph.Name = "btnChannel" + (Id + 1).ToString() + "_graph";
			btnGraph.Width = 25;
			btnGraph.Height = 25;
			btnGraph.TabStop = false;
			btnGraph.UseVisualStyleBackColor = false;
			Ctrl[index++] = btnGraph;

			// AddRange adds the controls in array order, which fixes their order in the group
			// box's control collection.
			gboxBase.Controls.AddRange(Ctrl);
		}

		public ChannelPanel(int id)
		{
			Id = id;
			Ctrl = new Control[11];
			InitChannelPanel();
		}

		/// <summary>
		/// Recomputes only the enabled states and leaves texts and Tags from the last Update. The
		/// channel button needs a status other than None and Vmt equal to 1. The BMS button needs
		/// Disbox 1 and a status. The graph button needs Disbox 1 and IsGraphExist true.
		/// </summary>
		public void Enable(AdapterInfo ai, int ch)
		{
			var chStat = ai.Channel[ch];
			var vmcSts = chStat.VmcStatus();
			if(vmcSts == _VmcStat.None) {
				btnChid.Enabled = false;
			}
			else if(chStat.Vmt == 1) {
				btnChid.Enabled = true;
			}
			else {
				btnChid.Enabled = false;
			}

			btnBms.Enabled = false;
			if(ai.Channel[ch].Disbox == 1 && vmcSts != _VmcStat.None) {
				btnBms.Enabled = true;
			}

			btnGraph.Enabled = false;
			if(ai.Channel[ch].Disbox == 1 && chStat.IsGraphExist()) {
				btnGraph.Enabled = true;
			}

			// This check must follow the one above so that, when uIndex is negative and IsBmsRec
			// is set, it turns the BMS button back off.
			if(ai.uIndex < 0 && chStat.IsBmsRec) {
				btnBms.Enabled = false;
			}

			btnInfo.Enabled = false;
			// Depends on btnChid.Enabled computed above, so these steps cannot be reordered; the
			// info button also needs vcells non-null and ConditionError() not negative.
			if(btnChid.Enabled && chStat.Battery.vcells != null && chStat.Battery.vcells.ConditionError() >= 0) {
				btnInfo.Enabled = true;
			}
		}

		/// <summary>
		/// Turns off all four buttons but leaves texts and colours as they are.
		/// </summary>
		public void Disable()
		{
			btnInfo.Enabled = false;
			btnChid.Enabled = false;
			btnBms.Enabled = false;
			btnGraph.Enabled = false;
		}

		/// <summary>
		/// Blanks and greys the four text boxes and disables only the channel and BMS buttons; the
		/// info and graph buttons keep their current state.
		/// </summary>
		public void Empty()
		{
			btnChid.Enabled = false;
			btnBms.Enabled = false;

			tboxStat.Text = "";
			tboxStat.BackColor = BmsStateColor.Empty;

			tboxModel.Text = "";
			tboxModel.BackColor = BmsStateColor.Empty;

			tboxRcap.Text = "";
			tboxRcap.BackColor = BmsStateColor.Empty;

			tboxRtim.Text = "";
			tboxRtim.BackColor = BmsStateColor.Empty;
		}

		/// <summary>
		/// Refreshes one channel from ai. Texts and colours come from VmcStatus. Each button gets
		/// the key from ai.keyString(ch) in its Tag only when it is enabled, so a disabled button
		/// may still carry an older key.
		/// </summary>
		public void Update(AdapterInfo ai, int ch)
		{
			var chStat = ai.Channel[ch];
			var vmcSts = chStat.VmcStatus();
			var key = ai.keyString(ch);

			btnChid.Tag = key;
			btnChid.Text = chStat.ChannelId;
			if(vmcSts == _VmcStat.None) {
				btnChid.Enabled = false;
			}
			else if(chStat.Vmt == 1) {
				btnChid.Enabled = true;
			}
			else {
				btnChid.Enabled = false;
			}

			tboxStat.Text = chStat.StatusStr();
			// Colour by status: None is grey, Charge and ChargeLast share the charge red,
			// Discharge is orange, Complite is green, and any other status uses the default blue.
			if(vmcSts == _VmcStat.None) {
				tboxStat.BackColor = BmsStateColor.Empty;
			}
			else if(vmcSts == _VmcStat.Charge) {
				tboxStat.BackColor = BmsStateColor.Charge;
			}
			else if(vmcSts == _VmcStat.Discharge) {
				tboxStat.BackColor = BmsStateColor.Discharge;
			}
			else if(vmcSts == _VmcStat.ChargeLast) {
				tboxStat.BackColor = BmsStateColor.Charge;
			}
			else if(vmcSts == _VmcStat.Complite) {
				tboxStat.BackColor = BmsStateColor.Complete;
			}
			else {
				tboxStat.BackColor = BmsStateColor.Default;
			}

			if(vmcSts == _VmcStat.None) {
				tboxModel.BackColor = BmsStateColor.Empty;
				tboxModel.Text = "";
			}
			else {
				tboxModel.BackColor = BmsStateColor.Default;
				// Model and capacity are shown only when BatteryIsDigital is true; otherwise the
				// box reads ----.
				if(chStat.BatteryIsDigital()) {
					tboxModel.Text = chStat.Battery.BatteryModelStr(BmsConfig.BatteryConfigs, "E-");
				}
				else {
					tboxModel.Text = "----";
				}
			}

			if(vmcSts == _VmcStat.None) {
				tboxRcap.BackColor = BmsStateColor.Empty;
				tboxRcap.Text = "";
			}
			else {
				tboxRcap.BackColor = BmsStateColor.Default;
				if(chStat.BatteryIsDigital()) {
					tboxRcap.Text = string.Format("{0}Wh", chStat.Battery.Rcap);
				}
				else {
					tboxRcap.Text = "----";
				}
			}

			if(vmcSts == _VmcStat.None) {
				tboxRtim.BackColor = BmsStateColor.Empty;
				tboxRtim.Text = "";
			}
			else {
				tboxRtim.BackColor = BmsStateColor.Default;
				tboxRtim.Text = "----";
				// With uIndex 0 or above, the time shows only while charging, at any value. With a
				// negative uIndex it also shows in ChargeLast, but only below 65535, so a TimeLeft
				// of 65535 keeps ----.
				if(ai.uIndex >= 0) {
					if(vmcSts == _VmcStat.Charge) {
						tboxRtim.Text = string.Format("{0}min", chStat.TimeLeft);
					}
				}
				else {
					if(vmcSts == _VmcStat.Charge || vmcSts == _VmcStat.ChargeLast) {
						if(chStat.TimeLeft < 65535) {
							tboxRtim.Text = string.Format("{0}min", chStat.TimeLeft);
						}
					}
				}
			}

			btnInfo.Enabled = false;
			if(btnChid.Enabled && chStat.Battery.vcells != null && chStat.Battery.vcells.ConditionError() >= 0) {
				btnInfo.Tag = key;
				btnInfo.Enabled = true;
			}

			btnBms.Enabled = false;
			if(ai.Channel[ch].Disbox == 1 && vmcSts != _VmcStat.None) {
				btnBms.Tag = key;
				btnBms.Enabled = true;
			}
			// Placed after the enabling check so that it wins: a negative uIndex with IsBmsRec set
			// keeps the BMS button off.
			if(ai.uIndex < 0 && chStat.IsBmsRec) {
				btnBms.Enabled = false;
			}

			btnGraph.Enabled = false;
			if(ai.Channel[ch].Disbox == 1 && chStat.IsGraphExist()) {
				btnGraph.Tag = key;
				btnGraph.Enabled = true;
			}
		}
	}         // ChannelPanel
}             // namespace
