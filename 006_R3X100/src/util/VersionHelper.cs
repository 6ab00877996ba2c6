/*
 * Turns the fields of a VersionMessage into display and file-name strings, and orders version-like
 * strings. Serial numbers become eight upper-case hex digits, and versions and dates get fixed
 * formats. The version and date strings show placeholder texts when their fields hold 0xffff or
 * 0xff. DirectorySort and compareVersion both split on dots and compare the parts as integers, so
 * a non-numeric part makes Convert.ToInt32 throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using R3X_1_0_0.communication.messages;

namespace R3X_1_0_0.util
{
    public class VersionHelper
    {
        public static String getDeviceSerialString(VersionMessage version)
        {
            // Zero-padded to eight digits, e.g. 0x1A2B3C gives "001A2B3C".
            return version.serialnumber.ToString("X08");
        }

        public static String getDeviceSerialStringDisplay(VersionMessage version)
        {
            // Spaces are inserted from the right, so each earlier insert position still counts
            // from the unchanged start: "001A2B3C" becomes "00 1A 2B 3C".
            return version.serialnumber.ToString("X08").Insert(6, " ").Insert(4, " ").Insert(2, " ");
        }

        public static String getDeviceFirmwareFileString(VersionMessage version)
        {
            return "firmware.upd";
        }

        public static String getDeviceIDString(VersionMessage version)
        {
            return "";
        }

        public static String getDeviceNameString(VersionMessage version)
        {
            return "R3X";
        }

        public static String getHardwareVersionString(VersionMessage version)
        {
            return version.hardware_major.ToString() + "." + version.hardware_minor.ToString();
        }

        public static String getBootloaderVersionString(VersionMessage version)
        {
            return version.bootloader_major.ToString() + "." + version.bootloader_minor.ToString();
        }

        public static String getSoftwareVersionString(VersionMessage version)
        {
            string result = "";
            // All three parts at 0xffff give "empty"; only the patch at 0xffff gives "Testing
            // 1.2"; otherwise the result reads "1.2.3".
            if (version.major == 0xffff && version.minor == 0xffff && version.patch == 0xffff)
            {
                result = "empty";
            }
            else
            {
                if (version.patch == 0xffff)
                {
                    result = "Testing " + version.major.ToString() + "." + version.minor.ToString();
                }
                else
                {
                    result = version.major.ToString() + "." + version.minor.ToString() + "." + version.patch.ToString();
                }
            }
            return result;
        }

        public static String getSoftwareDateString(VersionMessage version)
        {
            // "-" is returned only when every field checked here holds its maximum value.
            // Otherwise the text reads day.month.year, hour:minute, with two-digit parts and a
            // four-digit year.
            if (version.timestamp_year == 0xffff &&
                    version.timestamp_month == 0xff &&
                    version.timestamp_minute == 0xff &&
                    version.timestamp_hour == 0xff &&
                    version.timestamp_day == 0xff
                    )
            {
                return "-";
            }

            return version.timestamp_day.ToString("D2") + "." +
                version.timestamp_month.ToString("D2") + "." +
                version.timestamp_year.ToString("D4") + ", " +
                version.timestamp_hour.ToString("D2") + ":" +
                version.timestamp_minute.ToString("D2");
        }

        public static String getSoftwareTimestampString(VersionMessage version)
        {
            // For values within their widths, the fixed widths in order of significance make these
            // strings sort as text in time order. No unset check is made, so an all-maximum
            // message yields "65535255255255255".
            return version.timestamp_year.ToString("D4") +
                version.timestamp_month.ToString("D2") +
                version.timestamp_day.ToString("D2") +
                version.timestamp_hour.ToString("D2") +
                version.timestamp_minute.ToString("D2");
        }

        public class DirectorySort : IComparer<string>
        {
            public int Compare(string x, string y)
            {
                // Only the name after the last backslash is compared.
                x = x.Substring(x.LastIndexOf("\\") + 1);
                y = y.Substring(y.LastIndexOf("\\") + 1);

                var vx = x.Split('.');
                var vy = y.Split('.');

                // Names with more dot-separated parts sort first. With equal counts, y is compared
                // against x, so higher numbers come first: "1.10" sorts before "1.9" because 10 >
                // 9.
                if (vx.Count() != vy.Count()) return vy.Count().CompareTo(vx.Count());

                if (vx.Count() == 0) return y.CompareTo(x);

                for (int i = 0; i < vx.Count(); i++)
                {
                    var c = Convert.ToInt32(vy[i]).CompareTo(Convert.ToInt32(vx[i]));
                    if (c != 0) return c;
                }

                return 0;
            }
        } // DirectorySort

        public static int compareVersion(string v1, string v2)
        {
            // Parts missing from the shorter string count as 0, so "1.2" equals "1.2.0". Parts
            // compare as numbers, so "1.10" against "1.9" returns 1. Identical strings return 0
            // before any parsing.
            if (v1 == v2) return 0;

            var v1v = v1.Split('.');
            var v2v = v2.Split('.');

            for (int i = 0; i < Math.Max(v1v.Length, v2v.Length); i++)
            {
                var i1 = i < v1v.Length ? Convert.ToInt32(v1v[i]) : 0;
                var i2 = i < v2v.Length ? Convert.ToInt32(v2v[i]) : 0;
                if (i1 > i2) return 1;
                else
                if (i1 < i2) return -1;
            }

            return 0;
        }

    }
}
