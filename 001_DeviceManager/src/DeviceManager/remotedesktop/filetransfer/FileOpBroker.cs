using System.Collections.Concurrent;
using STHTransportServerControl;

namespace DeviceManager.remotedesktop.filetransfer
{
}
