/*
 * Drives the setting dialogs and the adapter list without showing them: each test fills the
 * dialog's public text boxes and check boxes, calls Commit (or the list's own methods), then
 * checks the returned error text, the change flags and the setting the dialog produced. Commit
 * returns null when every value is accepted, or a resource error string when one is refused. The
 * adapter list and USB charger tests read and write the static BmsConfig, so they initialise it or
 * clear it first.
 */
using System.Linq;
using System.Net;
using System.Windows.Forms;
using BMS_B7.Properties;
using VALNORIX.Types;
using Xunit;

namespace BMS_B7.Tests
{
    /// <summary>
    /// The OK paths of the setting dialogs (their Commit, which the OK button runs before it
    /// closes or shows the refusal) and the adapter list's register / remove / address rules.
    /// </summary>
    [Collection("BmsConfig")]
    public class DialogTests
    {
        /// <summary>
        /// A network charger: it has no uIndex, model or serial, so the ID box shows Name. It has
        /// two channels, but all four Channel slots are filled so tests can see that the slots past
        /// MaxChannel keep their values. Limits are power 10..45 and end voltage 110..140, with
        /// voltage stored in tenths (120 is shown as "12.0").
        /// </summary>
        static AdapterInfo NetCharger()
        {
            AdapterInfo ai = new AdapterInfo("esc2i-0001");
            ai.Name = "Bench";
            ai.MaxChannel = 2;
            ai.DisPowMin = 10;
            ai.DisPowMax = 45;
            ai.DisEndVolMin = 110;
            ai.DisEndVolMax = 140;
            for (int ch = 0; ch < 4; ch++)
            {
                ai.Channel[ch].ChannelId = "ID" + ch;
                ai.Channel[ch].DisPow = 35;
                ai.Channel[ch].DisEndVol = 120;
            }
            return ai;
        }

        /// <summary>
        /// Each row breaks one field. The 17-character charger ID and the nine-character channel ID
        /// are too long. "3x" and "12,0" do not parse. Power 46 is above the maximum of 45, and
        /// 10.9 V becomes 109, below the minimum of 110.
        /// </summary>
        [Theory]
        [InlineData("ChargerName-17chr", "A", "35", "12.0", "ErrIDExceedError")]
        [InlineData("Bench", "NINECHARS", "35", "12.0", "ErrIDExceedError")]
        [InlineData("Bench", "A", "3x", "12.0", "ErrDisLoadValueError")]
        [InlineData("Bench", "A", "46", "12.0", "ErrDisLoadOutOfRange")]
        [InlineData("Bench", "A", "35", "12,0", "ErrDisTermVolValueError")]
        [InlineData("Bench", "A", "35", "10.9", "ErrDisTermVolOutOfRange")]
        public void ChgrSetting_RefusedValue_MarksNothing(string chgrId, string chId, string pow, string vol, string err)
        {
            using (frmChgrSetting dlg = new frmChgrSetting(NetCharger()))
            {
                // SetOption(true) makes cBoxAll count, so a refusal has to clear DischgSettingAll
                // as well.
                dlg.SetOption(true);
                dlg.cBoxAll.Checked = true;
                dlg.tBoxChgrId.Text = chgrId;
                dlg.tBoxChId[1].Text = chId;
                dlg.tBoxPow[1].Text = pow;
                dlg.tBoxVol[1].Text = vol;

                string got = dlg.Commit();
                Assert.NotNull(got);
                Assert.Equal(Resources.ResourceManager.GetString(err), got);
                // A refused value must leave every flag false and keep the setting at the
                // charger's values, here channel 1's "ID1" and power 35.
                Assert.False(dlg.ChgrIDSettingChanged || dlg.ChannelIdSettingChanged || dlg.DischgSettingChanged || dlg.DischgSettingAll);
                Assert.Equal("ID1", dlg.ChargerSetting.ChannelId[1]);
                Assert.Equal(35, dlg.ChargerSetting.DisPow[1]);
            }
        }

