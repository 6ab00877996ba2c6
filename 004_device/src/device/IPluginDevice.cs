namespace Plugin.device
{
    /// <summary>
    /// <para>DB-Medic Plugin Device interface</para>
    /// </summary>
    public interface IPluginDevice
    {
        /// <summary>
        /// <para>Device name</para>
        /// </summary>
        string Name { get; }

        /// <summary>
        /// <para>Device connection</para>
        /// </summary>
        IDeviceCommunication Connection { get; }

        /// <summary>
        /// <para>Language</para>
        /// </summary>
        string Language { get; }
    }
}
