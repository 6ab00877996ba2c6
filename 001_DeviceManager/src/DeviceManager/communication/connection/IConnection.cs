using Plugin.device;

namespace DeviceManager.communication.connection {
    public interface IConnection : IDeviceCommunication {
        void setSingleWire(bool singleWire);
        int bytesSend { get; }
        int bytesReceived { get; }
        int getBaseReadTimeOut();

        void fireRequestClose();
    }
}