        [Fact]
        public void ChgrSetting_GoodValues_FillSettingAndMarkOnlyWhatChanged()
        {
            using (frmChgrSetting dlg = new frmChgrSetting(NetCharger()))
            {
                // The dialog fills its boxes from the AdapterInfo when it is built, showing end
                // voltage 120 as "12.0".
                Assert.Equal("Bench", dlg.tBoxChgrId.Text);
                Assert.Equal("12.0", dlg.tBoxVol[0].Text);
                dlg.tBoxPow[1].Text = "40";
                dlg.tBoxVol[1].Text = "13.5";
                // Without the option the hidden check box does not count.
                dlg.cBoxAll.Checked = true;

                // Only channel 1 was edited. Power "40" is stored as 40, and "13.5" becomes 135
                // (tenths of a volt). The other slots, including slots 2 and 3 past MaxChannel,
                // keep 35 and 120.
                Assert.Null(dlg.Commit());
                // A discharge value changed, so DischgSettingChanged is set. The ID flags stay
                // false because the IDs were not edited.
                Assert.True(dlg.DischgSettingChanged);
                Assert.False(dlg.ChgrIDSettingChanged || dlg.ChannelIdSettingChanged || dlg.DischgSettingAll);
                ChgrSettingInfo cs = dlg.ChargerSetting;
                Assert.Equal("Bench", cs.ChgrId);
                Assert.Equal(new byte[] { 35, 40, 35, 35 }, cs.DisPow);
                Assert.Equal(new byte[] { 120, 135, 120, 120 }, cs.DisEndVol);
                Assert.Equal(new[] { "ID0", "ID1", "ID2", "ID3" }, cs.ChannelId);
            }
            using (frmChgrSetting dlg = new frmChgrSetting(NetCharger()))
            {
                dlg.SetOption(true);
                dlg.cBoxAll.Checked = true;
                dlg.tBoxChId[0].Text = "Left";
                Assert.Null(dlg.Commit());
                // With the option on, a checked cBoxAll sets DischgSettingAll and
                // DischgSettingChanged even though no power or voltage was edited. Renaming
                // channel 0 sets ChannelIdSettingChanged.
                Assert.True(dlg.ChannelIdSettingChanged && dlg.DischgSettingAll && dlg.DischgSettingChanged);
                Assert.False(dlg.ChgrIDSettingChanged);
                Assert.Equal("Left", dlg.ChargerSetting.ChannelId[0]);
            }
        }

        [Fact]
        public void ChgrSetting_UsbChargerId_IsItsAdapterSettingId()
        {
            // A charger with uIndex, model and serial set counts as USB. Its ID box shows the Id
            // of the AdapterSetting attached by model and serial, not ai.Name ("Bench").
            BmsConfig.Initialize("BMS_B7_DialogTests");
            AdapterInfo ai = NetCharger();
            ai.uIndex = 0;
            ai.ModelName = "VL-4Si";
            ai.SerialString = "U1234";
            BmsConfig.AttachAdapterSetting("VL-4Si", "U1234").Id = "Rack-1";
            using (frmChgrSetting dlg = new frmChgrSetting(ai))
            {
                Assert.Equal("Rack-1", dlg.tBoxChgrId.Text);
                dlg.tBoxChgrId.Text = "Rack-2";
                Assert.Null(dlg.Commit());
                // Changing only the ID box sets only ChgrIDSettingChanged.
                Assert.True(dlg.ChgrIDSettingChanged);
                Assert.False(dlg.ChannelIdSettingChanged || dlg.DischgSettingChanged);
                Assert.Equal("Rack-2", dlg.ChargerSetting.ChgrId);
            }
        }

