/*
 * Holds the XML-serialized settings for known adapter and battery models, per-adapter channel
 * setups and the language choice. ModelSettings is a catalog of AdapterModel and BatteryModel
 * entries matched by ProductID, and BatteryModel.nCells is read back by
 * ValnorixDigitalInfo.nPackConf. AdapterSetting builds a fixed four-entry channel list and, in its
 * host-name constructor, fills default discharge values for the first channels. Each class
 * deriving from SettingBase stamps its own cVer in its constructor.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BMS_B7
{
    /// <summary>
    /// Catalog version 3; both lists start empty rather than null, so lookups such as nPackConf can
    /// iterate them straight away.
    /// </summary>
    public class ModelSettings : SettingBase
    {
        public List<AdapterModel> Adapters;
        public List<BatteryModel> Batterys;

        public ModelSettings()
        {
            cVer = 3;
            Adapters = new List<AdapterModel>();
            Batterys = new List<BatteryModel>();
        }
    }

    public class ModelSetting
    {
        public UInt16 ProductID;
        public string ModelName;

        public ModelSetting()
        {
            ProductID = 0;
            ModelName = "----";
        }
        /// <summary>
        /// The Byte pid is widened into the UInt16 ProductID, so this overload only accepts IDs 0
        /// to 255.
        /// </summary>
        public ModelSetting(Byte pid, string name)
        {
            ProductID = pid;
            ModelName = name;
        }
    }

    public class AdapterModel : ModelSetting
    {
        public UInt16 DisPowMax;	// デフォルト表示放電電力上限
        public UInt16 DisPowMin;	// デフォルト表示放電電力下限
        public UInt16 DisEndVolMax;	// デフォルト表示放電終止電圧上限
        public UInt16 DisEndVolMin;	// デフォルト表示放電終止電圧下限

        public string HostName;  // HostName(regex) @ mDNS

        public AdapterModel()
        {
            ProductID = 0;
            ModelName = "----";
            DisPowMax = 0;
            DisPowMin = 0;
            DisEndVolMax = 0;
            DisEndVolMin = 0;
            HostName = "";
        }
        /// <summary>
        /// The implicit base constructor runs first and sets ProductID and ModelName to 0 and
        /// "----"; both are then overwritten here.
        /// </summary>
        public AdapterModel(Byte pid, string name)
        {
            ProductID = pid;
            ModelName = name;
            DisPowMax = 0;
            DisPowMin = 0;
            DisEndVolMax = 0;
            DisEndVolMin = 0;
            HostName = "";
        }
        public AdapterModel(Byte pid, string name,string hname, UInt16 pmax, UInt16 pmin, UInt16 vmax, UInt16 vmin)
        {
            ProductID = pid;
            ModelName = name;
            DisPowMax = pmax;
            DisPowMin = pmin;
            DisEndVolMax = vmax;
            DisEndVolMin = vmin;
            HostName = hname;
        }
    }

    public class BatteryModel : ModelSetting
    {
        // 個数管理を追加、本体にはセル電圧をみて取れる項目がないため、
        public Int32 nCells;

        public BatteryModel()
        {
            ProductID = 0;
            ModelName = "----";
            nCells = 0;
        }
        /// <summary>
        /// cells is stored as given in nCells, and nPackConf returns it when this entry's ProductID
        /// matches a battery's Pid.
        /// </summary>
        public BatteryModel(Byte pid, string name, Int32 cells)
        {
            ProductID = pid;
            ModelName = name;
            nCells = cells;
        }
    }

    public class ChannelSetting
    {
        public string Id;
        public Byte DisPow;
        public Byte EndVol;

        public ChannelSetting()
        {
            Id = "";
            DisPow = 0;
            EndVol = 0;
        }
    }
    public class AdapterSetting : SettingBase
    {
        public int type;
        public string HostName;
        public string ipaddr;
        public string ModelName;
        public string Serial;
        public string Id;

        public List<ChannelSetting> channels;
        /// <summary>
        /// XmlIgnore keeps FileName out of the serialized file; every constructor resets it to
        /// empty, so it stays empty until a caller assigns it.
        /// </summary>
        [XmlIgnore]
        public string FileName;

        /// <summary>
        /// Unlike the other two constructors, this one leaves channels null.
        /// </summary>
        public AdapterSetting()
        {
            cVer = 2;
            type = 0;
            HostName = "";
            ipaddr = "";
            ModelName = "";
            Serial = "";
            Id = "";
            FileName = "";
        }
        /// <summary>
        /// Builds a type 0 setting with no host name and four blank channels, each with Id "",
        /// DisPow 0 and EndVol 0.
        /// </summary>
        public AdapterSetting(string model,string serial)
        {
            cVer = 2;
            type = 0;
            HostName = "";
            ipaddr = "";
            ModelName = model;
            Serial = serial;
            Id = "---";
            FileName = "";

            channels = new List<ChannelSetting>();
            ChannelSetting cs = new ChannelSetting();
            channels.Add(cs);
            cs = new ChannelSetting();
            channels.Add(cs);
            cs = new ChannelSetting();
            channels.Add(cs);
            cs = new ChannelSetting();
            channels.Add(cs);
        }
        /// <summary>
        /// Builds a type 1 setting for a named host. Four channels are created in every case, and
        /// maxch only decides how many of them receive defaults.
        /// </summary>
        public AdapterSetting(string hname, string model, string serial, UInt16 maxch)
        {
            cVer = 2;
            type = 1;
            HostName = hname;
            ipaddr = "";
            ModelName = model;
            Serial = serial;
            Id = "---";
            FileName = "";

            channels = new List<ChannelSetting>();
            ChannelSetting cs = new ChannelSetting();
            channels.Add(cs);
            cs = new ChannelSetting();
            channels.Add(cs);
            cs = new ChannelSetting();
            channels.Add(cs);
            cs = new ChannelSetting();
            channels.Add(cs);

            // Caps the loop at the four created entries. Example: maxch 2 gives channels with Id
            // "1" and "2", DisPow 35 and EndVol 120, while the third and fourth stay blank; maxch
            // 0 leaves all four blank.
            if (maxch > 4)
            {
                maxch = 4;
            }

            for (int i = 0; i < maxch; i++)
            {
                channels[i].Id = String.Format("{0}", i + 1);
                channels[i].DisPow = 35;
                channels[i].EndVol = 120;
            }
        }
    }
    /// <summary>
    /// Version 1 file holding only the language, which starts as "Auto".
    /// </summary>
    public class SetupConfig : SettingBase
    {
        public string Lang;
        public SetupConfig()
        {
            cVer = 1;
            Lang = "Auto";
        }
    }
}
