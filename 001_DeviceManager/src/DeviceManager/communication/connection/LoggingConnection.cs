/*
 * Wraps another connection and appends a trace of its traffic to ConnectionLog.txt under the
 * user's Personal folder. Messages are handled by a MessageCoder built over this wrapper, so the
 * bytes it reads and writes are logged in readByte and writeBytes before being forwarded.
 * Timeouts, counters, Info and single-wire mode go straight to the wrapped connection. close
 * writes the closing line and releases the log file.
 */
using Plugin.communication;
using Plugin.device;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

namespace DeviceManager.communication.connection {
    public class LoggingConnection : IConnection, IDeviceCommunication {

        private IConnection connection;
        private StreamWriter logwriter;
        /// <summary>
        /// Position of the current byte since the last write; writeBytes resets it to 0, so
        /// numbering restarts at 1 for the bytes that follow each write.
        /// </summary>
        private int receiveCount;
        private MessageCoder messageCoder;

        public LoggingConnection(IConnection connection) {
            this.connection = connection;
            messageCoder = new MessageCoder(this); // the messages' bytes pass readByte/writeBytes below and are logged

            var logFilesPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Device Manager\\Logfiles\\");
            Directory.CreateDirectory(logFilesPath);
            var logfilename = Path.Combine(logFilesPath, "ConnectionLog.txt");

            receiveCount = 0;
            // Opens in append mode so earlier sessions stay in the file. The wrapped connection's
            // Info must contain DEVICE_TYPE and DEVICE_SINGLEWIRE, or the lookups below throw
            // KeyNotFoundException.
            logwriter = new StreamWriter(logfilename, true);
            logwriter.WriteLine();
            logwriter.WriteLine();
            logwriter.WriteLine();
            logwriter.WriteLine("Connection opened: " + DateTime.Now.ToString("dd.MM.yyyy HH:mm"));
            logwriter.WriteLine("  Type:       " + connection.Info["DEVICE_TYPE"]);
            logwriter.WriteLine("  Singlewire: " + connection.Info["DEVICE_SINGLEWIRE"]);
            logwriter.WriteLine();
        }
        public event EventHandler RequestClose;

        public int bytesSend => connection.bytesSend;
        public int bytesReceived => connection.bytesReceived;

        public int ReadTimeout { get => connection.ReadTimeout; set => connection.ReadTimeout = value; }
        public int WriteTimeout { get => connection.WriteTimeout; set => connection.WriteTimeout = value; }

        public Dictionary<string, string> Info => connection.Info;

        public int getBaseReadTimeOut() {
            return connection.getBaseReadTimeOut();
        }

        public bool available() {
            return connection.available();
        }

        public void close() {
            // The log writer is closed here, so any later logged call on this wrapper throws
            // ObjectDisposedException.
            logwriter.WriteLine("Connection closed");
            logwriter.Close();
            connection.close();
            
        }

        public byte readByte() {
            receiveCount++;
            var retval =  connection.readByte();
            // Logs the byte in decimal with its position, for example "<- 3: 255".
            logwriter.WriteLine($"<- " + receiveCount.ToString() + ": " + retval);
            logwriter.Flush();
            return retval;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public Message readMessage(bool retry = true) {
            // Only a marker line is written here; the message bytes themselves are logged by
            // readByte as the coder reads them.
            logwriter.WriteLine();
            logwriter.WriteLine("Reading message");
            logwriter.Flush();
            return messageCoder.readMessage(retry);
        }


        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool sendMessage(byte messageID, byte[] data = null) {
            logwriter.WriteLine();
            logwriter.WriteLine("Sending message: " + messageID);
            logwriter.Flush();
            return messageCoder.sendMessage(messageID, data);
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
            receiveCount = 0;
            // Logs only the byte count of each written buffer, not its content.
            logwriter.WriteLine($"-> " + buffer.Length + " bytes");
            logwriter.Flush();
            return connection.writeBytes(buffer);
        }

        public void fireRequestClose() {
            RequestClose?.Invoke(this, EventArgs.Empty);
        }
    }
}
