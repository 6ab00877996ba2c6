/*
 * Wraps a BTLE device as a byte connection and hands message framing to a MessageCoder built over
 * it. The constructor starts a background thread that does all writing: writeBytes stores the
 * buffer, signals sendDataAvailable and blocks on sendDataFinished until that thread has sent the
 * buffer in chunks of at most PACKET_SIZE_MAX bytes, pausing PACKET_DELAY milliseconds after each
 * chunk. In single-wire mode the thread counts the bytes it sends, and readByte discards that many
 * bytes before it returns one. close clears the device and sets both events, so the thread and any
 * waiting writer wake up.
 */
using Plugin.communication;
using Plugin.device;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DeviceManager.communication.btle;

namespace DeviceManager.communication.connection {
    public class BTLEConnection : IConnection, IDeviceCommunication {
        public const int PACKET_SIZE_MAX = 16;
        public const int PACKET_DELAY = 10;
        /// <summary>
        /// Handed from writeBytes to the send thread, which consumes it chunk by chunk and sets it
        /// to null once it is empty.
        /// </summary>
        private byte[] sendDataBuffer = null;
        /// <summary>
        /// Set by the send thread when writing throws and read by writeBytes after it wakes;
        /// volatile so the writer sees the thread's update.
        /// </summary>
        private volatile bool sendError = false;

        private IBTLEDevice device = null;
        private bool singleWire = false;
        /// <summary>
        /// Bytes written in single-wire mode that readByte has not yet skipped; both threads change
        /// it only under lock(this).
        /// </summary>
        private int singleWireCount = 0;
        private int dataBytesSend = 0;
        private int dataBytesReceived = 0;
        private MessageCoder messageCoder;

        /// <summary>
        /// Set by writeBytes and close to wake the send thread; sendDataFinished is set in return
        /// when a buffer is done or the connection closes.
        /// </summary>
        private ManualResetEvent sendDataAvailable = new ManualResetEvent(false);
        private ManualResetEvent sendDataFinished = new ManualResetEvent(false);
        private Dictionary<string, string> deviceinfo = new Dictionary<string, string>();

        public BTLEConnection(IBTLEDevice btleDevice, string address, string name) {

            device = btleDevice;
            deviceinfo.Add("DEVICE_TYPE", "BTLE");
            deviceinfo.Add("DEVICE_NAME", name);
            deviceinfo.Add("DEVICE_ADDRESS", address);
            deviceinfo.Add("DEVICE_PACKET_SIZE_MAX", PACKET_SIZE_MAX.ToString());
            deviceinfo.Add("DEVICE_PACKET_DELAY", PACKET_DELAY.ToString());
            // Adds the DEVICE_SINGLEWIRE entry so Info carries it from the start.
            setSingleWire(false);

            messageCoder = new MessageCoder(this);

            // Start sending thread
            var sendThreadHandle = new Thread(sendThread);
            // The thread ends by itself after close sets device to null and signals it.
            sendThreadHandle.Start();

        }

        #region Timeouts
        public int getBaseReadTimeOut() {
            return 100;
        }


        public int ReadTimeout {
            get {
                // Returns 0 instead of throwing once the connection is closed.
                if (device == null)
                    return 0;
                else
                    return device.ReadTimeout;
            }
            set {
                if (device != null)
                    device.ReadTimeout = value;
            }
        }


        public int WriteTimeout {
            get;set;
        }
        #endregion

        #region Read/Write
        private void sendThread() {
            Thread.CurrentThread.Name = "BTLEConnection Sendthread";
            while (device != null) {
                sendDataAvailable.WaitOne();
                // Reset right after waking so the next writeBytes call must signal again; a wake
                // from close reaches here too, and the null device then skips sending.
                sendDataAvailable.Reset();
                try {
                    if (device != null && sendDataBuffer != null) {
                        while (sendDataBuffer.Length != 0) {
                            byte[] writeBuffer = null;
                            var size = sendDataBuffer.Length;
                            if (size > PACKET_SIZE_MAX) {
                                size = PACKET_SIZE_MAX;
                            }

                            // Example: a 40-byte buffer goes out as 16, 16 and 8 bytes, each
                            // followed by a 10 ms pause.
                            writeBuffer = sendDataBuffer.Take(size).ToArray();
                            sendDataBuffer = sendDataBuffer.Skip(size).ToArray();
                            if (singleWire) {
                                lock (this) {
                                    singleWireCount += writeBuffer.Length;
                                }
                            }
                            dataBytesSend += writeBuffer.Length;
                            device.writeBytes(writeBuffer);
                            Thread.Sleep(PACKET_DELAY);
                        }
                        sendDataBuffer = null;
                    }
                }
                catch {
                    // Any exception ends this buffer without sending the rest, and writeBytes
                    // throws once it wakes.
                    sendError = true;
                }
                // Set even after an error, so a failed send still releases the waiting writeBytes
                // call.
                sendDataFinished.Set();
            }
        }

        public bool writeBytes(byte[] buffer) {
            if (device == null) {
                throw new Exception("BTLE write failed, connection already closed");
            }

            sendError = false;
            sendDataBuffer = buffer;
            sendDataAvailable.Set();
            sendDataFinished.WaitOne();
            // Reset here so the next call waits for its own completion signal.
            sendDataFinished.Reset();

            if (sendError)
                throw new Exception("BTLE write failed");

            return true;
        }

        public bool available() {
            return device.available();
        }

        public byte readByte() {
            if (singleWire) {
                lock (this) {
                    // Discards as many incoming bytes as were written in single-wire mode; e.g.
                    // after a 5-byte write the next call reads 6 bytes and returns the sixth.
                    while (singleWireCount > 0) {
                        device.readByte();
                        singleWireCount--;
                    }
                }
            }

            dataBytesReceived++;
            return device.readByte();
        }

        public void close() {
            if (device != null) {
                device.disconnect();
            }
            device = null;
            // Wakes the send thread so its loop sees the null device and exits, and releases a
            // writer blocked on sendDataFinished.
            sendDataAvailable.Set();
            sendDataFinished.Set();
        }
        #endregion

        public void setSingleWire(bool singleWire) {
            this.singleWire = singleWire;
            // Remove comes first because Add throws on a key that already exists.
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
                // Returns the live dictionary, so callers see later single-wire changes.
                return this.deviceinfo;
            }
        }
    }
}
