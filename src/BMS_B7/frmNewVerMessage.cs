/*
 * Shows a fixed-size dialog, built in code, that puts the download address in a read-only box and
 * offers Open and Close. The caller passes the address to the constructor, shows the form and
 * reads UrlOpen once it has closed. Both buttons end by closing the form, and so do Enter and
 * Escape through AcceptButton and CancelButton.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BMS_B7
{
	/// <summary>
	/// Tells that a newer version is published at url. Open starts the browser on it and sets
	/// UrlOpen; Close leaves UrlOpen false.
	/// </summary>
	public class frmNewVerMessage : Form
	{
		/// <summary>
		/// Public field the caller reads after the form closes; it starts false and becomes true
		/// only when Process.Start returns without throwing.
		/// </summary>
		public bool UrlOpen;
		string url;

		Label lblTitle;
		Label lblMessage;
		TextBox tBoxUrl;
		Button btnOpen;
		Button btnClose;

		public frmNewVerMessage(string url)
		{
			this.url = url;
			UrlOpen = false;

			lblTitle = new Label();
			lblMessage = new Label();
			tBoxUrl = new TextBox();
			btnOpen = new Button();
			btnClose = new Button();
			// Paired with ResumeLayout(false) and PerformLayout at the end, so the controls are
			// laid out once after every property is set.
			SuspendLayout();

			lblTitle.AutoSize = true;
			lblTitle.Font = new Font("Arial", 14.25F, FontStyle.Bold);
			lblTitle.Location = new Point(12, 10);
			lblTitle.Text = "New version";

			lblMessage.Location = new Point(12, 40);
			lblMessage.Size = new Size(456, 36);
			lblMessage.Text = "A newer version of " + Application.ProductName + " is available.\nOpen the download page to get it.";

			tBoxUrl.BackColor = Color.LightSteelBlue;
			tBoxUrl.ForeColor = Color.Black;
			tBoxUrl.Location = new Point(12, 80);
			tBoxUrl.Size = new Size(456, 21);
			// Read-only and out of the tab order, so the address can still be selected and copied
			// but not edited.
			tBoxUrl.ReadOnly = true;
			tBoxUrl.TabStop = false;
			tBoxUrl.Text = url;

			btnOpen.BackColor = SystemColors.Control;
			btnOpen.ForeColor = SystemColors.ControlText;
			btnOpen.UseVisualStyleBackColor = false;
			btnOpen.Location = new Point(272, 114);
			btnOpen.Size = new Size(96, 28);
			btnOpen.Text = "Open";
			btnOpen.Click += new EventHandler(btnOpen_Click);

			btnClose.BackColor = SystemColors.Control;
			btnClose.ForeColor = SystemColors.ControlText;
			btnClose.UseVisualStyleBackColor = false;
			btnClose.Location = new Point(372, 114);
			btnClose.Size = new Size(96, 28);
			btnClose.Text = "Close";
			btnClose.Click += new EventHandler(btnClose_Click);

			// Sizes and positions stay in unscaled pixels whatever the system font or DPI.
			AutoScaleMode = AutoScaleMode.None;
			BackColor = Color.FromArgb(0, 51, 141);
			ForeColor = Color.White;
			ClientSize = new Size(480, 154);
			Controls.Add(lblTitle);
			Controls.Add(lblMessage);
			Controls.Add(tBoxUrl);
			Controls.Add(btnOpen);
			Controls.Add(btnClose);
			AcceptButton = btnOpen;
			CancelButton = btnClose;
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

		private void btnOpen_Click(object sender, EventArgs e)
		{
			// If no browser can be started the program stays open, so UrlOpen is set only after
			// Process.Start returns.
			try
			{
				System.Diagnostics.Process.Start(url);
				UrlOpen = true;
			}
			catch (Exception ex)
			{
				// A failure is only logged; Close below still runs, so the form closes with
				// UrlOpen false.
				Trace.Log("Url Open Fail", ex);
			}
			Close();
		}

		private void btnClose_Click(object sender, EventArgs e)
		{
			Close();
		}
	}
}
