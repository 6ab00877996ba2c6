using Plugin.communication;
using Plugin.device;
using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace DeviceManager.communication.connection {
    public class SerialConnection : IConnection, IDeviceCommunication {
        SerialPort device;
        protected Dictionary<String, String> deviceinfo = new Dictionary<string, string>();

        bool singleWire;
        int singleWireCount;
        private int dataBytesSend;
        private int dataBytesReceived;
        private Plugin.communication.MessageCoder messageCoder;

        public SerialConnection(SerialPort serialDevice, String name) {
            this.device = serialDevice;
            deviceinfo.Add("DEVICE_TYPE", "SERIAL");
            deviceinfo.Add("DEVICE_PORT", name);
            setSingleWire(false);
            messageCoder = new MessageCoder(this);
        }

        public int getBaseReadTimeOut () {
            return 0;
        }

        public int ReadTimeout { 
            get { return device != null ? device.ReadTimeout : 0; }
            set { if (device != null) device.ReadTimeout = value; }  
        }

        public int WriteTimeout { 
            get { return device != null ? device.WriteTimeout : 0; }
            set { if (device != null) device.WriteTimeout = value; }  
        }

        public bool writeBytes(byte[] buffer) {
            if (singleWire) {
                lock (this) {
                    singleWireCount += buffer.Length;
                }
            }
            dataBytesSend += buffer.Length;
            device.Write(buffer, 0, buffer.Length);
            return true;
        }

        public bool available() {
            return device.BytesToRead > 0;
        }

        public byte readByte() {
            if (singleWire) {
                lock (this) {
                    while (singleWireCount > 0) {
                        if (device.ReadByte() == -1)
                            throw new Exception("Error receiving data");
                        singleWireCount--;
                    }
                }
            }    
            int data = device.ReadByte();
            if (data == -1)
                throw new Exception("Error receiving data");
            dataBytesReceived++;
            return (byte)data;
        }

        public SerialPort SerialPort {
            get {
                return device;
            }
        }

        public void close() {
            device.Close();
        }


        public void setSingleWire(bool singleWire) {
            this.singleWire = singleWire;
            deviceinfo.Remove("DEVICE_SINGLEWIRE");
            deviceinfo.Add("DEVICE_SINGLEWIRE", singleWire ? "true" : "false");
        }

        public Message sendMessageAndReceive(byte messageID, byte[] data = null, bool retry = true) {
            return messageCoder.sendMessageAndReceive(messageID, data, retry);
        }
        public bool sendMessage(byte messageID, byte[] data = null) {
            return messageCoder.sendMessage(messageID, data);
        }
        public Message readMessage(bool retry = true) {
            return messageCoder.readMessage(retry);
        }

        public int bytesSend {
            get { return dataBytesSend; }
        }


        public int bytesReceived {
            get { return dataBytesReceived; }
        }

        public event EventHandler RequestClose;

        public void fireRequestClose() {
            RequestClose?.Invoke(this, EventArgs.Empty);
        }

        public Dictionary<string, string> Info {
            get { return deviceinfo; }
        }
    }
}
