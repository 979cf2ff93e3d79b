/*
 * Shows the chargers registered in the settings, marked when the main window's cache holds them,
 * and fills a second list from a NetAdapters search. Every network call goes through NetRun, which
 * disables the buttons, waits for the main window's refresh to stop and runs the call on a worker
 * thread under netAdp.ifLock. Results are applied to the controls only after the await, back on
 * the UI thread. nsHost and nsRead hold the settings last read or written; NetSettingCheck
 * compares edits against them, and selecting another registered charger or removing the shown one
 * clears them. Register, Remove and a successful write set IsChanged.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using BMS_B7.Properties;
using VALNORIX.Types;

namespace BMS_B7
{
	/// <summary>
	/// Registered network chargers (marked when the main window's cache holds them), chargers found
	/// by an mDNS search, register / remove, and reading and writing a registered charger's
	/// network settings. IsChanged tells the main window to refresh.
	/// </summary>
	public class frmAdapterList : Form
	{
		/// <summary>
		/// Only ever set to true after the constructor, so it stays true once any register, remove
		/// or write has happened.
		/// </summary>
		public bool IsChanged;

		/// <summary>
		/// May be null; NetRun then does not wait for a refresh.
		/// </summary>
		frmMain mainView;
		/// <summary>
		/// May be null; RegistListUpdate then marks every host stNull and CnameOf falls back to the
		/// found list.
		/// </summary>
		AdapterCache adpCache;
		NetAdapters netAdp;
		/// <summary>
		/// True from the start to the end of NetRun; FormClosing refuses to close while it holds.
		/// </summary>
		bool busy;
		// Host name and values of the network settings on view, as read from the charger.
		string nsHost;
		/// <summary>
		/// Null while nothing is on view; Write then stays disabled, because NetRun re-enables it
		/// only when this is set, and btnNetWrite_Click returns at once.
		/// </summary>
		NetworkSetting nsRead;

		Label lblTitle;
		Label lblRegist;
		internal ListView lvRegist;
		Button btnRemove;
		Button btnNetRead;
		Label lblFound;
		internal ListView lvFound;
		Button btnSearch;
		Button btnRegist;
		GroupBox grpNet;
		Label lblNetHost;
		internal TextBox tBoxCname;
		internal CheckBox cBoxDhcp;
		internal TextBox tBoxIpAddr;
		internal TextBox tBoxNetmask;
		internal TextBox tBoxGateway;
		internal TextBox tBoxSsid;
		internal TextBox tBoxPassword;
		Button btnNetWrite;
		Button btnClose;
		ImageList imgStat;

		/// <summary>
		/// InitializeComponent must run before RegistListUpdate and NetSettingClear, since both
		/// write into the controls it creates.
		/// </summary>
		public frmAdapterList(frmMain mView, AdapterCache cache, NetAdapters net)
		{
			mainView = mView;
			adpCache = cache;
			netAdp = net;
			IsChanged = false;
			InitializeComponent();
			RegistListUpdate();
			NetSettingClear();
		}

		#region Layout
		/// <summary>
		/// Builds and places every control, loads the two status images used as list keys, and
		/// wires the handlers; the group box and the Write button start disabled through
		/// NetSettingClear.
		/// </summary>
		private void InitializeComponent()
		{
			lblTitle = new Label();
			lblRegist = new Label();
			lvRegist = new ListView();
			btnRemove = new Button();
			btnNetRead = new Button();
			lblFound = new Label();
			lvFound = new ListView();
			btnSearch = new Button();
			btnRegist = new Button();
			grpNet = new GroupBox();
			lblNetHost = new Label();
			tBoxCname = new TextBox();
			cBoxDhcp = new CheckBox();
			tBoxIpAddr = new TextBox();
			tBoxNetmask = new TextBox();
			tBoxGateway = new TextBox();
			tBoxSsid = new TextBox();
			tBoxPassword = new TextBox();
			btnNetWrite = new Button();
			btnClose = new Button();
			imgStat = new ImageList();
			grpNet.SuspendLayout();
			SuspendLayout();

			imgStat.ImageSize = new Size(16, 16);
			imgStat.Images.Add("stNull", Resources.stNull);
			imgStat.Images.Add("stGreen", Resources.stGreen);

			lblTitle.AutoSize = true;
			lblTitle.Font = new Font("Arial", 14.25F, FontStyle.Bold);
			lblTitle.Location = new Point(12, 10);
			lblTitle.Text = "Adapter List";

			// Registered chargers
			lblRegist.AutoSize = true;
			lblRegist.Location = new Point(12, 42);
			lblRegist.Text = "Registered network chargers";
			ListSetup(lvRegist, new Point(12, 60), new Size(560, 130), new string[] { "Host name", "Model", "Serial", "ID" }, new int[] { 180, 120, 140, 110 });
			lvRegist.SmallImageList = imgStat;
			lvRegist.SelectedIndexChanged += new EventHandler(lvRegist_SelectedIndexChanged);
			ButtonSetup(btnRemove, "Remove", new Point(582, 60), new EventHandler(btnRemove_Click));
			ButtonSetup(btnNetRead, "Network settings", new Point(582, 96), new EventHandler(btnNetRead_Click));

			// Found chargers
			lblFound.AutoSize = true;
			lblFound.Location = new Point(12, 202);
			lblFound.Text = "Chargers found on the network";
			ListSetup(lvFound, new Point(12, 220), new Size(560, 130), new string[] { "Host name", "Address", "Model", "Serial", "Name", "CH" }, new int[] { 120, 110, 80, 100, 110, 36 });
			ButtonSetup(btnSearch, "Search", new Point(582, 220), new EventHandler(btnSearch_Click));
			ButtonSetup(btnRegist, "Register", new Point(582, 256), new EventHandler(btnRegist_Click));

			// Network settings of one registered charger
			grpNet.ForeColor = Color.White;
			grpNet.Location = new Point(12, 362);
			grpNet.Size = new Size(560, 176);
			grpNet.Text = "Network settings";
			lblNetHost.Location = new Point(12, 22);
			lblNetHost.Size = new Size(536, 18);
			grpNet.Controls.Add(lblNetHost);
			NetField(grpNet, "Name", tBoxCname, new Point(12, 46), 160);
			tBoxCname.MaxLength = 16;
			cBoxDhcp.AutoSize = true;
			cBoxDhcp.Location = new Point(290, 46);
			cBoxDhcp.Text = "DHCP";
			cBoxDhcp.CheckedChanged += new EventHandler(cBoxDhcp_CheckedChanged);
			grpNet.Controls.Add(cBoxDhcp);
			NetField(grpNet, "IP address", tBoxIpAddr, new Point(12, 76), 160);
			NetField(grpNet, "Netmask", tBoxNetmask, new Point(12, 106), 160);
			NetField(grpNet, "Gateway", tBoxGateway, new Point(12, 136), 160);
			NetField(grpNet, "SSID", tBoxSsid, new Point(290, 76), 170);
			tBoxSsid.MaxLength = 31;
			NetField(grpNet, "Password", tBoxPassword, new Point(290, 106), 170);
			tBoxPassword.MaxLength = 63;
			ButtonSetup(btnNetWrite, "Write", new Point(582, 362), new EventHandler(btnNetWrite_Click));

			ButtonSetup(btnClose, "Close", new Point(582, 510), new EventHandler(btnClose_Click));

			AutoScaleMode = AutoScaleMode.None;
			BackColor = Color.FromArgb(0, 51, 141);
			ForeColor = Color.White;
			ClientSize = new Size(724, 550);
			Controls.Add(lblTitle);
			Controls.Add(lblRegist);
			Controls.Add(lvRegist);
			Controls.Add(btnRemove);
			Controls.Add(btnNetRead);
			Controls.Add(lblFound);
			Controls.Add(lvFound);
			Controls.Add(btnSearch);
			Controls.Add(btnRegist);
			Controls.Add(grpNet);
			Controls.Add(btnNetWrite);
			Controls.Add(btnClose);
			CancelButton = btnClose;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowIcon = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = Application.ProductName;
			FormClosing += new FormClosingEventHandler(frmAdapterList_FormClosing);
			grpNet.ResumeLayout(false);
			ResumeLayout(false);
			PerformLayout();
		}

		/// <summary>
		/// cols and widths are paired by index, so widths needs at least as many entries as cols.
		/// </summary>
		private void ListSetup(ListView lv, Point loc, Size size, string[] cols, int[] widths)
		{
			lv.BackColor = Color.LightSteelBlue;
			lv.ForeColor = Color.Black;
			lv.Location = loc;
			lv.Size = size;
			lv.View = View.Details;
			lv.FullRowSelect = true;
			lv.HideSelection = false;
			// With a single selection, SelectedItems[0] is the only selected row the handlers
			// read.
			lv.MultiSelect = false;
			for (int i = 0; i < cols.Length; i++)
			{
				lv.Columns.Add(cols[i], widths[i]);
			}
		}

		private void ButtonSetup(Button btn, string text, Point loc, EventHandler onClick)
		{
			btn.BackColor = SystemColors.Control;
			btn.ForeColor = SystemColors.ControlText;
			btn.UseVisualStyleBackColor = false;
			btn.Location = loc;
			btn.Size = new Size(130, 28);
			btn.Text = text;
			btn.Click += onClick;
		}

		/// <summary>
		/// The label sits 3 px lower than the box so the texts line up, and the box starts 80 px to
		/// the right; loc (12, 46) puts the label at (12, 49) and the box at (92, 46).
		/// </summary>
		private void NetField(GroupBox grp, string label, TextBox tb, Point loc, int width)
		{
			Label lbl = new Label();
			lbl.AutoSize = true;
			lbl.Location = new Point(loc.X, loc.Y + 3);
			lbl.Text = label;
			tb.BackColor = Color.White;
			tb.ForeColor = Color.Black;
			tb.Location = new Point(loc.X + 80, loc.Y);
			tb.Size = new Size(width, 21);
			grp.Controls.Add(lbl);
			grp.Controls.Add(tb);
		}
		#endregion

		#region Lists
		/// <summary>
		/// Registered chargers from the settings, stGreen when the cache holds the host, stNull
		/// when not.
		/// </summary>
		private void RegistListUpdate()
		{
			lvRegist.BeginUpdate();
			lvRegist.Items.Clear();
			foreach (AdapterSetting s in BmsConfig.NetAdapterSettings())
			{
				// Image key of the row: a host the cache has an entry for gets stGreen.
				string mark = (adpCache != null && adpCache[s.HostName] != null) ? "stGreen" : "stNull";
				ListViewItem item = new ListViewItem(s.HostName, mark);
				item.SubItems.Add(s.ModelName);
				item.SubItems.Add(s.Serial);
				item.SubItems.Add(s.Id);
				// SelectedHost reads the host name back from Tag.
				item.Tag = s.HostName;
				lvRegist.Items.Add(item);
			}
			lvRegist.EndUpdate();
		}

		/// <summary>
		/// The first model whose ProductID matches wins; "----" when none does.
		/// </summary>
		private static string ModelOf(ushort pid)
		{
			foreach (AdapterModel am in BmsConfig.AdapterConfigs)
			{
				if (am.ProductID == pid)
				{
					return am.ModelName;
				}
			}
			return "----";
		}

		/// <summary>
		/// Adds one charger the search found to the found list.
		/// </summary>
		internal void FoundAdd(devTarget tg)
		{
			ListViewItem item = new ListViewItem(tg.hostName);
			// A target without an address shows an empty cell.
			item.SubItems.Add(tg.address != null ? tg.address.ToString() : "");
			item.SubItems.Add(ModelOf(tg.productId));
			item.SubItems.Add(tg.serial);
			item.SubItems.Add(tg.chargerName);
			item.SubItems.Add(tg.maxCh.ToString());
			// Tag keeps the devTarget itself, so Register and the write path can use it and update
			// its name.
			item.Tag = tg;
			lvFound.Items.Add(item);
		}

		/// <summary>
		/// Returns null when no row is selected; every caller then returns without doing anything.
		/// </summary>
		private string SelectedHost()
		{
			if (lvRegist.SelectedItems.Count == 0)
			{
				return null;
			}
			return (string)lvRegist.SelectedItems[0].Tag;
		}

		/// <summary>
		/// Registers a found charger under its host name.
		/// </summary>
		internal void Register(devTarget tg)
		{
			BmsConfig.AttachAdapterSetting(tg.hostName, ModelOf(tg.productId), tg.serial, tg.chargerName, tg.maxCh);
			IsChanged = true;
			// The list is rebuilt so the new host appears with its cache mark.
			RegistListUpdate();
		}

		/// <summary>
		/// Removes a registered charger, and its network settings from view.
		/// </summary>
		internal void Remove(string hname)
		{
			BmsConfig.RemoveAdapterSetting(hname);
			IsChanged = true;
			// The settings panel is cleared only when it shows the host being removed.
			if (hname == nsHost)
			{
				NetSettingClear();
			}
			RegistListUpdate();
		}
		#endregion

		#region Network settings
		private static string AddrStr(byte[] a)
		{
			return string.Format("{0}.{1}.{2}.{3}", a[0], a[1], a[2], a[3]);
		}

		/// <summary>
		/// Four numbers 0-255 separated by dots.
		/// </summary>
		private static bool AddrParse(string s, out byte[] a)
		{
			// a is a fresh 4-byte array even when false is returned, so its content is then
			// partial.
			a = new byte[4];
			string[] part = s.Trim().Split('.');
			if (part.Length != 4)
			{
				return false;
			}
			for (int i = 0; i < 4; i++)
			{
				if (!byte.TryParse(part[i], System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out a[i]))
				{
					return false;
				}
			}
			return true;
		}

		private void NetSettingClear()
		{
			nsHost = null;
			nsRead = null;
			// The group stays disabled until a read succeeds.
			lblNetHost.Text = "Select a registered charger and press \"Network settings\".";
			tBoxCname.Text = "";
			cBoxDhcp.Checked = false;
			tBoxIpAddr.Text = "";
			tBoxNetmask.Text = "";
			tBoxGateway.Text = "";
			tBoxSsid.Text = "";
			tBoxPassword.Text = "";
			grpNet.Enabled = false;
			btnNetWrite.Enabled = false;
		}

		/// <summary>
		/// Shows the network settings read from charger hname; later edits are compared with them.
		/// </summary>
		internal void NetSettingShow(string hname, NetworkSetting ns)
		{
			nsHost = hname;
			// The same object later edits are compared with, not a copy.
			nsRead = ns;
			lblNetHost.Text = "Host name: " + hname;
			tBoxCname.Text = ns.cname;
			cBoxDhcp.Checked = ns.dhcp != 0;
			tBoxIpAddr.Text = AddrStr(ns.ipaddr);
			tBoxNetmask.Text = AddrStr(ns.netmask);
			tBoxGateway.Text = AddrStr(ns.geteway);
			tBoxSsid.Text = ns.ssid;
			tBoxPassword.Text = ns.password;
			grpNet.Enabled = true;
			btnNetWrite.Enabled = true;
			// Setting Checked to the value it already has raises no CheckedChanged, so the handler
			// is called directly to set the address boxes' enabled state.
			cBoxDhcp_CheckedChanged(null, EventArgs.Empty);
		}

		/// <summary>
		/// The write path without the message box: builds the settings to write from the view and
		/// sets the changed flag of each group (name, IP, Wi-Fi) that differs from what was read.
		/// Returns the error message of a refused address (ns null) or null.
		/// </summary>
		internal string NetSettingCheck(out NetworkSetting ns)
		{
			ns = null;
			byte[] ip;
			byte[] mask;
			byte[] gw;
			// All three addresses must parse even with DHCP on and their boxes disabled; the first
			// one that fails stops the check.
			if (!AddrParse(tBoxIpAddr.Text, out ip) || !AddrParse(tBoxNetmask.Text, out mask) || !AddrParse(tBoxGateway.Text, out gw))
			{
				return Resources.ErrAddressInputError;
			}
			// The name is trimmed before comparing, so adding only trailing spaces is not a
			// change.
			NetworkSetting w = new NetworkSetting(tBoxCname.Text.Trim());
			w.ipaddr = ip;
			w.netmask = mask;
			w.geteway = gw;
			// The DNS address is not shown in the dialog; it is carried over from what was read.
			w.dns = nsRead.dns;
			w.dhcp = cBoxDhcp.Checked ? (byte)1 : (byte)0;
			w.ssid = tBoxSsid.Text;
			w.password = tBoxPassword.Text;
			w.IsCnamechanged = w.cname != nsRead.cname;
			// DHCP is compared as on/off and the addresses as dotted text; the same addresses with
			// DHCP still on gives false.
			w.IsIpChanged = (w.dhcp != 0) != (nsRead.dhcp != 0) || AddrStr(ip) != AddrStr(nsRead.ipaddr)
				|| AddrStr(mask) != AddrStr(nsRead.netmask) || AddrStr(gw) != AddrStr(nsRead.geteway);
			// SSID and password are compared exactly, without trimming.
			w.IsWifiChanged = w.ssid != nsRead.ssid || w.password != nsRead.password;
			ns = w;
			return null;
		}

		/// <summary>
		/// The charger's name as last seen: from the main window's cache, else from the search.
		/// </summary>
		private string CnameOf(string hname)
		{
			AdapterInfo ai = adpCache != null ? adpCache[hname] : null;
			if (ai != null && ai.Name != null)
			{
				return ai.Name;
			}
			// Used when the cache has no name; the first found target with that host and a name
			// wins, and "" comes back when neither source has one.
			foreach (ListViewItem item in lvFound.Items)
			{
				devTarget tg = (devTarget)item.Tag;
				if (tg.hostName == hname && tg.chargerName != null)
				{
					return tg.chargerName;
				}
			}
			return "";
		}
		#endregion

		#region Network access
		/// <summary>
		/// Runs a NetAdapters call off the UI thread, after any refresh of the main window ends
		/// and while holding NetAdapters.ifLock. Buttons stay disabled and the dialog open until it
		/// ends.
		/// </summary>
		private async Task NetRun(Action act)
		{
			// Every button is disabled before anything starts, so no second call can begin from
			// this dialog.
			busy = true;
			Cursor = Cursors.WaitCursor;
			btnSearch.Enabled = false;
			btnRegist.Enabled = false;
			btnRemove.Enabled = false;
			btnNetRead.Enabled = false;
			btnNetWrite.Enabled = false;
			btnClose.Enabled = false;
			try
			{
				// メイン画面の更新処理が実行中なら停止を待つ
				if (mainView != null && mainView.updateRunning)
				{
					await Task.Run(() =>
					{
						// Polled every 100 ms on a worker thread, so the dialog keeps painting
						// while it waits.
						while (mainView.updateRunning)
						{
							Thread.Sleep(100);
						}
					});
				}
				await Task.Run(() =>
				{
					lock (netAdp.ifLock)
					{
						// act runs on a thread-pool thread, so it must not touch controls; callers
						// collect results into local objects and apply them after the await.
						act();
					}
				});
			}
			finally
			{
				busy = false;
				Cursor = Cursors.Default;
				btnSearch.Enabled = true;
				btnRegist.Enabled = true;
				btnRemove.Enabled = true;
				btnNetRead.Enabled = true;
				// Write comes back only when settings are on view.
				btnNetWrite.Enabled = nsRead != null;
				btnClose.Enabled = true;
			}
		}

		private void NetError(Exception ex, string err)
		{
			// These two exception types carry a message that replaces the given default; any other
			// exception shows err. Both cases are logged.
			if (ex is EnduraNetException || ex is BmsException)
			{
				err = ex.Message;
			}
			Trace.Log(err, ex);
			MessageBox.Show(err, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
		#endregion

		#region Event
		private async void btnSearch_Click(object sender, EventArgs e)
		{
			// Targets are gathered on the worker thread and added to the list view only after the
			// await.
			List<devTarget> found = new List<devTarget>();
			// Cleared before the search, so a failed search leaves the list empty.
			lvFound.Items.Clear();
			try
			{
				await NetRun(() => netAdp.SeachAll((tg) => found.Add(tg)));
				foreach (devTarget tg in found)
				{
					FoundAdd(tg);
				}
			}
			catch (Exception ex)
			{
				NetError(ex, Resources.ErrReadError);
			}
		}

		private void btnRegist_Click(object sender, EventArgs e)
		{
			if (lvFound.SelectedItems.Count == 0)
			{
				return;
			}
			try
			{
				// Registering needs no network access, so it does not go through NetRun.
				Register((devTarget)lvFound.SelectedItems[0].Tag);
			}
			catch (Exception ex)
			{
				NetError(ex, Resources.ErrSettingError);
			}
		}

		private void btnRemove_Click(object sender, EventArgs e)
		{
			string hname = SelectedHost();
			if (hname == null)
			{
				return;
			}
			try
			{
				Remove(hname);
			}
			catch (Exception ex)
			{
				NetError(ex, Resources.ErrSettingError);
			}
		}

		private async void btnNetRead_Click(object sender, EventArgs e)
		{
			string hname = SelectedHost();
			if (hname == null)
			{
				return;
			}
			// This object is handed to NetworkInofUpdate and then shown, so what that call leaves
			// in it is what the panel displays.
			NetworkSetting ns = new NetworkSetting(CnameOf(hname));
			try
			{
				await NetRun(() => netAdp.NetworkInofUpdate(hname, ns));
				// Reached only when the read threw nothing.
				NetSettingShow(hname, ns);
			}
			catch (Exception ex)
			{
				NetError(ex, Resources.ErrReadError);
			}
		}

		private async void btnNetWrite_Click(object sender, EventArgs e)
		{
			if (nsRead == null)
			{
				return;
			}
			NetworkSetting ns;
			string err = NetSettingCheck(out ns);
			if (err != null)
			{
				MessageBox.Show(err, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			if (!ns.IsCnamechanged && !ns.IsIpChanged && !ns.IsWifiChanged)
			{
				// When nothing changed, nothing is written and nothing is shown.
				return;
			}
			// Captured before the await: the registered list stays enabled during NetRun, and
			// selecting another host clears nsHost.
			string hname = nsHost;
			try
			{
				await NetRun(() => netAdp.AdapterSetting(hname, ns));
				// What was written becomes what later edits are compared with; the found list shows
				// the new name too.
				NetSettingShow(hname, ns);
				foreach (ListViewItem item in lvFound.Items)
				{
					devTarget tg = (devTarget)item.Tag;
					if (tg.hostName == hname)
					{
						tg.chargerName = ns.cname;
						// Column 4 is the "Name" column of the found list.
						item.SubItems[4].Text = ns.cname;
					}
				}
				IsChanged = true;
			}
			catch (Exception ex)
			{
				NetError(ex, Resources.ErrSettingError);
			}
		}

		private void lvRegist_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The settings on view belong to one charger; selecting another one hides them.
			string hname = SelectedHost();
			// Selecting nothing keeps the settings on view.
			if (nsHost != null && hname != null && hname != nsHost)
			{
				NetSettingClear();
			}
		}

		private void cBoxDhcp_CheckedChanged(object sender, EventArgs e)
		{
			// With DHCP on the address boxes are disabled, but their text still has to parse.
			bool manual = !cBoxDhcp.Checked;
			tBoxIpAddr.Enabled = manual;
			tBoxNetmask.Enabled = manual;
			tBoxGateway.Enabled = manual;
		}

		private void frmAdapterList_FormClosing(object sender, FormClosingEventArgs e)
		{
			// A search or a settings access is still running on this dialog's controls.
			if (busy)
			{
				// Closing now would leave the awaited call to update controls of a closed form.
				e.Cancel = true;
			}
		}

		private void btnClose_Click(object sender, EventArgs e)
		{
			Close();
		}
		#endregion
	}
}
