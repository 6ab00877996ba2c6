using System;

namespace Plugin.tool
{
    /// <summary>
    /// <para>DB-Medic Plugin Tool Result interface</para>
    /// </summary>
    public interface IPluginToolResult
    {
        /// <summary>
        /// <para>Show the plugin gui</para>
        /// </summary>
        /// <returns>Plugin Gui</returns>
        System.Windows.Controls.UserControl getWindow();

        /// <summary>
        /// <para>Get plugin name is shown on winow</para>
        /// </summary>
        /// <returns>Plugin Name</returns>
        string getName();

        /// <summary>
        /// <para>Called if the plugin is not necessary</para>
        /// <para>means most time the connection has been closed.</para>
        /// </summary>
        event EventHandler Finished;
    }
}