        /// <summary>
        /// "0" is below the allowed interval and "5m" is not a number. Both must leave the new
        /// setting at its defaults, Ena 0 and Intval 1.
        /// </summary>
        [Theory]
        [InlineData("0", "ErrAutoUpdateOutOfRange")]
        [InlineData("5m", "ErrAutoUpdateSettingError")]
        public void AutoUpdateSetting_RefusedInterval_LeavesSetting(string text, string err)
        {
            AutoUpdateSetting aus = new AutoUpdateSetting();
            using (frmAutoUpdateSetting dlg = new frmAutoUpdateSetting(aus))
            {
                dlg.cBoxEna.Checked = true;
                dlg.tBoxInterval.Text = text;
                string got = dlg.Commit();
                Assert.NotNull(got);
                Assert.Equal(Resources.ResourceManager.GetString(err), got);
                Assert.False(dlg.SettingChenged);
                Assert.Equal(0, aus.Ena);
                Assert.Equal(1, aus.Intval);
            }
        }

        /// <summary>
        /// Ena is written as 1 or 0 from the check box. The last row matches the defaults
        /// (disabled, interval 1), so nothing counts as changed, while a new interval alone does.
        /// </summary>
        [Theory]
        [InlineData(true, "1", true, 1, 1)]
        [InlineData(false, "15", true, 0, 15)]
        [InlineData(false, "1", false, 0, 1)]
        public void AutoUpdateSetting_GoodValue_WritesSetting(bool ena, string text, bool changed, int expEna, int expIntval)
        {
            AutoUpdateSetting aus = new AutoUpdateSetting();
            using (frmAutoUpdateSetting dlg = new frmAutoUpdateSetting(aus))
            {
                dlg.cBoxEna.Checked = ena;
                dlg.tBoxInterval.Text = text;
                Assert.Null(dlg.Commit());
                Assert.Equal(changed, dlg.SettingChenged);
                Assert.Equal(expEna, aus.Ena);
                Assert.Equal(expIntval, aus.Intval);
            }
        }

        [Theory]
        [InlineData("ABCDEF", "ErrUserIDExceedError")]
        [InlineData("AB\u00e9", "ErrUserIDSettingError")]
        [InlineData("AB12", null)]
        [InlineData("OLD", null)]
        public void BatterySetup_UserId(string text, string err)
        {
            // The trailing NUL characters of the user ID are dropped for display, so the box shows
            // "OLD".
            using (frmBatterySetup dlg = new frmBatterySetup("OLD\0\0"))
            {
                Assert.Equal("OLD", dlg.tBoxUserID.Text);
                dlg.tBoxUserID.Text = text;
                Assert.Equal(err == null ? null : Resources.ResourceManager.GetString(err), dlg.Commit());
                // An accepted ID counts as a change only when it differs from "OLD". Six
                // characters are too many, and "é" is refused as a character error. On refusal or
                // no change, UserID stays "OLD".
                bool changed = err == null && text != "OLD";
                Assert.Equal(changed, dlg.SettingChenged);
                Assert.Equal(changed ? text : "OLD", dlg.UserID);
            }
        }

