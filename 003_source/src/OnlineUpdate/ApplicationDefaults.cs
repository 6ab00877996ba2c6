/*
 * Holds fixed settings for the updater: a version number, a registry key path, three server
 * addresses for updates, synchronization and a full-installer download, the names of the ini,
 * state, selection and log files it uses, and two locale names.
 */
namespace OnlineUpdate
{
    public class ApplicationDefaults
    {
        public const int UPDATER_VERSION = 5;
        /// <summary>
        /// Registry subkey path; each doubled backslash is a C# escape for one separator.
        /// </summary>
        public const string REGISTRY_PATH = "SOFTWARE\\VALLATEC-TECH\\Device Manager";
        public const string UPDATE_URL = "https://devicemanager.vallatec-tech.example/update/";
        public const string SYNCHRONIZE_URL = "https://devicemanager.vallatec-tech.example/synchronize/";
        public const string DOWNLOAD_NEW_SOFTWARE_URL = "https://devicemanager.vallatec-tech.example/download/Device%20Manager.exe";
        public const string ONLINEUPDATE_INIFILE = "OnlineUpdate.ini";
        public const string PACKAGE_INIFILE = "Packages.ini";
        /// <summary>
        /// The asterisk makes this a file-name pattern rather than a single name, matching names
        /// such as Packages.extra.ini.
        /// </summary>
        public const string PACKAGE_ADDITIONAL_INIFILE = "Packages.*.ini";
        public const string PACKAGE_STATEFILE = "Packages.state";
        public const string PACKAGE_SELECTIONFILE = "Packages.selection";
        public const string PACKAGE_LOGFILE = "Packages.log";
        public const string LOCALE_DEUTSCH = "deutsch";
        public const string LOCALE_ENGLISH = "english";

    }
}
