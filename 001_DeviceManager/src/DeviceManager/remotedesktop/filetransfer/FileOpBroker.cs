using System.Collections.Concurrent;
using STH_TransportServer;

namespace DeviceManager.remotedesktop.filetransfer
{
}
