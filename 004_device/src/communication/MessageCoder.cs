using System;
using Plugin.device;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Plugin.communication
{
    /// <summary>
    /// <para>Message coder for communication</para>
    /// </summary>
    public class MessageCoder
    {
        private IDeviceCommunication connection;
        private byte lastSendMessageID;
        private byte[] lastSendMessageData;

        /// <summary>
        /// <para>Create message coder wit connection</para>
        /// </summary>
        /// <param name="connection">Device connection</param>
        public MessageCoder(IDeviceCommunication connection)
        {
            this.connection = connection;
        }

        /// <summary>
        /// <para>Send message an get response</para>
        /// </summary>
        /// <param name="messageID">MessageID to send</param>
        /// <param name="data">Data to send</param>
        /// <param name="retry">Retry after error</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public Message sendMessageAndReceive(byte messageID, byte[] data = null, bool retry = true)
        {
            // Synchronized methods lock this instance, so a send and its read run as one unit per
            // thread. Returns null if the send fails, or if the read still fails after its single
            // retry.
            return this.sendMessage(messageID, data) ? this.readMessage(retry) : null;
        }

        /// <summary>
        /// <para>Send message</para>
        /// </summary>
        /// <param name="messageID">MessageID to send</param>
        /// <param name="data">Data to send</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool sendMessage(byte messageID, byte[] data = null)
        {
            bool retVal = true;
            // Kept so readMessage can resend the same request after a failed read.
            this.lastSendMessageID = messageID;
            this.lastSendMessageData = data;
            try
            {
                // Only the low 16 bits of the length are sent, low byte first: 300 bytes go out as
                // 2C 01. Payloads must stay at or below 65535 bytes.
                int lenght = data != null ? data.Length : 0;
                //Send Message
                byte[] buffer = new byte[5];
                buffer[0] = Message.HEADERSYNC;
                buffer[1] = messageID;
                buffer[2] = (byte)(lenght & 0xFF);
                buffer[3] = (byte)((lenght & 0xFF00) >> 8);
                // The CRC byte is zero while the CRC is computed over header then data; the
                // receiver zeroes it the same way before checking.
                buffer[4] = 0;
                IButtonCRC crc = new IButtonCRC();
                crc.update(buffer);
                if (data != null) { crc.update(data); }
                buffer[4] = crc.getCRC();
                this.connection.writeBytes(buffer);
                if (data != null)
                {
                    this.connection.writeBytes(data);
                }
            }
            catch (Exception)
            {
                // Any exception from the connection is reported as false rather than thrown.
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// <para>Read message and check CRC</para>
        /// </summary>
        /// <param name="retry">Retry after error</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public Message readMessage(bool retry = true)
        {
            Message retVal = null;
            try
            {
                //Wait for HEADERSYNC
                while (this.connection.readByte() != Message.HEADERSYNC)
                {
                    Thread.Sleep(10);
                }

                //Receive Message
                byte[] buffer = new byte[5];
                // The wait loop consumed the sync byte; it is put back so the CRC covers the same
                // five header bytes the sender used.
                buffer[0] = Message.HEADERSYNC;
                buffer[1] = this.connection.readByte(); //Message ID
                buffer[2] = this.connection.readByte(); //Data len L
                buffer[3] = this.connection.readByte(); //Data len H
                buffer[4] = this.connection.readByte(); //CRC

                //Retrieve Message
                retVal = new Message();
                retVal.messageID = buffer[1];
                // The length is little-endian. A length of 0 leaves data null, so callers must
                // handle a message without data.
                int dataLen = (buffer[3] << 8) | (buffer[2]);
                if (dataLen > 0)
                {
                    retVal.data = new byte[dataLen];

                }

                byte crc = buffer[4];
                // Zeroed to match the sender, which computed the CRC with this byte at zero.
                buffer[4] = 0;
                if (retVal.data != null)
                {
                    this.readBytes(retVal.data, retVal.data.Length);
                }

                IButtonCRC ocrc = new IButtonCRC();
                ocrc.update(buffer);
                if (retVal.data != null) { ocrc.update(retVal.data); }
                if (ocrc.getCRC() != crc)
                {
                    throw new Exception("Error reading message: crc failed!");
                }

            }
            catch (Exception)
            {

                //In Case of Error try again (Get old data out of the way...)
                if (retry)
                {
                    try
                    {
                        while (this.connection.available())
                        {
                            this.connection.readByte();
                        }
                    }
                    catch
                    {

                    }
                    return this.sendMessage(lastSendMessageID, lastSendMessageData) ? this.readMessage(false) : null;
                }
                else
                {
                    return null;
                }
            }
            return retVal;
        }

        /// <summary>
        /// <para>Read bytes from connection</para>
        /// </summary>
        /// <param name="data">Buffer for received buffer</param>
        /// <param name="length">Buffer lenght</param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void readBytes(byte[] data, int length)
        {
            try
            {
                for (int i = 0; i < length; i++)
                {
                    // Exceptions propagate to readMessage, where they trigger the retry.
                    data[i] = this.connection.readByte();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
