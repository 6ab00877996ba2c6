/*
 * Turns a BootloaderVersionMessage into display strings for the serial number, hardware,
 * bootloader and software versions and build time, and compares dotted version strings. Several
 * methods ignore their argument and return fixed values: the file names, page size, device name
 * and empty IDs.
 */
using R3X_Dispatcher.communication.messages;
using System;

namespace R3X_Dispatcher.util
{
    public class VersionHelper
    {
        public static string getDeviceSerialString(BootloaderVersionMessage version)
        {
            // Eight uppercase hex digits, zero-padded, so 255 gives "000000FF".
            return version.serialnumber.ToString("X08");
        }

        public static string getDeviceFirmwareFileString(BootloaderVersionMessage version)
        {
            return "firmware.upd";
        }

        public static string getDeviceFirmwareUncryptedFileString(BootloaderVersionMessage version)
        {
            return "firmware.hex";
        }

        public static int getDeviceFirmwarePageSize(BootloaderVersionMessage version)
        {
            // Same value as FirmwareUpdater.PAGESIZE, but the two are not linked in code.
            return 1024;
        }

        public static string getDeviceBaseIDString(BootloaderVersionMessage version)
        {
            return "";
        }

        public static string getDeviceIDString(BootloaderVersionMessage version)
        {
            return "";
        }

        public static string getDeviceNameString(BootloaderVersionMessage version)
        {
            return "R3X";
        }

        public static string getHardwareVersionString(BootloaderVersionMessage version)
        {
            return version.hardware_major.ToString() + "." + version.hardware_minor.ToString();
        }

        public static string getBootloaderVersionString(BootloaderVersionMessage version)
        {
            return version.bootloader_major.ToString() + "." + version.bootloader_minor.ToString();
        }

        public static string getSoftwareVersionString(BootloaderVersionMessage version)
        {
            string ret = "";
            // Shown as "-" when all three parts are 0xFFFF, or when all parts and the year, month,
            // day, hour and minute are all 0. Otherwise a patch of 0xFFFF gives "Testing
            // major.minor", so major 2 and minor 5 give "Testing 2.5", and any other value gives
            // "2.5.1" style.
            if((version.major == 0xFFFF) && (version.minor == 0xFFFF) && (version.patch == 0xFFFF))
            {
                ret = "-";
            } else if ((version.major == 0x00) && (version.minor == 0x00) && (version.patch == 0x00) &&
                (version.timestamp_year == 0x00) && (version.timestamp_month == 0x00) && (version.timestamp_day == 0x00) && (version.timestamp_hour == 0x00) && (version.timestamp_minute == 0x00))
            {
                ret = "-";
            }
            else if (version.patch == 0xFFFF)
            {
                ret = "Testing " + version.major.ToString() + "." + version.minor.ToString();
            } else
            {
                ret = version.major.ToString() + "." + version.minor.ToString() + "." + version.patch.ToString();
            }

            return ret;
        }

        public static string getSoftwareDateString(BootloaderVersionMessage version)
        {
            string ret = "";
            // Shown as "-" only when the year is 0xFFFF and the month, day, hour and minute are
            // each 0xFF. Otherwise the result is day.month.year, then a comma and hour:minute,
            // with two-digit fields and an at least four-digit year.
            if((version.timestamp_year == 0xFFFF) && (version.timestamp_month == 0xFF) && (version.timestamp_minute == 0xFF) && (version.timestamp_hour == 0xFF) && (version.timestamp_day == 0xFF))
            {
                ret = "-";
            } else
            {
                ret = version.timestamp_day.ToString("D2") + "." + version.timestamp_month.ToString("D2") + "." + version.timestamp_year.ToString("D4") + ", " + version.timestamp_hour.ToString("D2") + ":" + version.timestamp_minute.ToString("D2");
            }
            
            return ret;
        }

        public static string getSoftwareTimestampString(BootloaderVersionMessage version)
        {
            // Digits only, most significant first (YYYYMMDDHHMM), so stamps with four-digit years
            // sort as strings in time order.
            return version.timestamp_year.ToString("D4") + version.timestamp_month.ToString("D2") + version.timestamp_day.ToString("D2") + version.timestamp_hour.ToString("D2") + version.timestamp_minute.ToString("D2");
        }

        /// <summary>
        /// Returns 1, -1 or 0 by comparing numeric parts from left to right. A missing part counts
        /// as 0, so "1.2" equals "1.2.0", and "1.10" ranks above "1.9". A non-numeric part, such as
        /// the first part of "Testing 2.5", makes Convert.ToInt32 throw FormatException.
        /// </summary>
        public static int compareVersion(string v1, string v2)
        {
            if(v1 == v2)
            {
                return 0;
            }
            string[] v1S = v1.Split('.');
            string[] v2S = v2.Split('.');
            for (int i = 0; i < Math.Max(v1S.Length, v2S.Length); i++)
            {
                
                int v1i = i < v1S.Length ? System.Convert.ToInt32(v1S[i]) : 0;
                int v2i = i < v2S.Length ? System.Convert.ToInt32(v2S[i]) : 0;
                
                if (v1i > v2i)
                {
                    return 1;
                }
                else if(v1i < v2i)
                {
                    return -1;
                }
            }
            return 0;
            
        }
    }
}
