/*
 * Event data carrying one settable string key to MainMenuSelection handlers.
 */
using System;

namespace Plugin
{
    [Serializable]
    public class PluginMenuEventArgs : System.EventArgs
    {
        public string selectedKey { get; set; }

        public PluginMenuEventArgs()
        {
        }
    }
}
