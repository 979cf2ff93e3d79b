/*
 * Data holders for product identity and for the battery history records that UsbAdapters fills,
 * with helpers that format them for display. Dates are stored as a packed 16-bit value decoded
 * against a shared year base, and temperatures as a byte in half-degree steps.
 */
using System;
using System.Collections.Generic;

namespace BMS_B7
{
    public class ProductInfo
    {
        public ushort Pid;
        public byte[] Serial = new byte[4];
        public String ModelName;
        public String SerialString;
        public byte VersionH;
        public byte VersionL;

        public ProductInfo()
        {
            Pid = 0;
            ModelName = "";
            Serial = new byte[4];
            SerialString = "";
            VersionH = 0;
            VersionL = 0;
        }
        /// <summary>
        /// Looks up the configured model name by product id and gives "----" when no entry matches.
        /// </summary>
        string BatteryModelStr(List<BatteryModel> ModelConf)
        {
            string str = "----";
            foreach (BatteryModel item in ModelConf) {
                if (item.ProductID == Pid) {
                    str = item.ModelName;
                    break;
                }
            }
            return str;
        }

        /// <summary>
        /// A non-empty ModelName takes precedence, with names starting "BH2" mapped to one fixed
        /// label. Otherwise the configured name is used; if none matches and a prefix is given, the
        /// result is the prefix and Pid in parentheses, so prefix "P" with Pid 12 gives "(P12)".
        /// </summary>
        public string BatteryModelStr(List<BatteryModel> ModelConf, string prefix)
        {
            if (ModelName != "") {
                if (ModelName.StartsWith("BH2")) {
                    return "ELITE";
                }
                return ModelName;
            }

            string str = BatteryModelStr(ModelConf);
            if (str == "----" && prefix != null) {
                str = String.Format("({0}{1})", prefix, Pid);
            }
            return str;
        }

        /// <summary>
        /// A stored SerialString takes precedence. Otherwise a printable first byte is shown as its
        /// character, because a format specifier on a char is ignored, followed by three hex bytes:
        /// 41 01 ab 0c gives "A01ab0c". A non-printable first byte is replaced by a leading space,
        /// giving " 01ab0c".
        /// </summary>
        public string SerialStr()
        {
            if (SerialString != "") {
                return SerialString;
            }

            string str;
            if (Serial[0] >= 0x20 && Serial[0] <= 0x7e) {
                str = String.Format("{0:x2}{1:x2}{2:x2}{3:x2}", Convert.ToChar(Serial[0]), Serial[1], Serial[2], Serial[3]);
            }
            else {
                str = String.Format(" {0:x2}{1:x2}{2:x2}", Serial[1], Serial[2], Serial[3]);
            }
            return str;
        }

        public string VersionStr()
        {
            return string.Format("{0}.{1}", VersionH, VersionL);
        }
    }

    public class ValnorixDate
    {
        /// <summary>
        /// Shared by every ValnorixDate, so changing it shifts the year of all decoded dates.
        /// </summary>
        static public int yBase;
        public ushort date;

        public ValnorixDate() { }
        /// <summary>
        /// Bits 15 to 9 hold the year offset from yBase, bits 8 to 5 the month, and bits 4 to 0 the
        /// day, so 6767 decodes to offset 13, month 3, day 15. Zero, or an impossible date such as
        /// month 0, yields "----".
        /// </summary>
        public String Str()
        {
            string dateStr = "----";
            try {
                if (date != 0) {
                    int year = (date >> 9) + yBase;
                    int month = (date % 512) / 32;
                    int day = (date % 512) % 32;
                    System.DateTime dt = new DateTime(year, month, day);
                    dateStr = dt.ToShortDateString();
                }
            }
            catch {
                dateStr = "----";
            }
            return dateStr;
        }
    }

    public class ValnorixTemp
    {
        public byte temp;

        public ValnorixTemp()
        {
            temp = 0;
        }
        public String cStr()
        {
            // The byte counts half degrees upward from -20, so 90 gives 25.0, and the full range 0
            // to 255 covers -20.0 to 107.5.
            double t = temp * 0.5 - 20.0;
            return String.Format("{0:0.0}", t);
        }
        public String fStr()
        {
            double t = temp * 0.5 - 20.0;
            // Converts the same Celsius value to Fahrenheit, so 90 gives 77.0.
            double f = (1.8 * t + 32.0);
            return String.Format("{0:0.0}", f);
        }
    }

    /// <summary>
    /// This record type and the ones below start with zeroed values and new date and temperature
    /// objects, so those fields are never null before a read fills them.
    /// </summary>
    public class DisRecInfo
    {
        public ValnorixDate idate;
        public byte load;
        public byte time;
        public ValnorixTemp itemp;

        public DisRecInfo()
        {
            idate = new ValnorixDate();
            load = 0;
            time = 0;
            itemp = new ValnorixTemp();
        }
    }
    public class ChgRecInfo
    {
        public ValnorixDate idate;
        public byte cur;
        public byte time;
        public ValnorixTemp itemp;

        public ChgRecInfo()
        {
            idate = new ValnorixDate();
            cur = 0;
            time = 0;
            itemp = new ValnorixTemp();
        }
    }
    public class MinVolCntInfo
    {
        public ValnorixDate idate;
        public byte count;

        public MinVolCntInfo()
        {
            idate = new ValnorixDate();
            count = 0;
        }
    }
    public class MinVolInfo
    {
        public ValnorixDate idate;
        public byte vol;

        public MinVolInfo()
        {
            idate = new ValnorixDate();
            vol = 0;
        }
    }
    public class HiLoadRecInfo
    {
        public ValnorixDate idate;
        public byte vol;
        public byte cur;
        public ValnorixTemp itemp;

        public HiLoadRecInfo()
        {
            idate = new ValnorixDate();
            vol = 0;
            cur = 0;
            itemp = new ValnorixTemp();
        }
    }
    public class TempInfo
    {
        public ValnorixDate idate;
        public ValnorixTemp itemp;

        public TempInfo()
        {
            idate = new ValnorixDate();
            itemp = new ValnorixTemp();
        }
    }
}
