/*
 * Lets the user edit a charger's ID and, for each of its channels, the channel ID, discharge power
 * and discharge end voltage. The constructor copies the current values into ChargerSetting and the
 * boxes; OK runs Commit, which checks every shown channel against the AdapterInfo limits and only
 * then replaces ChargerSetting and sets the change flags. SetOption, called before the dialog is
 * shown, decides whether the "all chargers" choice is offered.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using BMS_B7.Properties;

namespace BMS_B7
{
	/// <summary>
	/// Charger ID and, for each channel below MaxChannel, channel ID, discharge power (W) and
	/// discharge end voltage (shown in volts, kept in tenths of a volt as the charger does). OK
	/// fills ChargerSetting and marks the groups that changed; a refused value keeps the dialog
	/// open and marks nothing.
	/// </summary>
	public class frmChgrSetting : Form
	{
		public ChgrSettingInfo ChargerSetting;
		public bool ChgrIDSettingChanged;
		public bool ChannelIdSettingChanged;
		public bool DischgSettingChanged;
		public bool DischgSettingAll;

		const int ChgrIdMax = 16;
		const int ChannelIdMax = 8;

		AdapterInfo adpInfo;
		int maxCh;
		string chgrId;
		bool option;

		Label lblTitle;
		Label lblChgrId;
		internal TextBox tBoxChgrId;
		Label lblHdrId;
		Label lblHdrPow;
		Label lblHdrVol;
		Label[] lblCh;
		internal TextBox[] tBoxChId;
		internal TextBox[] tBoxPow;
		internal TextBox[] tBoxVol;
		internal CheckBox cBoxAll;
		Button btnOK;
		Button btnCancel;

		public frmChgrSetting(AdapterInfo ai)
		{
			adpInfo = ai;
			// The number of channels shown; the dialog has controls for four.
			maxCh = Math.Min(ai.MaxChannel, ai.Channel.Length);
			// A USB charger's ID lives only in its local setting; a network charger's is its name.
			if (ai.uIndex >= 0)
			{
				chgrId = BmsConfig.AttachAdapterSetting(ai.ModelName, ai.SerialStr()).Id;
			}
			else
			{
				chgrId = ai.Name;
			}
			// A missing ID is shown and compared as "".
			chgrId = chgrId ?? "";

			// Channels past MaxChannel keep what the adapter holds, so every slot of the arrays is
			// valid for the callers that walk all four.
			ChargerSetting = new ChgrSettingInfo();
			ChargerSetting.ChgrId = chgrId;
			for (int ch = 0; ch < ChargerSetting.ChannelId.Length; ch++)
			{
				ChargerSetting.ChannelId[ch] = ai.Channel[ch].ChannelId ?? "";
				ChargerSetting.DisPow[ch] = ai.Channel[ch].DisPow;
				ChargerSetting.DisEndVol[ch] = ai.Channel[ch].DisEndVol;
			}

			InitializeComponent();

			tBoxChgrId.Text = chgrId;
			for (int ch = 0; ch < maxCh; ch++)
			{
				tBoxChId[ch].Text = ChargerSetting.ChannelId[ch];
				// Voltages are kept in tenths; 105 is shown as "10.5".
				tBoxPow[ch].Text = ChargerSetting.DisPow[ch].ToString(CultureInfo.InvariantCulture);
				tBoxVol[ch].Text = (ChargerSetting.DisEndVol[ch] / 10.0).ToString("0.0", CultureInfo.InvariantCulture);
			}
			lblHdrPow.Text = string.Format("Discharge power (W)\n{0} - {1}", ai.DisPowMin, ai.DisPowMax);
			lblHdrVol.Text = string.Format(CultureInfo.InvariantCulture, "End voltage (V)\n{0:0.0} - {1:0.0}", ai.DisEndVolMin / 10.0, ai.DisEndVolMax / 10.0);
		}

		/// <summary>
		/// Builds four rows of channel boxes but moves y down only for visible rows, so the check
		/// box, buttons and form height follow the number of channels; with 2 channels y ends at
		/// 174 and the form is 250 px high.
		/// </summary>
		private void InitializeComponent()
		{
			lblTitle = new Label();
			lblChgrId = new Label();
			tBoxChgrId = new TextBox();
			lblHdrId = new Label();
			lblHdrPow = new Label();
			lblHdrVol = new Label();
			lblCh = new Label[4];
			tBoxChId = new TextBox[4];
			tBoxPow = new TextBox[4];
			tBoxVol = new TextBox[4];
			cBoxAll = new CheckBox();
			btnOK = new Button();
			btnCancel = new Button();
			SuspendLayout();

			lblTitle.AutoSize = true;
			lblTitle.Font = new Font("Arial", 14.25F, FontStyle.Bold);
			lblTitle.Location = new Point(12, 10);
			lblTitle.Text = "Charger Setting";

			lblChgrId.AutoSize = true;
			lblChgrId.Location = new Point(14, 47);
			lblChgrId.Text = "Charger ID";

			tBoxChgrId.Location = new Point(96, 44);
			tBoxChgrId.Size = new Size(180, 21);
			InputBox(tBoxChgrId);

			lblHdrId.Location = new Point(94, 78);
			lblHdrId.Size = new Size(110, 32);
			lblHdrId.Text = "Channel ID\n(8 characters)";
			lblHdrPow.Location = new Point(214, 78);
			lblHdrPow.Size = new Size(130, 32);
			lblHdrVol.Location = new Point(354, 78);
			lblHdrVol.Size = new Size(110, 32);

			Controls.Add(lblTitle);
			Controls.Add(lblChgrId);
			Controls.Add(tBoxChgrId);
			Controls.Add(lblHdrId);
			Controls.Add(lblHdrPow);
			Controls.Add(lblHdrVol);

			int y = 114;
			for (int ch = 0; ch < 4; ch++)
			{
				lblCh[ch] = new Label();
				lblCh[ch].AutoSize = true;
				lblCh[ch].Location = new Point(14, y + 3);
				lblCh[ch].Text = string.Format("CH {0}", ch + 1);
				tBoxChId[ch] = new TextBox();
				tBoxChId[ch].Location = new Point(96, y);
				tBoxChId[ch].Size = new Size(100, 21);
				InputBox(tBoxChId[ch]);
				tBoxPow[ch] = new TextBox();
				tBoxPow[ch].Location = new Point(216, y);
				tBoxPow[ch].Size = new Size(70, 21);
				tBoxPow[ch].TextAlign = HorizontalAlignment.Right;
				InputBox(tBoxPow[ch]);
				tBoxVol[ch] = new TextBox();
				tBoxVol[ch].Location = new Point(356, y);
				tBoxVol[ch].Size = new Size(70, 21);
				tBoxVol[ch].TextAlign = HorizontalAlignment.Right;
				InputBox(tBoxVol[ch]);
				// Only the channels the charger has are shown.
				bool show = ch < maxCh;
				lblCh[ch].Visible = show;
				tBoxChId[ch].Visible = show;
				tBoxPow[ch].Visible = show;
				tBoxVol[ch].Visible = show;
				Controls.Add(lblCh[ch]);
				Controls.Add(tBoxChId[ch]);
				Controls.Add(tBoxPow[ch]);
				Controls.Add(tBoxVol[ch]);
				if (show)
				{
					y += 30;
				}
			}

			cBoxAll.AutoSize = true;
			cBoxAll.Location = new Point(16, y + 4);
			cBoxAll.Text = "Apply the discharge settings to all chargers";
			cBoxAll.Visible = false;
			Controls.Add(cBoxAll);

			btnOK.BackColor = SystemColors.Control;
			btnOK.ForeColor = SystemColors.ControlText;
			btnOK.UseVisualStyleBackColor = false;
			btnOK.Location = new Point(276, y + 36);
			btnOK.Size = new Size(90, 28);
			btnOK.Text = "OK";
			btnOK.Click += new EventHandler(btnOK_Click);

			btnCancel.BackColor = SystemColors.Control;
			btnCancel.ForeColor = SystemColors.ControlText;
			btnCancel.UseVisualStyleBackColor = false;
			btnCancel.Location = new Point(372, y + 36);
			btnCancel.Size = new Size(90, 28);
			btnCancel.Text = "Cancel";
			btnCancel.Click += new EventHandler(btnCancel_Click);
			Controls.Add(btnOK);
			Controls.Add(btnCancel);

			AutoScaleMode = AutoScaleMode.None;
			BackColor = Color.FromArgb(0, 51, 141);
			ForeColor = Color.White;
			ClientSize = new Size(476, y + 76);
			AcceptButton = btnOK;
			CancelButton = btnCancel;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowIcon = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = Application.ProductName;
			ResumeLayout(false);
			PerformLayout();
		}

		private static void InputBox(TextBox tb)
		{
			tb.BackColor = Color.White;
			tb.ForeColor = Color.Black;
		}

		/// <summary>
		/// With the option the "all chargers" check box is offered; without it DischgSettingAll
		/// stays false.
		/// </summary>
		public void SetOption(bool opt)
		{
			// Offering the check box does not tick it; DischgSettingAll also needs the user to
			// tick it.
			option = opt;
			cBoxAll.Visible = opt;
		}

		/// <summary>
		/// The OK path without the message box. Checks every value, then fills ChargerSetting and
		/// the changed flags. Returns the error message of the first refused value (nothing filled
		/// or marked) or null.
		/// </summary>
		internal string Commit()
		{
			// Starts as a copy of the current values, so channels not shown keep what they had.
			ChgrSettingInfo cs = new ChgrSettingInfo();
			for (int ch = 0; ch < cs.ChannelId.Length; ch++)
			{
				cs.ChannelId[ch] = ChargerSetting.ChannelId[ch];
				cs.DisPow[ch] = ChargerSetting.DisPow[ch];
				cs.DisEndVol[ch] = ChargerSetting.DisEndVol[ch];
			}

			// Trimmed before the length check; more than 16 characters is refused.
			cs.ChgrId = tBoxChgrId.Text.Trim();
			if (cs.ChgrId.Length > ChgrIdMax)
			{
				return Resources.ErrIDExceedError;
			}
			for (int ch = 0; ch < maxCh; ch++)
			{
				string id = tBoxChId[ch].Text.Trim();
				if (id.Length > ChannelIdMax)
				{
					return Resources.ErrIDExceedError;
				}
				int pow;
				if (!int.TryParse(tBoxPow[ch].Text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out pow))
				{
					return Resources.ErrDisLoadValueError;
				}
				if (pow < adpInfo.DisPowMin || pow > adpInfo.DisPowMax)
				{
					return Resources.ErrDisLoadOutOfRange;
				}
				decimal volt;
				// Only a sign and a decimal point are allowed, so "10,5" or "1e1" is refused.
				if (!decimal.TryParse(tBoxVol[ch].Text.Trim(), NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out volt))
				{
					return Resources.ErrDisTermVolValueError;
				}
				// 12.0 V is kept as 120.
				decimal vol = Math.Round(volt * 10);
				// Math.Round rounds a midpoint to even, so "10.45" becomes 104.5 and then 104; the
				// bounds are compared in tenths too.
				if (vol < adpInfo.DisEndVolMin || vol > adpInfo.DisEndVolMax)
				{
					return Resources.ErrDisTermVolOutOfRange;
				}
				// Values are written into cs only after all checks of the channel passed.
				cs.ChannelId[ch] = id;
				cs.DisPow[ch] = (byte)pow;
				cs.DisEndVol[ch] = (byte)vol;
			}

			bool idChanged = false;
			bool disChanged = false;
			// Only the channels shown are compared.
			for (int ch = 0; ch < maxCh; ch++)
			{
				if (cs.ChannelId[ch] != ChargerSetting.ChannelId[ch])
				{
					idChanged = true;
				}
				if (cs.DisPow[ch] != ChargerSetting.DisPow[ch] || cs.DisEndVol[ch] != ChargerSetting.DisEndVol[ch])
				{
					disChanged = true;
				}
			}
			// Asking for all chargers sends these values even when this charger already has them.
			DischgSettingAll = option && cBoxAll.Checked;
			// The trimmed new ID is compared with the stored, untrimmed one, so an ID stored with
			// outer spaces counts as changed.
			ChgrIDSettingChanged = cs.ChgrId != chgrId;
			ChannelIdSettingChanged = idChanged;
			DischgSettingChanged = disChanged || DischgSettingAll;
			// Replaced only here, after every check has passed.
			ChargerSetting = cs;
			return null;
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			string err = Commit();
			if (err != null)
			{
				MessageBox.Show(err, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			Close();
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			Close();
		}
	}
}
