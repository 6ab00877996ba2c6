using System.Collections.Concurrent;
using STH_TransportServer;

namespace DeviceManager.remotedesktop.filetransfer
{
    internal enum BrokerOp
    {
        CreateFolder,
        Delete,
        Rename,
        UploadInit,
        UploadChunk,
        Shutdown,
    }
}
