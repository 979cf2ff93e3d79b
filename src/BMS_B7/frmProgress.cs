using System;
using System.Drawing;
using System.Windows.Forms;

namespace BMS_B7
{
	/// <summary>
	/// Progress of a read that runs on a worker thread while this dialog is shown modally. The
	/// worker waits for IsReady, reports with ValueUpdate(0..100) and closes the dialog with
	/// ValueUpdate(-1). The user may close it earlier; later reports are then ignored.
	/// </summary>
	public class frmProgress : Form
	{
		Label lblMessage;
		ProgressBar pBar;
		volatile bool ready;

		public frmProgress()
		{
			lblMessage = new Label();
			pBar = new ProgressBar();
			SuspendLayout();

			lblMessage.Location = new Point(12, 12);
			lblMessage.Size = new Size(356, 36);
			lblMessage.ForeColor = Color.White;

			pBar.Location = new Point(12, 52);
			pBar.Size = new Size(356, 22);
			pBar.Minimum = 0;
			pBar.Maximum = 100;
			pBar.Style = ProgressBarStyle.Continuous;

			AutoScaleMode = AutoScaleMode.None;
			BackColor = Color.FromArgb(0, 51, 141);
			ForeColor = Color.White;
			ClientSize = new Size(380, 88);
			Controls.Add(lblMessage);
			Controls.Add(pBar);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowIcon = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = Application.ProductName;
			ResumeLayout(false);
		}

		public string Title
		{
			get { return Text; }
			set { Text = value; }
		}

		public string Message
		{
			get { return lblMessage.Text; }
			set { lblMessage.Text = value; }
		}

		/// <summary>
		/// True once the dialog is on screen, so ValueUpdate has a window to post to.
		/// </summary>
		public bool IsReady
		{
			get { return ready; }
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			ready = true;
		}

		/// <summary>
		/// Callable from any thread. The update is posted, not sent, because the caller may hold an
		/// adapter lock that the UI thread also takes. 0..100 moves the bar, -1 closes the dialog.
		/// </summary>
		public void ValueUpdate(int val)
		{
			try
			{
				if (IsDisposed || !IsHandleCreated)
				{
					return;
				}
				BeginInvoke((Action)(() =>
				{
					if (IsDisposed)
					{
						return;
					}
					if (val < 0)
					{
						if (Visible)
						{
							Close();
						}
						return;
					}
					pBar.Value = Math.Min(val, 100);
				}));
			}
			catch (InvalidOperationException)
			{
				// The window went away between the check and the post.
			}
		}
	}
}