        [Fact]
        public void AdapterList_RegisterMarkRemove()
        {
            // Removes every saved network adapter so the new dialog's registered list starts empty
            // and Items[0] is the charger registered here.
            BmsConfig.Initialize("BMS_B7_DialogTests");
            foreach (AdapterSetting s in BmsConfig.NetAdapterSettings())
            {
                BmsConfig.RemoveAdapterSetting(s.HostName);
            }
            devTarget tg = new devTarget("esc2i-77", "esc2i-77._valnorix_bms._tcp.local.", IPAddress.Parse("10.0.0.7"), 57423);
            tg.productId = 0x3A;
            tg.serial = "S77";
            tg.chargerName = "Bench";
            tg.maxCh = 2;
            // The cache lists "esc2i-77" among the network adapters. The second dialog uses it to
            // show the registered charger as present.
            AdapterCache cache = new AdapterCache(BmsConfig.ViewMax, new AdapterInfo[0], new[] { new AdapterInfo("esc2i-77") });

            using (frmAdapterList dlg = new frmAdapterList(null, new AdapterCache(BmsConfig.ViewMax), null))
            {
                dlg.FoundAdd(tg);
                // The found row shows host, address, the model name that product ID 0x3A maps to,
                // serial, charger name and channel count, in that order.
                Assert.Equal(new[] { "esc2i-77", "10.0.0.7", "ESC-2i", "S77", "Bench", "2" },
                    dlg.lvFound.Items[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(si => si.Text));
                Assert.False(dlg.IsChanged);
                // Register marks the list as changed and saves a setting that takes its Id from
                // the charger name. With an empty cache the new row gets the "stNull" image.
                dlg.Register(tg);
                Assert.True(dlg.IsChanged);
                AdapterSetting set = BmsConfig.AttachAdapterSetting("esc2i-77");
                Assert.Equal("ESC-2i", set.ModelName);
                Assert.Equal("S77", set.Serial);
                Assert.Equal("Bench", set.Id);
                Assert.Equal("stNull", dlg.lvRegist.Items[0].ImageKey);
            }
            using (frmAdapterList dlg = new frmAdapterList(null, cache, null))
            {
                Assert.Equal("stGreen", dlg.lvRegist.Items[0].ImageKey);
                // Remove deletes the row and the saved setting, so the next AttachAdapterSetting
                // by host name returns null.
                dlg.Remove("esc2i-77");
                Assert.True(dlg.IsChanged);
                Assert.Empty(dlg.lvRegist.Items);
                Assert.Null(BmsConfig.AttachAdapterSetting("esc2i-77"));
            }
        }

        /// <summary>
        /// The first two rows are refused because an octet is over 255 or only three octets are
        /// given. In those cases NetSettingCheck returns the address error and no setting. Each
        /// other row edits one field and expects only its flag.
        /// </summary>
        [Theory]
        [InlineData("192.168.1.300", "Bench", "net", null)]
        [InlineData("192.168.1", "Bench", "net", null)]
        [InlineData("192.168.1.20", "Bench", "net", "ip")]
        [InlineData("192.168.1.10", "Bench2", "net", "name")]
        [InlineData("192.168.1.10", "Bench", "net2", "wifi")]
        public void AdapterList_NetworkSettings(string ip, string cname, string ssid, string changed)
        {
            BmsConfig.Initialize("BMS_B7_DialogTests");
            NetworkSetting read = new NetworkSetting("Bench");
            read.ipaddr = new byte[] { 192, 168, 1, 10 };
            read.netmask = new byte[] { 255, 255, 255, 0 };
            read.geteway = new byte[] { 192, 168, 1, 1 };
            read.ssid = "net";
            read.password = "secret";
            using (frmAdapterList dlg = new frmAdapterList(null, null, null))
            {
                dlg.NetSettingShow("esc2i-77", read);
                Assert.Equal("192.168.1.10", dlg.tBoxIpAddr.Text);
                dlg.tBoxIpAddr.Text = ip;
                dlg.tBoxCname.Text = cname;
                dlg.tBoxSsid.Text = ssid;
                NetworkSetting ns;
                string err = dlg.NetSettingCheck(out ns);
                if (changed == null)
                {
                    Assert.Equal(Resources.ErrAddressInputError, err);
                    Assert.Null(ns);
                    return;
                }
                Assert.Null(err);
                Assert.Equal(changed == "name", ns.IsCnamechanged);
                Assert.Equal(changed == "ip", ns.IsIpChanged);
                Assert.Equal(changed == "wifi", ns.IsWifiChanged);
                Assert.Equal(ip, new IPAddress(ns.ipaddr).ToString());
                Assert.Equal(cname, ns.cname);
                Assert.Equal(ssid, ns.ssid);
                // The password is not edited in the dialog, so the checked setting carries over
                // the one that was read.
                Assert.Equal("secret", ns.password);
            }
        }
    }
}
