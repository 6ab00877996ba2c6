/*
 * Connects to a device over TCP and moves raw bytes, with message calls delegated to a
 * MessageCoder built over this connection. The constructor fills the Info dictionary, turns
 * single-wire mode off and connects, throwing if the connection does not come up within
 * CONNECT_TIMEOUT. In single-wire mode writeBytes counts every byte sent and readByte first
 * discards that many received bytes, so callers see only what follows them. close drops the
 * client, after which reads and writes throw and available reports false.
 */
using Plugin.communication;
using Plugin.device;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;

namespace DeviceManager.communication.connection {
    public class TCPConnection : IConnection, IDeviceCommunication {

        /// <summary>
        /// Upper bound on waiting for the TCP connect to finish.
        /// </summary>
        private const int CONNECT_TIMEOUT = 4000; // Milliseconds
        /// <summary>
        /// Largest chunk written to the stream in one call; longer buffers are split.
        /// </summary>
        private const int PACKET_SIZE_MAX = 4096;
        private const int PACKET_DELAY = 0;

        private TcpClient connection;
        private bool singleWire = false;
        /// <summary>
        /// Bytes written in single-wire mode that have not yet been read back and discarded;
        /// writeBytes and readByte change it under lock(this).
        /// </summary>
        private int singleWireCount = 0;
        private int dataBytesSend = 0;
        private int dataBytesReceived = 0;
        private MessageCoder messageCoder;
        private Dictionary<string, string> deviceinfo = new Dictionary<string, string>();

        public TCPConnection(string address, int port, string name) {
            deviceinfo.Add("DEVICE_TYPE", "TCP");
            deviceinfo.Add("DEVICE_ADDRESS", address);
            deviceinfo.Add("DEVICE_PORT", port.ToString());
            deviceinfo.Add("DEVICE_NAME", name);
            deviceinfo.Add("DEVICE_CONNECT_TIMEOUT", CONNECT_TIMEOUT.ToString());
            deviceinfo.Add("DEVICE_PACKET_SIZE_MAX", PACKET_SIZE_MAX.ToString());
            deviceinfo.Add("DEVICE_PACKET_DELAY", PACKET_DELAY.ToString());
            // Called before connecting so that Info holds DEVICE_SINGLEWIRE from the start.
            setSingleWire(false);


            messageCoder = new MessageCoder(this);

            connect(address, port);
        }

        public void connect(string address, int port) {
            connection = new TcpClient();
            // We need asynchronous connect, because default connect has a default timeout of 30 seconds
            IAsyncResult result = connection.BeginConnect(address, port, null, null);

            // success is false if the connect has not completed within CONNECT_TIMEOUT.
            var success = result.AsyncWaitHandle.WaitOne(TimeSpan.FromMilliseconds(CONNECT_TIMEOUT), false);
            using(System.Threading.WaitHandle waitHandle = result.AsyncWaitHandle) {
                try {
                    if(!success) {
                        // Timeout!
                        this.connection.Close();
                        // This exception is caught by the catch below, which closes the client and
                        // rethrows it to the constructor's caller.
                        throw new TimeoutException();
                    }

                    // Get result
                    connection.EndConnect(result);
                }
                catch {
                    // Refused or failed: release the socket
                    this.connection.Close();
                    throw;
                }
                finally {
                    waitHandle.Close();
                }
            }
        }

        #region Read/Write
        /// <summary>
        /// Each pass takes up to PACKET_SIZE_MAX bytes from the front, so 10000 bytes go out as
        /// 4096, 4096 and 1808, each flushed and followed by a PACKET_DELAY sleep. An empty buffer
        /// writes nothing and returns true; failures surface as exceptions, not as false.
        /// </summary>
        public bool writeBytes(byte[] buffer) {
            while (buffer.Length != 0) {
                byte[] writeBuffer = null;

                // Split buffer into smaller blocks for accurate timeouts
                var size = buffer.Length;
                if (size > PACKET_SIZE_MAX) {
                    size = PACKET_SIZE_MAX;
                }
                writeBuffer = buffer.Take(size).ToArray();
                buffer = buffer.Skip(size).ToArray();

                if (singleWire) {
                    lock (this) {
                        singleWireCount += writeBuffer.Length;
                    }
                }
                dataBytesSend += writeBuffer.Length;
                if (connection == null) {
                    throw new Exception("Connection already closed!");
                }
                connection.GetStream().Write(writeBuffer, 0, writeBuffer.Length);
                connection.GetStream().Flush();
                Thread.Sleep(PACKET_DELAY);
            }
            return true;
        }

        public bool available() {
            if (connection == null)
                return false;
            return connection.GetStream().DataAvailable;
        }

        public byte readByte() {
            if (connection == null) {
                throw new Exception("Connection is closed!");
            }
            if (singleWire) {
                lock (this) {
                    // Consumes one received byte for each counted written byte before the real
                    // read; end of stream here throws as well.
                    while (singleWireCount > 0) {
                        if (connection.GetStream().ReadByte() == -1) {
                            throw new Exception("Error receiving data");
                        }
                        singleWireCount -= 1;
                    }
                }
            }

            int data = connection.GetStream().ReadByte();
            if (data == -1) {
                throw new Exception("Error receiving data");
            }
            // Discarded single-wire bytes are not counted in bytesReceived.
            dataBytesReceived += 1;
            return (byte)data;

        }

        public void close() {
            if (this.connection != null) {
                this.connection.Close();
            }
            // Nulling the client is what later calls check to detect the closed state.
            this.connection = null;
        }
        #endregion

        #region Timeouts
        public int getBaseReadTimeOut() {
            return 400;
        }


        /// <summary>
        /// The socket timeout is kept 2000 ms above the value callers see: setting 500 stores 2500
        /// in ReceiveTimeout, and the getter returns 500 again. While closed, the setter is ignored
        /// and the getter returns 0.
        /// </summary>
        public int ReadTimeout {
            get {
                if (connection == null)
                    return 0;
                else
                    return connection.ReceiveTimeout - 2000;
            }
            set {
                if (connection != null)
                    connection.ReceiveTimeout = value + 2000;
            }
        }

        /// <summary>
        /// Same 2000 ms offset and closed-state behaviour as ReadTimeout, applied to SendTimeout.
        /// </summary>
        public int WriteTimeout {
            get {
                if (connection == null)
                    return 0;
                else
                    return connection.SendTimeout - 2000;
            }
            set {
                if (connection != null)
                    connection.SendTimeout = value + 2000;
            }
        }
        #endregion

        public void setSingleWire(bool singleWire) {
            this.singleWire = singleWire;
            // Removing first keeps the key unique, since Dictionary.Add throws on a duplicate key.
            deviceinfo.Remove("DEVICE_SINGLEWIRE");
            deviceinfo.Add("DEVICE_SINGLEWIRE", singleWire ? "true" : "false");
        }

        #region Messages
        public Message sendMessageAndReceive(byte messageID, byte[] data = null, bool retry = true) {
            return messageCoder.sendMessageAndReceive(messageID, data, retry);
        }

        public bool sendMessage(byte messageID, byte[] data = null) {
            return messageCoder.sendMessage(messageID, data);
        }

        public Message readMessage(bool retry = true) {
            return messageCoder.readMessage(retry);
        }
        #endregion
        public int bytesSend => dataBytesSend;

        public int bytesReceived => dataBytesReceived;

        public event EventHandler RequestClose;

        public void fireRequestClose() {
            RequestClose?.Invoke(this, EventArgs.Empty);
        }

        public Dictionary<string, string> Info {
            get {
                return this.deviceinfo;
            }
        }
    }
}
