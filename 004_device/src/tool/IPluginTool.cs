namespace Plugin.tool
{
    /// <summary>
    /// <para>DB-Medic Plugin Tool interface</para>
    /// </summary>
    public interface IPluginTool
    {
        /// <summary>
        /// <para>Call to register tool</para>
        /// <para>Add a menu item to 'Launcher' with addToolMenuItem</para>
        /// </summary>
        /// <param name="launcher">Tool Manager</param>
        void registerTool(IPluginToolManager launcher);

        /// <summary>
        /// <para>Handle tool</para>
        /// <para>This function is called, if the registered menu item has been selected.</para>
        /// </summary>
        /// <param name="menukey">Registered menu key</param>
        /// <returns></returns>
        IPluginToolResult handle(string menukey);
    }
}
