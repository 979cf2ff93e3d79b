/*
 * Edits the on/off flag and the minute interval of the AutoUpdateSetting passed in. OK runs
 * Commit, which parses the interval, checks it against the setting's own Min and Max, and writes
 * both values straight into that same object; the caller reads SettingChenged after the dialog
 * closes. Cancel closes without touching the setting.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using BMS_B7.Properties;

namespace BMS_B7
{
	/// <summary>
	/// Auto-update on/off and interval in minutes. OK writes into the setting it was given and sets
	/// SettingChenged when either value changed; a refused value keeps the dialog open.
	/// </summary>
	public class frmAutoUpdateSetting : Form
	{
		/// <summary>
		/// Only ever set to true, and only when Commit wrote a different value.
		/// </summary>
		public bool SettingChenged;
		/// <summary>
		/// The caller's object; Commit writes into it directly.
		/// </summary>
		AutoUpdateSetting setting;

		Label lblTitle;
		internal CheckBox cBoxEna;
		Label lblInterval;
		internal TextBox tBoxInterval;
		Label lblRange;
		Button btnOK;
		Button btnCancel;

		public frmAutoUpdateSetting(AutoUpdateSetting aus)
		{
			setting = aus;
			SettingChenged = false;

			lblTitle = new Label();
			cBoxEna = new CheckBox();
			lblInterval = new Label();
			tBoxInterval = new TextBox();
			lblRange = new Label();
			btnOK = new Button();
			btnCancel = new Button();
			SuspendLayout();

			lblTitle.AutoSize = true;
			lblTitle.Font = new Font("Arial", 14.25F, FontStyle.Bold);
			lblTitle.Location = new Point(12, 10);
			lblTitle.Text = "Auto Update";

			cBoxEna.AutoSize = true;
			cBoxEna.Location = new Point(16, 44);
			cBoxEna.Text = "Update automatically";
			// Ena is an int; any nonzero value shows as on.
			cBoxEna.Checked = aus.Ena != 0;
			cBoxEna.CheckedChanged += new EventHandler(cBoxEna_CheckedChanged);

			lblInterval.AutoSize = true;
			lblInterval.Location = new Point(14, 79);
			lblInterval.Text = "Interval (min)";

			tBoxInterval.BackColor = Color.White;
			tBoxInterval.ForeColor = Color.Black;
			tBoxInterval.Location = new Point(120, 76);
			tBoxInterval.Size = new Size(60, 21);
			tBoxInterval.TextAlign = HorizontalAlignment.Right;
			// Invariant culture, matching the parse in Commit.
			tBoxInterval.Text = aus.Intval.ToString(CultureInfo.InvariantCulture);
			// Disabled while auto-update is off, but Commit still parses and range-checks the
			// interval.
			tBoxInterval.Enabled = cBoxEna.Checked;

			lblRange.AutoSize = true;
			lblRange.Location = new Point(186, 79);
			lblRange.Text = string.Format("({0} - {1})", aus.Min, aus.Max);

			btnOK.BackColor = SystemColors.Control;
			btnOK.ForeColor = SystemColors.ControlText;
			btnOK.UseVisualStyleBackColor = false;
			btnOK.Location = new Point(76, 116);
			btnOK.Size = new Size(90, 28);
			btnOK.Text = "OK";
			btnOK.Click += new EventHandler(btnOK_Click);

			btnCancel.BackColor = SystemColors.Control;
			btnCancel.ForeColor = SystemColors.ControlText;
			btnCancel.UseVisualStyleBackColor = false;
			btnCancel.Location = new Point(172, 116);
			btnCancel.Size = new Size(90, 28);
			btnCancel.Text = "Cancel";
			btnCancel.Click += new EventHandler(btnCancel_Click);

			AutoScaleMode = AutoScaleMode.None;
			BackColor = Color.FromArgb(0, 51, 141);
			ForeColor = Color.White;
			ClientSize = new Size(274, 156);
			Controls.Add(lblTitle);
			Controls.Add(cBoxEna);
			Controls.Add(lblInterval);
			Controls.Add(tBoxInterval);
			Controls.Add(lblRange);
			Controls.Add(btnOK);
			Controls.Add(btnCancel);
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

		/// <summary>
		/// The OK path without the message box: checks the interval, writes both values into the
		/// setting and marks SettingChenged when one differs. Returns the error message of a refused
		/// value (nothing written) or null.
		/// </summary>
		internal string Commit()
		{
			int ival;
			// Integer style allows white space and a leading sign; "abc" or "1.5" is refused
			// before the range check.
			if (!int.TryParse(tBoxInterval.Text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out ival))
			{
				return Resources.ErrAutoUpdateSettingError;
			}
			// Both bounds are inclusive; with Min 1 and Max 60, 0 and 61 are refused and 60
			// passes.
			if (ival < setting.Min || ival > setting.Max)
			{
				return Resources.ErrAutoUpdateOutOfRange;
			}
			int ena = cBoxEna.Checked ? 1 : 0;
			// Both values are written together when either differs; when both match, nothing is
			// written and the flag stays false.
			if (ena != setting.Ena || ival != setting.Intval)
			{
				setting.Ena = ena;
				setting.Intval = ival;
				SettingChenged = true;
			}
			return null;
		}

		private void cBoxEna_CheckedChanged(object sender, EventArgs e)
		{
			tBoxInterval.Enabled = cBoxEna.Checked;
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			string err = Commit();
			if (err != null)
			{
				MessageBox.Show(err, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				// Focus goes back to the interval box so the user can correct it at once.
				tBoxInterval.Focus();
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
