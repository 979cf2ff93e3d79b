/*
 * Loads and holds the application's settings as static state: a setup config named after the
 * product, user and model settings XML files under the user's local application data folder, and
 * one XML file per charger adapter in a ChargerSetting subfolder. Initialize must run first, since
 * it builds every path, reads or creates each file and fills the adapter dictionaries that the
 * properties and attach methods use. User settings are stamped as version 3 and validated, while
 * model settings older than version 3 are replaced by built-in defaults. Adapter settings are
 * found by model and serial for USB or by host name for network, and are saved when first
 * attached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System.Linq;

namespace BMS_B7
{
	internal static class BmsConfig
	{
		private static string SetupConfigName = "setup.config";
		private static string UserSettingName = "BmsSetting.xml";
		private static string ModelSettingName = "ModelSetting.xml";
		/// <summary>
		/// Set by Initialize to the product name plus ".exe.setup.config" with no folder, so it
		/// resolves against the current working directory; a product named App gives
		/// App.exe.setup.config.
		/// </summary>
		private static string SetupConfigFileName;

		private static SetupConfig SetupConf;

		private static string UserSettingFileName;

		private static BmsAppSetting UserSetting;

		private static string ModelSettingFileName;

		private static ModelSettings ModelSetting;

		private static List<string> AdaptersHostnames;

		private static string AdaptersSettingPath;

		private static Dictionary<string, AdapterSetting> usbAdapterSettings;   // model.serial -> setting
		private static Dictionary<string, AdapterSetting> netAdapterSettings;   // hname -> setting

		public static SetupConfig Setup
		{  // read only
			get { return SetupConf; }
		}

		public static string Lang
		{  // read only
			get { return UserSetting.Lang; }
		}

		public static int ViewMax
		{  // read only
			get { return UserSetting.ViewMax; }
		}

		public static CellBalanceCondition CellBalance
		{  // read only
			get { return UserSetting.CellBalanceCondition; }
		}

		public static VersionCheck VerCheck
		{  // read only
			get { return UserSetting.VerCheck; }
		}

		public static UsbAdapter usbAdapter    // read only
		{
			get { return UserSetting.usbAdapter; }
		}

		public static NetAdapter netAdapter    // read only
		{
			get { return UserSetting.netAdapter; }
		}

		public static AutoUpdateSetting AutoUpdate
		{  // read only
			get { return UserSetting.AutoUpdate; }
		}

		public static GraphSetting Graph
		{  // read only
			get { return UserSetting.Graph; }
		}

		public static List<AdapterModel> AdapterConfigs
		{  // read only
			get { return ModelSetting.Adapters; }
		}

		public static List<string> NetAdaptersHostnames
		{  // read only
			get { return AdaptersHostnames; }
		}

		public static List<BatteryModel> BatteryConfigs
		{  // read only
			get { return ModelSetting.Batterys; }
		}

		private static void DefaultSetupConfig()
		{
			SetupConf = new SetupConfig();
		}

		/// <summary>
		/// Deserializes the setup config; any failure is rethrown after the stream is closed, so a
		/// malformed file stops Initialize before the user and model settings are read.
		/// </summary>
		private static void ReadSetupConfig()
		{
			FileStream fs = null;
			try {
				XmlSerializer serializer = new XmlSerializer(typeof(SetupConfig));
				fs = new FileStream(SetupConfigFileName, FileMode.Open, FileAccess.Read);
				SetupConf = (SetupConfig)serializer.Deserialize(fs);
			}
			catch(Exception ex) {
				throw ex;
			}
			finally {
				if(fs != null) { fs.Close(); }
			}
		}

		private static void DefaultUserSetting()
		{
			UserSetting = new BmsAppSetting();
		}

		private static void ReadUserSetting()
		{
			FileStream fs = null;
			try {
				XmlSerializer serializer = new XmlSerializer(typeof(BmsAppSetting));
				fs = new FileStream(UserSettingFileName, FileMode.Open);
				UserSetting = (BmsAppSetting)serializer.Deserialize(fs);
			}
			catch(Exception ex) {
				throw ex;
			}
			finally {
				if(fs != null) { fs.Close(); }
			}
		}

		/// <summary>
		/// Writes the user settings with FileMode.Create, which truncates any existing file;
		/// ValidateUserSetting and Initialize reach it through the public SaveUserSetting.
		/// </summary>
		private static void saveUserSetting()
		{
			FileStream fs = null;
			try {
				XmlSerializer serializer = new XmlSerializer(typeof(BmsAppSetting));
				fs = new FileStream(UserSettingFileName, FileMode.Create);
				serializer.Serialize(fs, UserSetting);
			}
			catch(Exception ex) {
				throw ex;
			}
			finally {
				if(fs != null) { fs.Close(); }
			}
		}

		/// <summary>
		/// Calls Validate on four sections in turn; each has its own if, so all four run even after
		/// one fails, and the file is saved at most once when any of them returned false.
		/// </summary>
		private static void ValidateUserSetting()
		{
			bool Dirty = false;

			if(!UserSetting.VerCheck.Validate()) {
				Dirty = true;
			}
			if(!UserSetting.usbAdapter.Validate()) {
				Dirty = true;
			}
			if(!UserSetting.AutoUpdate.Validate()) {
				Dirty = true;
			}
			if(!UserSetting.Graph.Validate()) {
				Dirty = true;
			}

			if(Dirty) { SaveUserSetting(); }
		}

		/// <summary>
		/// Replaces ModelSetting with a new instance and fills its battery and adapter lists with
		/// built-in entries; the arguments are kept as written, and only the last adapter uses the
		/// longer constructor.
		/// </summary>
		private static void DefaultModelSetting()
		{
			ModelSetting = new ModelSettings();

			BatteryModel model;
			model = new BatteryModel(5, "E-7", 1);
			ModelSetting.Batterys.Add(model);
			model = new BatteryModel(4, "E-10", 1);
			ModelSetting.Batterys.Add(model);
			model = new BatteryModel(7, "ELITE", 2);
			ModelSetting.Batterys.Add(model);
			model = new BatteryModel(8, "E-HL9", 1);
			ModelSetting.Batterys.Add(model);
			model = new BatteryModel(11, "IPL-98", 1);
			ModelSetting.Batterys.Add(model);
			model = new BatteryModel(12, "IPL-150", 1);
			ModelSetting.Batterys.Add(model);
			model = new BatteryModel(13, "DUO-C98", 1);
			ModelSetting.Batterys.Add(model);
			model = new BatteryModel(14, "DUO-C198", 1);
			ModelSetting.Batterys.Add(model);
			model = new BatteryModel(15, "DUO-C150", 1);
			ModelSetting.Batterys.Add(model);
			model = new BatteryModel(18, "Imicro-98", 1);
			ModelSetting.Batterys.Add(model);
			model = new BatteryModel(19, "Imicro-150", 1);
			ModelSetting.Batterys.Add(model);
			model = new BatteryModel(32, "DUO-C98P", 1);
			ModelSetting.Batterys.Add(model);
			model = new BatteryModel(33, "DUO-C150P", 1);
			ModelSetting.Batterys.Add(model);
			model = new BatteryModel(34, "DUO-C198P", 1);
			ModelSetting.Batterys.Add(model);

			AdapterModel adp;
			adp = new AdapterModel(0x10, "VL-4Si");
			ModelSetting.Adapters.Add(adp);
			adp = new AdapterModel(0x11, "VAL-4Si");
			ModelSetting.Adapters.Add(adp);
			adp = new AdapterModel(0x12, "ESC-4i");
			ModelSetting.Adapters.Add(adp);
			adp = new AdapterModel(0x3A, "ESC-2i", "esc2i", 45, 10, 140, 110);
			ModelSetting.Adapters.Add(adp);
		}

		private static void ReadModelSetting()
		{
			FileStream fs = null;
			try {
				XmlSerializer serializer = new XmlSerializer(typeof(ModelSettings));
				fs = new FileStream(ModelSettingFileName, FileMode.Open);
				ModelSetting = (ModelSettings)serializer.Deserialize(fs);
			}
			catch(Exception ex) {
				throw ex;
			}
			finally {
				if(fs != null) { fs.Close(); }
			}
		}

		private static void SaveModelSetting()
		{
			FileStream fs = null;
			try {
				XmlSerializer serializer = new XmlSerializer(typeof(ModelSettings));
				fs = new FileStream(ModelSettingFileName, FileMode.Create);
				serializer.Serialize(fs, ModelSetting);
			}
			catch(Exception ex) {
				throw ex;
			}
			finally {
				if(fs != null) { fs.Close(); }
			}
		}

		private static AdapterSetting ReadAdpSetting(string file)
		{
			FileStream fs = null;
			try {
				XmlSerializer serializer = new XmlSerializer(typeof(AdapterSetting));
				fs = new FileStream(file, FileMode.Open);
				return (AdapterSetting)serializer.Deserialize(fs);
			}
			catch(Exception ex) {
				throw ex;
			}
			finally {
				if(fs != null) { fs.Close(); }
			}
		}

		private static void SaveAdpSettings(string file, AdapterSetting adps)
		{
			FileStream fs = null;
			try {
				XmlSerializer serializer = new XmlSerializer(typeof(AdapterSetting));
				fs = new FileStream(file, FileMode.Create);
				serializer.Serialize(fs, adps);
			}
			catch(Exception ex) {
				throw ex;
			}
			finally {
				if(fs != null) { fs.Close(); }
			}
		}

		/// <summary>
		/// Scans only the top level of the ChargerSetting folder for *.Setting.xml files. A file
		/// that cannot be read is logged and skipped, while the outer catch silently drops errors
		/// from the scan itself and keeps whatever was indexed so far.
		/// </summary>
		private static void ReadAdapterSettings()
		{
			try {
				var ss = Directory.GetFiles(AdaptersSettingPath, "*.Setting.xml", SearchOption.TopDirectoryOnly);
				foreach(var file in ss) {
					AdapterSetting adps = null;
					try {
						adps = ReadAdpSetting(file);
						// FileName must be set before the version write-back below, because
						// SaveAdapterSetting writes to this path.
						adps.FileName = file;
					}
					catch(Exception ex) {
						Trace.Log(string.Format("AdapterSetting Read Error:{0}", file), ex);
						continue;
					}
					if(adps != null) {
						// Older files are stamped as version 2 and written back before being
						// indexed, so the upgrade runs once per file; a file that cannot be
						// written back is logged and still indexed.
						if(adps.cVer != 2) {
							adps.cVer = 2;
							try {
								SaveAdapterSetting(adps);
								Trace.Log("Update", file + " V2");
							}
							catch(Exception ex) {
								Trace.Log(string.Format("AdapterSetting Write Error:{0}", file), ex);
							}
						}

						// Type 0 is indexed by model and serial and type 1 by host name; any other
						// type is read but not indexed. A later file with the same key replaces an
						// earlier one.
						if(adps.type == 0) {
							string key = string.Format("{0}.{1}", adps.ModelName, adps.Serial);
							usbAdapterSettings[key] = adps;
						}
						else if(adps.type == 1) {
							netAdapterSettings[adps.HostName] = adps;
						}
					}
				}
			}
			catch { }
		}

		/// <summary>
		/// Order matters: folders are created first, then the setup, user and model settings are
		/// read or defaulted. Host names are collected only after that, since they come from the
		/// loaded model settings, and the adapter scan needs AdaptersSettingPath.
		/// </summary>
		public static void Initialize(string ProductName)
		{
			string MyDocPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
			MyDocPath = MyDocPath + "\\" + ProductName;
			if(!Directory.Exists(MyDocPath)) {
				Directory.CreateDirectory(MyDocPath);
			}

			SetupConfigFileName = ProductName + ".exe." + SetupConfigName;
			UserSettingFileName = MyDocPath + "\\" + UserSettingName;
			ModelSettingFileName = MyDocPath + "\\" + ModelSettingName;

			AdaptersSettingPath = MyDocPath + "\\ChargerSetting";
			if(!Directory.Exists(AdaptersSettingPath)) {
				Directory.CreateDirectory(AdaptersSettingPath);
			}

			if(!File.Exists(SetupConfigFileName)) {
				DefaultSetupConfig();
			}
			else {
				ReadSetupConfig();
			}

			// A missing user file is written out straight away from defaults; an existing one with
			// any version other than 3, older or newer, is restamped as 3 and saved before
			// validation.
			if(!File.Exists(UserSettingFileName)) {
				DefaultUserSetting();
				SaveUserSetting();
			}
			else {
				ReadUserSetting();
				if(UserSetting.cVer != 3) {
					UserSetting.cVer = 3;
					SaveUserSetting();
					Trace.Log("Update", UserSettingFileName + " V3");
				}
				ValidateUserSetting();
			}

			if(!File.Exists(ModelSettingFileName)) {
				DefaultModelSetting();
				SaveModelSetting();
			}
			else {
				ReadModelSetting();
				// Model settings below version 3 are discarded whole and rebuilt from defaults, so
				// any edits in that file are lost; version 3 or higher is kept as read.
				if(ModelSetting.cVer < 3) {
					DefaultModelSetting();
					SaveModelSetting();
					Trace.Log("Update", ModelSettingFileName + " V3");
				}
			}

			// An adapter model adds its host name unless HostName is exactly the empty string.
			AdaptersHostnames = new List<string>();
			foreach(var adp in ModelSetting.Adapters) {
				if(adp.HostName != "") { AdaptersHostnames.Add(adp.HostName); }
			}

			// Both dictionaries are recreated here, so calling Initialize again drops earlier
			// entries before the folder is rescanned.
			usbAdapterSettings = new Dictionary<string, AdapterSetting>();
			netAdapterSettings = new Dictionary<string, AdapterSetting>();
			ReadAdapterSettings();
		}

		public static WindowSize WinSize
		{  // read only
			get { return UserSetting.WinSize; }
		}

		public static void SaveUserSetting()
		{
			saveUserSetting();
		}

		/// <summary>
		/// Returns the indexed USB setting, or creates, saves and indexes a new one. The file name
		/// reuses the model.serial key, so model M and serial 1 give key M.1 and file
		/// ChargerSetting\M.1.Setting.xml, which ReadAdapterSettings finds again on the next start.
		/// </summary>
		public static AdapterSetting AttachAdapterSetting(string model, string serial)
		{
			AdapterSetting adps = null;
			string key = string.Format("{0}.{1}", model, serial);
			if(usbAdapterSettings.ContainsKey(key)) { adps = usbAdapterSettings[key]; }
			if(adps == null) {
				adps = new AdapterSetting(model, serial);
				string file = string.Format("{0}\\{1}.Setting.xml", AdaptersSettingPath, key);
				adps.FileName = file;
				SaveAdpSettings(file, adps);
				usbAdapterSettings[key] = adps;
			}
			return adps;
		}

		public static int NetAdapterSettingsCount()
		{
			return netAdapterSettings.Count;
		}

		public static AdapterSetting[] NetAdapterSettings()
		{
			return netAdapterSettings.Values.ToArray();
		}

		/// <summary>
		/// Lookup only: returns null for an unknown host name and never creates a file.
		/// </summary>
		public static AdapterSetting AttachAdapterSetting(string hname)
		{
			AdapterSetting adps = null;
			if(netAdapterSettings.ContainsKey(hname)) { adps = netAdapterSettings[hname]; }
			return adps;
		}

		/// <summary>
		/// Indexed by host name while the file is named by model and serial. An existing entry is
		/// returned unchanged, so id and maxch only take effect when the entry is first created.
		/// </summary>
		public static AdapterSetting AttachAdapterSetting(string hname, string model, string serial, string id, ushort maxch)
		{
			AdapterSetting adps = null;
			if(netAdapterSettings.ContainsKey(hname)) { adps = netAdapterSettings[hname]; }
			if(adps == null) {
				adps = new AdapterSetting(hname, model, serial, maxch);
				adps.Id = id;
				string file = string.Format("{0}\\{1}.{2}.Setting.xml", AdaptersSettingPath, model, serial);
				adps.FileName = file;
				SaveAdpSettings(file, adps);
				netAdapterSettings[hname] = adps;
			}
			return adps;
		}

		public static void SaveAdapterSetting(AdapterSetting adps)
		{
			SaveAdpSettings(adps.FileName, adps);
		}

		/// <summary>
		/// Unknown host names are ignored. The file is deleted before the entry is removed, so if
		/// File.Delete throws, the entry stays indexed.
		/// </summary>
		public static void RemoveAdapterSetting(string hname)
		{
			if(netAdapterSettings.ContainsKey(hname)) {
				File.Delete(netAdapterSettings[hname].FileName);
				netAdapterSettings.Remove(hname);
			}
		}
	}         // internal static class BmsConfig
}
