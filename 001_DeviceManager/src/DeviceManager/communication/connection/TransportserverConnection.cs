/*
 * Exposes a transport server channel's network stream as a byte connection and delegates message
 * framing to a MessageCoder built over it. Writes go straight to the stream and are flushed, while
 * reads take single bytes and throw when the stream ends. The closed flag is set once through
 * Interlocked; after that, reads and writes throw, available reports false, and waitForClose
 * releases any thread blocked on it. Byte counters are updated with Interlocked and read with
 * Volatile, so other threads can read them.
 */
using Plugin.communication;
using Plugin.device;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using STHTransportServerControl;

namespace DeviceManager.communication.connection {
    /// <summary>
    /// Adapts a transport server channel stream to the normal device protocol.
    /// </summary>
    public class TransportserverConnection : IConnection, IDeviceCommunication {
        private const int BASE_READ_TIMEOUT = 1000; // Milliseconds
        private const int NETWORK_TIMEOUT_RESERVE = 2000; // Reserve time for the network in milliseconds

        private readonly NetworkStream stream;
        private readonly MessageCoder messageCoder;
        private readonly Dictionary<string, string> deviceinfo = new Dictionary<string, string>();
        private readonly ManualResetEventSlim closeSignal = new ManualResetEventSlim(false);
        private readonly object singleWireLock = new object();

        private bool singleWire;
        private int singleWireCount;
        private int dataBytesSend;
        private int dataBytesReceived;
        /// <summary>
        /// 0 while open, 1 after close; it is an int so Interlocked.Exchange can set it exactly
        /// once.
        /// </summary>
        private int closed;

        public TransportserverConnection(TransportServerChannel channel, string name) {
            if(channel == null) {
                throw new ArgumentNullException(nameof(channel));
            }

            // Fails at construction when the channel has no stream, because every read and write
            // uses it.
            stream = channel.Stream ?? throw new ArgumentException("Transport server channel has no stream", nameof(channel));

            deviceinfo.Add("DEVICE_TYPE", "TRANSPORTSERVER");
            deviceinfo.Add("DEVICE_ID", channel.ClientID);
            // Falls back to the client ID when name is null.
            deviceinfo.Add("DEVICE_NAME", name ?? channel.ClientID);
            deviceinfo.Add("DEVICE_CHANNEL", channel.ChannelName);
            setSingleWire(false);

            // Message framing is handled by the MessageCoder.
            messageCoder = new MessageCoder(this);
        }

        #region Read/Write
        public bool writeBytes(byte[] buffer) {
            if(buffer == null) {
                throw new ArgumentNullException(nameof(buffer));
            }
            ensureOpen();

            // Counts the bytes before writing so readByte skips the same number of incoming bytes
            // first.
            if(singleWire) {
                lock(singleWireLock) {
                    singleWireCount += buffer.Length;
                }
            }

            stream.Write(buffer, 0, buffer.Length);
            stream.Flush();
            Interlocked.Add(ref dataBytesSend, buffer.Length);
            return true;
        }

        public bool available() {
            // Checks the flag first, so a closed connection reports false without touching the
            // stream.
            return Volatile.Read(ref closed) == 0 && stream.CanRead && stream.DataAvailable;
        }

        public byte readByte() {
            ensureOpen();

            if(singleWire) {
                lock(singleWireLock) {
                    // Skipped bytes are not counted in bytesReceived; e.g. after a 4-byte write
                    // the next call reads 5 bytes and counts 1.
                    while(singleWireCount > 0) {
                        readStreamByte();
                        singleWireCount--;
                    }
                }
            }

            var retval = readStreamByte();
            Interlocked.Increment(ref dataBytesReceived);
            return retval;
        }

        public void close() {
            // Only the first call sees 0 and signals; later calls return at once.
            if(Interlocked.Exchange(ref closed, 1) != 0) {
                return;
            }

            // The stream is not closed here, only the close signal is set.
            closeSignal.Set();
        }

        /// <summary>
        /// Blocks until close() has been called.
        /// </summary>
        internal void waitForClose() {
            closeSignal.Wait();
        }
        #endregion

        #region Timeouts
        public int getBaseReadTimeOut() {
            return BASE_READ_TIMEOUT;
        }

        public int ReadTimeout {
            get {
                // Takes back the reserve added by the setter: setting 500 stores 2500 on the
                // stream, and reading returns 500.
                return stream.ReadTimeout - NETWORK_TIMEOUT_RESERVE;
            }
            set {
                stream.ReadTimeout = value + NETWORK_TIMEOUT_RESERVE;
            }
        }

        public int WriteTimeout {
            get {
                return stream.WriteTimeout - NETWORK_TIMEOUT_RESERVE;
            }
            set {
                stream.WriteTimeout = value + NETWORK_TIMEOUT_RESERVE;
            }
        }
        #endregion

        public void setSingleWire(bool singleWire) {
            this.singleWire = singleWire;
            // The indexer adds or replaces the entry, so repeated calls do not throw.
            deviceinfo["DEVICE_SINGLEWIRE"] = singleWire ? "true" : "false";
            if(!singleWire) {
                lock(singleWireLock) {
                    // Turning single-wire off drops any pending skip count, so later reads return
                    // the next byte directly.
                    singleWireCount = 0;
                }
            }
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

        public int bytesSend => Volatile.Read(ref dataBytesSend);
        public int bytesReceived => Volatile.Read(ref dataBytesReceived);

        public event EventHandler RequestClose;

        public void fireRequestClose() {
            RequestClose?.Invoke(this, EventArgs.Empty);
        }

        public Dictionary<string, string> Info => deviceinfo;

        private byte readStreamByte() {
            var value = stream.ReadByte();
            // ReadByte returns -1 at end of stream; throwing here keeps -1 from being cast into a
            // byte value.
            if(value < 0) {
                throw new EndOfStreamException("Transport server channel was closed");
            }
            return (byte)value;
        }

        private void ensureOpen() {
            // Reads and writes check this flag, so it is what stops use of the connection after
            // close.
            if(Volatile.Read(ref closed) != 0) {
                throw new IOException("Transport server connection is closed");
            }
        }
    }
}
