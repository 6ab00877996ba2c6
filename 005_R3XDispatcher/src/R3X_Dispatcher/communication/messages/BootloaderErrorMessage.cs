/*
 * Decodes and encodes a 5-byte error report: the id of the message the error concerns, an error
 * id, and extra data. Fields are read and written in that fixed order, so fromBuffer, getBuffer
 * and getSize must change together.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace R3X_Dispatcher.communication.messages
{
    public class BootloaderErrorMessage
    {
        public static byte ERROR = 9;

        /// <summary>
        /// Takes 1 byte on the wire.
        /// </summary>
        public int error_message_id;
        /// <summary>
        /// Takes 2 bytes, as does error_additional_data.
        /// </summary>
        public int error_id;
        public int error_additional_data;

        public BootloaderErrorMessage()
        {
        }

        public BootloaderErrorMessage(byte[] buffer)
        {
            if (buffer.Length != getSize())
            {
                throw new Exception("messagesize(" + getSize().ToString() + " bytes) not equal to buffersize(" + buffer.Length.ToString() + " bytes)");
            }
            fromBuffer(buffer, 0);
        }

        public BootloaderErrorMessage(BootloaderErrorMessage obj)
        {
            error_message_id = obj.error_message_id;
            error_id = obj.error_id;
            error_additional_data = obj.error_additional_data;
        }

        public static int getSize()
        {
            // Example: 1 + 2 + 2 = 5. error_message_id sits at offset 0, error_id at 1–2 and
            // error_additional_data at 3–4, relative to position.
            return 1 + 2 + 2;
        }

        public void fromBuffer(byte[] buffer, int position)
        {
            if ((position + getSize()) > buffer.Length)
            {
                throw new Exception("buffersize(" + buffer.Length.ToString() + " bytes) to small for message(" + getSize().ToString() + " bytes)");
            }

            error_message_id = Plugin.communication.NumberConvert.getUInt8(buffer, position);
            position += 1;

            error_id = Plugin.communication.NumberConvert.getUInt16(buffer, position);
            position += 2;

            error_additional_data = Plugin.communication.NumberConvert.getUInt16(buffer, position);
            position += 2;
        }

        public byte[] getBuffer()
        {
            List<byte> buffer = new List<byte>();

            buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt8(error_message_id));
            buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt16(error_id));
            buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt16(error_additional_data));

            return buffer.ToArray();
        }

        /// <summary>
        /// True only when all three fields match.
        /// </summary>
        public bool Equals(BootloaderErrorMessage obj)
        {
            if (
                    error_message_id.Equals(obj.error_message_id) &&
                    error_id.Equals(obj.error_id) &&
                    error_additional_data.Equals(obj.error_additional_data)
               )
            {
                return true;
            }
            return false;
        }
    }
}
