/*
 * Holds a message ID and its payload bytes. The two version checks read the first two payload
 * bytes as a UInt16 through NumberConvert and compare it with the given version.
 */
using System;

namespace Plugin.communication
{
    /// <summary>
    /// Message class
    /// </summary>
    public class Message
    {
        /// <summary>
        /// <para>Message Headersync Byte</para>
        /// </summary>
        public static byte HEADERSYNC = 0xCB;

        public byte messageID;
        public byte[] data;

        public bool isVersion(int version)
        {
            bool retVal = false;
            // Payloads that are null or shorter than two bytes can hold no version, so the check
            // returns false instead of reading past the end.
            if (this.data != null && this.data.Length >= 2)
            {
                if (NumberConvert.getUInt16(this.data, 0) == version)
                {
                    retVal = true;
                }
            }
            return retVal;
        }

        public bool isMessageIDVersion(byte messageid, int version)
        {
            bool retVal = false;
            // Only a matching message ID lets the version comparison run.
            if (this.messageID == messageid && this.data != null && this.data.Length >= 2)
            {
                if (NumberConvert.getUInt16(this.data, 0) == version)
                {
                    retVal = true;
                }
            }
            return retVal;
        }
    }
}
