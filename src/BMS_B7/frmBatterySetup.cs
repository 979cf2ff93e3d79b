/*
 * Edits the user ID of a battery. OK runs Commit, which refuses any character outside printable
 * ASCII and any ID longer than five characters, and on success stores the text in UserID and sets
 * SettingChenged only when it differs from the ID given. The caller reads both after the dialog
 * closes; Cancel leaves them as the constructor set them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BMS_B7.Properties;

namespace BMS_B7
{
	/// <summary>
	/// Edits the user ID kept in the battery: at most 5 printable ASCII characters. OK sets UserID
	/// and, when it differs from the ID given, SettingChenged.
	/// </summary>
	public class frmBatterySetup : Form
	{
		public bool SettingChenged;
		public string UserID;
		/// <summary>
		/// Counted in characters of the text box; after the ASCII check each character is one byte.
		/// </summary>
		const int UserIdMax = 5;

		Label lblTitle;
		Label lblUserID;
		internal TextBox tBoxUserID;
		Label lblNote;
		Button btnOK;
		Button btnCancel;

		public frmBatterySetup(string userId)
		{
			// The ID read from the battery is padded with NUL bytes.
			UserID = (userId ?? "").TrimEnd('\0');
			SettingChenged = false;

			lblTitle = new Label();
			lblUserID = new Label();
			tBoxUserID = new TextBox();
			lblNote = new Label();
			btnOK = new Button();
			btnCancel = new Button();
			SuspendLayout();

			lblTitle.AutoSize = true;
			lblTitle.Font = new Font("Arial", 14.25F, FontStyle.Bold);
			lblTitle.Location = new Point(12, 10);
			lblTitle.Text = "Battery Setup";

			lblUserID.AutoSize = true;
			lblUserID.Location = new Point(14, 47);
			lblUserID.Text = "User ID";

			tBoxUserID.BackColor = Color.White;
			tBoxUserID.ForeColor = Color.Black;
			tBoxUserID.Location = new Point(90, 44);
			tBoxUserID.Size = new Size(100, 21);
			tBoxUserID.Text = UserID;

			lblNote.AutoSize = true;
			lblNote.Location = new Point(14, 74);
			lblNote.Text = "Up to 5 letters, digits or symbols (ASCII)";

			btnOK.BackColor = SystemColors.Control;
			btnOK.ForeColor = SystemColors.ControlText;
			btnOK.UseVisualStyleBackColor = false;
			btnOK.Location = new Point(84, 104);
			btnOK.Size = new Size(90, 28);
			btnOK.Text = "OK";
			btnOK.Click += new EventHandler(btnOK_Click);

			btnCancel.BackColor = SystemColors.Control;
			btnCancel.ForeColor = SystemColors.ControlText;
			btnCancel.UseVisualStyleBackColor = false;
			btnCancel.Location = new Point(180, 104);
			btnCancel.Size = new Size(90, 28);
			btnCancel.Text = "Cancel";
			btnCancel.Click += new EventHandler(btnCancel_Click);

			AutoScaleMode = AutoScaleMode.None;
			BackColor = Color.FromArgb(0, 51, 141);
			ForeColor = Color.White;
			ClientSize = new Size(282, 144);
			Controls.Add(lblTitle);
			Controls.Add(lblUserID);
			Controls.Add(tBoxUserID);
			Controls.Add(lblNote);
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
		/// The OK path without the message box. Returns the error message of a refused ID (UserID
		/// and SettingChenged untouched) or null.
		/// </summary>
		internal string Commit()
		{
			// Not trimmed, so leading or trailing spaces count as characters.
			string uid = tBoxUserID.Text;
			foreach (char c in uid)
			{
				// 0x20 (space) through 0x7e is printable ASCII; "AB1é" is refused on é. The
				// character check runs first, so a long ID with a bad character gets the character
				// message.
				if (c < 0x20 || c > 0x7e)
				{
					return Resources.ErrUserIDSettingError;
				}
			}
			// "ABCDEF" has 6 characters and is refused; an empty ID passes.
			if (uid.Length > UserIdMax)
			{
				return Resources.ErrUserIDExceedError;
			}
			// Compared with the trimmed ID, so NUL padding alone is not a change.
			if (uid != UserID)
			{
				UserID = uid;
				SettingChenged = true;
			}
			return null;
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			string err = Commit();
			if (err != null)
			{
				MessageBox.Show(err, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				// Focus goes back to the ID box after the message.
				tBoxUserID.Focus();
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
