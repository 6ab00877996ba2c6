namespace Plugin.device
{
    /// <summary>
    /// <para>DB-Medic Plugin Device Handler interface</para>
    /// </summary>
    public interface IPluginDeviceHandler
    {
        /// <summary>
        /// <para>Handle the device</para>
        /// <para>This function is called, after the plugin enrolled for the device id.</para>
        /// <para>The handler should return an IPluginDeviceHandlerResult, or throw an PluginDeviceHandlerResultCancelException in case of cancel, or an PluginDeviceHandlerResultOnlineUpdateException in case of online update.</para>
        /// </summary>
        /// <param name="launcher">Device management</param>
        /// <param name="device">Device info</param>
        /// <returns></returns>
        IPluginDeviceHandlerResult handleDevice(IPluginDeviceManager launcher, IPluginDevice device);
    }
}
