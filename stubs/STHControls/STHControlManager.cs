// Stand-in for the vendor's control library (STHControls / VALLATECControls / STHControlsR3XDISPATCHER), which is not in
// the repository: the library's global settings, shared by the host and the plug-ins.
using System.Windows;

namespace STHControls
{
    public static class STHControlManager
    {
        private static string language = "en";

        /// <summary>Merged by the library's dialogs, so the strings the host and the plug-ins add here reach them.</summary>
        public static ResourceDictionary RESOURCES { get; } = new ResourceDictionary();

        /// <summary>The scale of the library's dialogs (1.0 = 100 %).</summary>
        public static double SCALE { get; set; } = 1.0d;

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
