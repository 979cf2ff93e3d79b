/*
 * Holds the IP, Wi-Fi and charger-name values for one adapter, with a changed flag per group that
 * AdapterSetting checks before writing that group.
 */
namespace BMS_B7 {
	/// <summary>
	/// ネットワーク設定情報
	/// </summary>
	public class NetworkSetting {
		public byte[] ipaddr;
		public byte[] netmask;
		public byte[] geteway;
		public bool IsIpChanged;
		public byte[] dns;
		public byte dhcp;
		public string ssid;
		public string password;
		public bool IsWifiChanged;
		public string cname;
		public bool IsCnamechanged;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="cname"></param>
		public NetworkSetting(string cname) {
			// Addresses start as four zero bytes and every flag as false, so until a flag is set
			// AdapterSetting writes only the time.
			ipaddr = new byte[4];
			netmask = new byte[4];
			geteway =new byte[4];
			IsIpChanged = false;
			dns = new byte[4];
			dhcp = 0;
			ssid = "";
			password = "";
			IsWifiChanged = false;
			this.cname = cname;
			IsCnamechanged = false;
		}
	}
}
