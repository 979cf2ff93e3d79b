/*
 * Defines the stages of a charge and discharge cycle, and a version value that holds a major
 * number, a minor number and an optional suffix. The version is read from the entry assembly or
 * passed in, and is shown as a comparable integer or as display text.
 */
using System;
using System.Reflection;
using System.Resources;

namespace BMS_B7
{
    public enum _VmcStat
    {
        None,
        Wait,       // 待機
        Charge,     // 充電中
        Discharge,  // 放電中
        ChargeLast, // 最執充電中
        Complite    // 充電完了
    }

    public class BmsAppVersion
    {
        private int Major;
        private int Minor;
        private string Suffix;

        public BmsAppVersion(string suffix = "")
        {
            var ver = Assembly.GetEntryAssembly().GetName().Version;

            Major = ver.Major;
            Minor = ver.Minor;
            Suffix = suffix;
        }

        public BmsAppVersion(int major, int minor, string suffix = "")
        {
            Major = major;

            // Capping minor at 99 keeps VerValue's two low digits free for it.
            if (minor > 99)
                Minor = 99;
            else
                Minor = minor;
            Suffix = suffix;
        }

        public int VerValue
        {
            // For example, version 2.13 gives 213.
            get { return Major * 100 + Minor; }
        }

        public string VerStr(string prefix)
        {
            // With prefix "Ver", major 1, minor 5 and suffix "beta", this returns "Ver1.5 beta".
            if (0 < Suffix.Length)
                return string.Format("{0}{1}.{2} {3}", prefix, Major, Minor, Suffix);
            else
                return string.Format("{0}{1}.{2}", prefix, Major, Minor);
        }
    }
}
