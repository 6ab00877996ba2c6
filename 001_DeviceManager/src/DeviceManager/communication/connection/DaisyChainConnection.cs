/*
 * Wraps another connection so that every message travels inside a daisy-chain envelope addressed
 * to one daisy id. sendMessage puts a DaisyChainMessage header carrying that id, the real message
 * id and the payload size in front of the payload and sends it under the DAISYCHAINMESSAGE id;
 * readMessage unwraps such envelopes. Byte-level calls, timeouts, counters and Info pass straight
 * through to the wrapped connection.
 */
using Plugin.communication;
using Plugin.device;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace DeviceManager.communication.connection {
    public class DaisyChainConnection : IConnection, IDeviceCommunication {

        private IConnection connection;
        private int daisyid;

        public DaisyChainConnection(IConnection connection, int daisyid) {
            this.connection = connection;
            this.daisyid = daisyid;
        }

        public event EventHandler RequestClose;

        public int bytesSend => connection.bytesSend;
        public int bytesReceived => connection.bytesReceived;

        public int ReadTimeout { get => connection.ReadTimeout; set => connection.ReadTimeout = value; }
        public int WriteTimeout { get => connection.WriteTimeout; set => connection.WriteTimeout = value; }

        public Dictionary<string, string> Info => connection.Info;

        public bool available() {
            return connection.available();
        }

        public int getBaseReadTimeOut() {
            // Allows 100 ms more than the wrapped connection for one read.
            return connection.getBaseReadTimeOut() + 100;
        }

        public void close() {
            connection.close();
        }

        public byte readByte() {
            return connection.readByte();
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public Message readMessage(bool retry = true) {
            Message retval = null;
            Message connectionMessage = connection.readMessage(retry);
            if(connectionMessage != null) {
                if(connectionMessage.messageID == DaisyChainMessage.DAISYCHAINMESSAGE) {
                    DaisyChainMessage daisyChainMessage = new DaisyChainMessage();
                    daisyChainMessage.fromBuffer(connectionMessage.data);

                    byte[] messageData = null;
                    // Bytes after the fixed-size header are the payload; when there are none, data
                    // stays null rather than an empty array.
                    if(connectionMessage.data != null && connectionMessage.data.Length > DaisyChainMessage.SIZE) {
                        messageData = connectionMessage.data.Skip(DaisyChainMessage.SIZE).ToArray();
                    }

                    retval = new Message();
                    // The inner message id is narrowed to a byte.
                    retval.messageID = (byte)daisyChainMessage.messageid;
                    retval.data = messageData;

                }
            }
            return retval;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool sendMessage(byte messageID, byte[] data = null) {
            List<byte> messageData = new List<byte>();
            DaisyChainMessage daisyChainMessage = new DaisyChainMessage();
            daisyChainMessage.daisyid = daisyid;
            daisyChainMessage.messageid = messageID;
            // A null payload is sent as a header declaring size 0 with nothing after it.
            daisyChainMessage.messagedatasize = data != null ? data.Length : 0;
            messageData.AddRange(daisyChainMessage.getBuffer());
            if(data != null) {
                messageData.AddRange(data);
            }

            return connection.sendMessage(DaisyChainMessage.DAISYCHAINMESSAGE, messageData.ToArray());
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public Message sendMessageAndReceive(byte messageID, byte[] data = null, bool retry = true) {
            sendMessage(messageID, data);
            return readMessage(retry);
        }

        public void setSingleWire(bool singleWire) {
            connection.setSingleWire(singleWire);
        }

        public bool writeBytes(byte[] buffer) {
            return connection.writeBytes(buffer);
        }

        public void fireRequestClose() {
            RequestClose?.Invoke(this, EventArgs.Empty);
        }
    }
}
