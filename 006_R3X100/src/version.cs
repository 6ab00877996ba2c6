/*
 * Holds changelog texts, a build timestamp and the major, minor and patch numbers; DeviceInterface
 * compares the numbers with the device's reported version and uses them in the device name and
 * resource folder path.
 */
using System;

namespace R3X_1_0_0
{
    public class Version
    {

        public static string CHANGELOG_DEUTSCH = "Erste Version";
        public static string CHANGELOG_ENGLISH = "Initial version";

        public static int VERSION_INFO_TIMESTAMP_YEAR = 2026;
        public static int VERSION_INFO_TIMESTAMP_MONTH = 7;
        public static int VERSION_INFO_TIMESTAMP_DAY = 9;
        public static int VERSION_INFO_TIMESTAMP_HOUR = 9;
        public static int VERSION_INFO_TIMESTAMP_MINUTE = 33;

        public static int VERSION_INFO_SOFTWARE_MAJOR = 1;
        public static int VERSION_INFO_SOFTWARE_MINOR = 0;
        public static int VERSION_INFO_SOFTWARE_PATCH = 0;
    }
}
