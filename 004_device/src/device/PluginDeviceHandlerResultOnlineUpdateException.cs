/*
 * Carries no message or data; callers can only tell it apart by its type.
 */
using System;

namespace Plugin.device
{
    public class PluginDeviceHandlerResultOnlineUpdateException : Exception
    {
        public PluginDeviceHandlerResultOnlineUpdateException()
        {
        }
    }
}
