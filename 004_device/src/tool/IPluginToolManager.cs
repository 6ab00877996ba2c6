using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Plugin.tool
{
    /// <summary>
    /// <para>DB-Medic Plugin Tool manager interface</para>
    /// </summary>
    public interface IPluginToolManager
    {
        /// <summary>
        /// <para>Add a Menu item for the plugin</para>
        /// <para>Call this function at the registerTool function</para>
        /// </summary>
        /// <param name="key">Menu key</param>
        /// <param name="text">Menu text</param>
        void addToolMenuItem(string key, string text);

        /// <summary>
        /// <para>Remove a Menu item of the plugin</para>
        /// <para>Use this function, if the menu item no longer has any function.</para>
        /// </summary>
        /// <param name="key">Menu key</param>
        void removeToolMenuItem(string key);

        /// <summary>
        /// <para>Add a Menu item for the plugin</para>
        /// <para>The item will be visible in the main menu</para>
        /// </summary>
        /// <param name="key">Menu key</param>
        /// <param name="text">Menu text</param>
        void addMainMenuItem(string key, string text);

        /// <summary>
        /// <para>Remove a Menu item of the plugin</para>
        /// <para>Use this function, if the menu item no longer has any function.</para>
        /// </summary>
        /// <param name="key">Menu key</param>
        void removeMainMenuItem(string key);

        /// <summary>
        /// <para>GUI window of plugin to show</para>
        /// </summary>
        /// <param name="page">Plugin GUI Window</param>
        /// <param name="title">Plugin Title</param>
        void showPage(UserControl page, string title = "");

        /// <summary>
        /// <para>Get plugin data from db-medic</para>
        /// </summary>
        /// <returns>PluginData</returns>
        Dictionary<string, string> getData();

        /// <summary>
        /// <para>Set plugin data</para>
        /// <para>Data indicates result of the plugin result or some configuration</para>
        /// </summary>
        /// <param name="key">Data key</param>
        /// <param name="value">Data value</param>
        void setData(string key, string value);

        /// <summary>
        /// <para>Called when main menu has selection</para>
        /// </summary>
        event EventHandler<PluginMenuEventArgs> MainMenuSelection;

        /// <summary>
        /// <para>Prevent plugin to close and show note to user</para>
        /// </summary>
        /// <param name="hint">Hint</param>
        void preventClose(string hint);

        /// <summary>
        /// <para>Plugin close should be asked to user</para>
        /// </summary>
        /// <param name="question">Question</param>
        void queryClose(string question);

        /// <summary>
        /// <para>Plugin can be closed without prevention</para>
        /// </summary>
        void allowClose();

        /// <summary>
        /// <para>Get main window</para>
        /// <para>This can be used to add an external menu for the plugin</para>
        /// </summary>
        /// <returns>Main Window</returns>
        Window getMainWindow();
    }
}
