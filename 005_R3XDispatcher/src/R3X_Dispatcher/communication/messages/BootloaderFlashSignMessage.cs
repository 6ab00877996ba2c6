/*
 * Carries a single sign byte, tied to the SETFLASHSIGN value, and converts it to and from a
 * one-byte array.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace R3X_Dispatcher.communication.messages
{
    public class BootloaderFlashSignMessage
    {
        public static byte SETFLASHSIGN = 6;

        /// <summary>
        /// Stored as an int but counted as one byte by getSize and written as one by getBuffer.
        /// </summary>
        public int sign;

        public BootloaderFlashSignMessage()
        {
        }

        public BootloaderFlashSignMessage(byte[] buffer)
        {
            if (buffer.Length != getSize())
            {
                throw new Exception("messagesize(" + getSize().ToString() + " bytes) not equal to buffersize(" + buffer.Length.ToString() + " bytes)");
            }
            fromBuffer(buffer, 0);
        }

        public BootloaderFlashSignMessage(BootloaderFlashSignMessage obj)
        {
            sign = obj.sign;
        }

        public static int getSize()
        {
            return 1;
        }

        public void fromBuffer(byte[] buffer, int position)
        {
            // Throws when position already points past the last byte, for example position 1 on a
            // 1-byte buffer.
            if ((position + getSize()) > buffer.Length)
            {
                throw new Exception("buffersize(" + buffer.Length.ToString() + " bytes) to small for message(" + getSize().ToString() + " bytes)");
            }

            sign = Plugin.communication.NumberConvert.getUInt8(buffer, position);
            position += 1;
        }

        public byte[] getBuffer()
        {
            List<byte> buffer = new List<byte>();

            buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt8(sign));

            return buffer.ToArray();
        }

        /// <summary>
        /// Compares only the sign value.
        /// </summary>
        public bool Equals(BootloaderFlashSignMessage obj)
        {
            if (
                    sign.Equals(obj.sign)
               )
            {
                return true;
            }
            return false;
        }
    }
}
