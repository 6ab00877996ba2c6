using Plugin.communication;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Plugin.device
{
    /// <summary>
    /// <para>DB-Medic Device communication interface</para>
    /// </summary>
    public interface IDeviceCommunication
    {
        /// <summary>
        /// <para>Connection info</para>
        /// </summary>
        Dictionary<string, string> Info { get; }

        /// <summary>
        /// <para>Read Timeout</para>
        /// </summary>
        int ReadTimeout { get; set; }

        /// <summary>
        /// <para>Write Timeout</para>
        /// </summary>
        int WriteTimeout { get; set; }

        /// <summary>
        /// <para>Write buffer to connection</para>
        /// </summary>
        /// <param name="buffer">buffer</param>
        /// <returns></returns>
        bool writeBytes(byte[] buffer);

        /// <summary>
        /// <para>Is data available from connection</para>
        /// </summary>
        /// <returns></returns>
        bool available();

        /// <summary>
        /// <para>Read byte from connection</para>
        /// </summary>
        /// <returns></returns>
        byte readByte();

        /// <summary>
        /// <para>Send messagr and receive</para>
        /// </summary>
        /// <param name="messageID">MessageID to send</param>
        /// <param name="data">Data to send</param>
        /// <param name="retry">Retry after error</param>
        /// <returns></returns>
        Message sendMessageAndReceive(byte messageID, byte[] data = null, bool retry = true);

        /// <summary>
        /// <para>Send message</para>
        /// </summary>
        /// <param name="messageID">MessageID to send</param>
        /// <param name="data">Data to send</param>
        /// <returns></returns>
        bool sendMessage(byte messageID, byte[] data = null);

        /// <summary>
        /// <para>Read message</para>
        /// </summary>
        /// <param name="retry">Retry after error</param>
        /// <returns></returns>
        Message readMessage(bool retry = true);

        /// <summary>
        /// <para>Close connection</para>
        /// </summary>
        void close();

        /// <summary>
        /// <para>Request to close the connection</para>
        /// </summary>
        event EventHandler RequestClose;
    }
}
