// Stand-in for the vendor's control library (STHControls / VALLATECControls / STHControlsR3XDISPATCHER /
// STHControlsR3X_1_0_0), which is not in the repository: the library's global settings, shared by the host and the plug-ins.
using System.Windows;

namespace STHControls
{
    /// <summary>Whether the data components (STHControls.control) follow their provider's changes.</summary>
    public enum AutoUpdate { DISABLED, ENABLED }

    public static class STHControlManager
    {
        private static string language = "en";

        /// <summary>Merged by the library's dialogs, so the strings the host and the plug-ins add here reach them.</summary>
        public static ResourceDictionary RESOURCES { get; } = new ResourceDictionary();

        /// <summary>The scale of the library's dialogs (1.0 = 100 %).</summary>
        public static double SCALE { get; set; } = 1.0d;

        /// <summary>ENABLED: a data component shows each new value its provider reports (ValueChange).</summary>
        public static AutoUpdate DATACOMPONENT_AUTOUPDATE { get; set; } = AutoUpdate.DISABLED;

        /// <summary>True: a data component whose provider names the allowed values offers them in a combo box.</summary>
        public static bool DATACOMPONENT_COMBOBOX_AUTOFILL { get; set; }

        /// <summary>Sets the language of the library's dialogs ("de" or "en") and merges further resources into RESOURCES.</summary>
        public static void init(string lang, ResourceDictionary resources = null)
        {
            language = lang;
            if (resources != null && !RESOURCES.MergedDictionaries.Contains(resources))
            {
                RESOURCES.MergedDictionaries.Add(resources);
            }
        }

        /// <summary>The text in the language set by init.</summary>
        internal static string translate(string english, string german)
        {
            return language == "de" ? german : english;
        }
    }
}
