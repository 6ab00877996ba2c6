/*
 * Describes a request naming one flash page to erase, and the reply that echoes that page with a
 * one-byte result. Each converts to and from a fixed-size byte array. Request and reply share the
 * ERASEFLASH value. Their layouts differ only by the trailing result byte, so a reply buffer is 3
 * bytes where a request is 2.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace R3X_Dispatcher.communication.messages
{
    public class BootloaderEraseFlashMessage
    {
        public static byte ERASEFLASH = 4;

        /// <summary>
        /// Page number, which getSize counts as 2 bytes.
        /// </summary>
        public int page;

        public BootloaderEraseFlashMessage()
        {
        }

        public BootloaderEraseFlashMessage(byte[] buffer)
        {
            // Needs exactly 2 bytes. A larger buffer must go through fromBuffer with an offset
            // instead.
            if (buffer.Length != getSize())
            {
                throw new Exception("messagesize(" + getSize().ToString() + " bytes) not equal to buffersize(" + buffer.Length.ToString() + " bytes)");
            }
            fromBuffer(buffer, 0);
        }

        public BootloaderEraseFlashMessage(BootloaderEraseFlashMessage obj)
        {
            page = obj.page;
        }

        /// <summary>
        /// Static, so callers can size a buffer before creating a message.
        /// </summary>
        public static int getSize()
        {
            return 2;
        }

        public void fromBuffer(byte[] buffer, int position)
        {
            // Checks only that the whole message fits after position, not that the buffer ends
            // there.
            if ((position + getSize()) > buffer.Length)
            {
                throw new Exception("buffersize(" + buffer.Length.ToString() + " bytes) to small for message(" + getSize().ToString() + " bytes)");
            }

            page = Plugin.communication.NumberConvert.getUInt16(buffer, position);
            position += 2;
        }

        public byte[] getBuffer()
        {
            List<byte> buffer = new List<byte>();

            buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt16(page));

            return buffer.ToArray();
        }

        public bool Equals(BootloaderEraseFlashMessage obj)
        {
            if (
                    page.Equals(obj.page)
               )
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Reply to the erase request: the page it refers to, followed by a result byte.
    /// </summary>
    public class BootloaderEraseFlashMessageResponse
    {
        public static byte ERASEFLASH = 4;

        public int page;
        public int result;

        public BootloaderEraseFlashMessageResponse()
        {
        }

        public BootloaderEraseFlashMessageResponse(byte[] buffer)
        {
            if (buffer.Length != getSize())
            {
                throw new Exception("messagesize(" + getSize().ToString() + " bytes) not equal to buffersize(" + buffer.Length.ToString() + " bytes)");
            }
            fromBuffer(buffer, 0);
        }

        public BootloaderEraseFlashMessageResponse(BootloaderEraseFlashMessageResponse obj)
        {
            page = obj.page;
            result = obj.result;
        }

        public static int getSize()
        {
            // Page takes 2 bytes and result takes 1, giving 3.
            return 2 + 1;
        }

        public void fromBuffer(byte[] buffer, int position)
        {
            if ((position + getSize()) > buffer.Length)
            {
                throw new Exception("buffersize(" + buffer.Length.ToString() + " bytes) to small for message(" + getSize().ToString() + " bytes)");
            }

            // Example: on a 4-byte buffer at position 1, the check 1 + 3 = 4 passes. Page then
            // comes from bytes 1–2 and result from byte 3.
            page = Plugin.communication.NumberConvert.getUInt16(buffer, position);
            position += 2;

            result = Plugin.communication.NumberConvert.getUInt8(buffer, position);
            position += 1;
        }

        public byte[] getBuffer()
        {
            List<byte> buffer = new List<byte>();

            buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt16(page));
            buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt8(result));

            return buffer.ToArray();
        }

        /// <summary>
        /// Matches only when both page and result agree.
        /// </summary>
        public bool Equals(BootloaderEraseFlashMessageResponse obj)
        {
            if (
                    page.Equals(obj.page) &&
                    result.Equals(obj.result)
               )
            {
                return true;
            }
            return false;
        }
    }
}
