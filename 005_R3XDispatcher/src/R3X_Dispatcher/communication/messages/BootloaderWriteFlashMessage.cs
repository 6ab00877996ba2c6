/*
 * Carries a page-write request and the reply to it. The request holds a page number, a flags byte
 * and 256 data bytes; the 3-byte reply returns the page and a one-byte result. Request and reply
 * share the WRITEFLASH value. The request's data array is the only reference field here, so the
 * copy constructor clones it and Equals compares its contents rather than only the reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace R3X_Dispatcher.communication.messages
{
    public class BootloaderWriteFlashMessage
    {
        public static byte WRITEFLASH = 3;

        public int page;
        public int flags;
        /// <summary>
        /// Starts as 256 zero bytes. fromBuffer replaces the array rather than filling this one.
        /// </summary>
        public byte[] data = new byte[256];

        public BootloaderWriteFlashMessage()
        {
        }

        public BootloaderWriteFlashMessage(byte[] buffer)
        {
            if (buffer.Length != getSize())
            {
                throw new Exception("messagesize(" + getSize().ToString() + " bytes) not equal to buffersize(" + buffer.Length.ToString() + " bytes)");
            }
            fromBuffer(buffer, 0);
        }

        public BootloaderWriteFlashMessage(BootloaderWriteFlashMessage obj)
        {
            page = obj.page;
            flags = obj.flags;
            // Clone gives the copy its own array, so writing into one message's data leaves the
            // other unchanged. This throws if obj.data is null.
            data = (byte[])obj.data.Clone();
        }

        public static int getSize()
        {
            // Page 2 + flags 1 + data 256 = 259 bytes.
            return 2 + 1 + 256;
        }

        public void fromBuffer(byte[] buffer, int position)
        {
            if ((position + getSize()) > buffer.Length)
            {
                throw new Exception("buffersize(" + buffer.Length.ToString() + " bytes) to small for message(" + getSize().ToString() + " bytes)");
            }

            // Offsets relative to position: page 0–1, flags 2, data 3–258. Example: at position 0
            // a 259-byte buffer passes exactly, while a 258-byte one throws.
            page = Plugin.communication.NumberConvert.getUInt16(buffer, position);
            position += 2;

            flags = Plugin.communication.NumberConvert.getUInt8(buffer, position);
            position += 1;

            data = Plugin.communication.NumberConvert.getBuffer(buffer, position, 256);
            position += 256;
        }

        public byte[] getBuffer()
        {
            List<byte> buffer = new List<byte>();

            buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt16(page));
            buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt8(flags));
            // Data is written with a length of 256, after the page and flags bytes.
            buffer.AddRange(Plugin.communication.NumberConvert.toBuffer(data, 256));

            return buffer.ToArray();
        }

        public bool Equals(BootloaderWriteFlashMessage obj)
        {
            // Data matches when both fields refer to the same array, which includes both being
            // null, or when both are non-null with equal bytes in order. One null and one non-null
            // never match.
            if (
                    page.Equals(obj.page) &&
                    flags.Equals(obj.flags) &&
                    (data == obj.data || (data != null && obj.data != null && data.SequenceEqual(obj.data)))
               )
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Reply to a write: the page it concerns and a result byte, 3 bytes in all.
    /// </summary>
    public class BootloaderWriteFlashMessageResponse
    {
        public static byte WRITEFLASH = 3;

        public int page;
        public int result;

        public BootloaderWriteFlashMessageResponse()
        {
        }

        public BootloaderWriteFlashMessageResponse(byte[] buffer)
        {
            if (buffer.Length != getSize())
            {
                throw new Exception("messagesize(" + getSize().ToString() + " bytes) not equal to buffersize(" + buffer.Length.ToString() + " bytes)");
            }
            fromBuffer(buffer, 0);
        }

        public BootloaderWriteFlashMessageResponse(BootloaderWriteFlashMessageResponse obj)
        {
            page = obj.page;
            result = obj.result;
        }

        public static int getSize()
        {
            return 2 + 1;
        }

        public void fromBuffer(byte[] buffer, int position)
        {
            if ((position + getSize()) > buffer.Length)
            {
                throw new Exception("buffersize(" + buffer.Length.ToString() + " bytes) to small for message(" + getSize().ToString() + " bytes)");
            }

            // Page comes from bytes 0–1 and result from byte 2, relative to position.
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

        public bool Equals(BootloaderWriteFlashMessageResponse obj)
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
