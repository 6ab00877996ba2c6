namespace R3X_Dispatcher.communication.messages
{
    /// <summary>
    /// Message ids of the R3X bootloader, as the bootloader message classes define them.
    /// </summary>
    public enum BootloaderMessage
    {
        GETDEVICEMODE = 0,
        GETVERSION = 1,
        START_APPLICATION = 2,
        WRITEFLASH = 3,
        ERASEFLASH = 4,
        GETFUSESLOCKBITS = 5,
        SETFLASHSIGN = 6,
        ERROR = 9,
        RESTART = 0x12,
        SHOW_INFO = 100,
        FILESYSTEM = 0xF0
    }
}
