/*
 * Wraps an opened SerialPort as a device channel. Raw byte writes and reads go straight to the
 * port and are counted. Message-level calls are passed to a MessageCoder that is built over this
 * same object, so they also go through writeBytes and readByte. In single-wire mode each written
 * byte is expected back as an echo. writeBytes adds the number of bytes sent to singleWireCount,
 * and readByte discards that many incoming bytes before it returns real data. Info describes the
 * port type, name and single-wire setting.
 */
using System.Collections.Generic;
using System.IO.Ports;
using Plugin.communication;
using Plugin.device;

namespace DeviceRecovery {
  public class SerialConnection:IDeviceCommunication {
    SerialPort device;
    bool singleWire = false;
    /// <summary>
    /// This holds the echo bytes that are still waiting to be discarded. It is shared by the writer
    /// and the reader under lock(this).
    /// </summary>
    int singleWireCount = 0;
    Dictionary<string, string> deviceinfo = new Dictionary<string, string>();
    int dataBytesSend = 0;
    int dataBytesReceived = 0;
    MessageCoder messageCoder = null;

    public SerialConnection(SerialPort serialDevice, string name) {
      device = serialDevice;
      deviceinfo.Add("DEVICE_TYPE", "SERIAL");
      deviceinfo.Add("DEVICE_PORT", name);
      // Calling this here puts the DEVICE_SINGLEWIRE entry in Info from the start.
      setSingleWire(false);
      messageCoder = new MessageCoder(this);
    }

    #region IDeviceCommunication
    public int getBaseReadTimeOut() {
      return 0;
    }

    public event System.EventHandler RequestClose;

    public int ReadTimeout {
      get {
        if(device == null) {
          return 0;
        }
        return device.ReadTimeout;
      }
      set {
        if(device != null) {
          device.ReadTimeout = value;
        }
      }
    }

    public int WriteTimeout {
      get {
        if(device == null) {
          return 0;
        }
        return device.WriteTimeout;
      }
      set {
        if(device != null) {
          device.WriteTimeout = value;
        }
      }
    }

    public bool writeBytes(byte[] buffer) {
      if(singleWire) {
        lock(this) {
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
      if(singleWire) {
        lock(this) {
          // For example, after a 5-byte write the next readByte reads and drops 5 bytes, then
          // returns the 6th. The dropped bytes are not added to dataBytesReceived.
          while(singleWireCount > 0) {
            // ReadByte returns -1 at the end of the stream. A read timeout throws from SerialPort
            // instead.
            if(device.ReadByte() == -1) {
              throw new System.Exception("Error receiving data");
            }
            singleWireCount--;
          }
        }
      }

      int b = device.ReadByte();
      if(b == -1) {
        throw new System.Exception("Error receiving data");
      }
      dataBytesReceived += 1;
      return (byte)b;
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
      // Removing the key first keeps Add from throwing on a duplicate key. Remove does nothing if
      // the key is absent.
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

    public int bytesSend => dataBytesSend;

    public int bytesReceived => dataBytesReceived;

    public Dictionary<string, string> Info {
      get {
        return deviceinfo;
      }
    }
    #endregion
  }
}
