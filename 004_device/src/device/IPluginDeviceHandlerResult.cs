using System;

namespace Plugin.device
{
    /// <summary>
    /// <para>DB-Medic Plugin Device Handler Result interface</para>
    /// </summary>
    public interface IPluginDeviceHandlerResult
    {
        /// <summary>
        /// <para>Show the plugin gui</para>
        /// <para>This function will be called as last step, in case of sucess.</para>
        /// <para>Please beware: You have to remove all surveilance of your device (like timers and watchthreads)</para>
        /// </summary>
        /// <returns>Plugin Gui</returns>
        System.Windows.Controls.UserControl getWindow();

        /// <summary>
        /// <para>Get device name is called after switching the window</para>
        /// <para>You have to know the device name once getWindow is called.</para>
        /// </summary>
        /// <returns>Device Name</returns>
        string getDeviceName();

        /// <summary>
        /// <para>Should the main menu items be visible by default for this plugin?</para>
        /// <para>This function will be called as last step, in case of sucess.</para>
        /// <para>If false, the function addMainMenuItem in IPluginDeviceManager should be used by the plugin to change this behaviour.</para>
        /// </summary>
        /// <returns>Should the main menu items be visible by default</returns>
        bool showMainMenuItems();

        /// <summary>
        /// <para>Called if the plugin is no longer necessary</para>
        /// <para>This means most time the connection has been closed.</para>
        /// </summary>
        event EventHandler Finished;
    }
}
