/*
 * Holds the one-byte device mode that a bootloader exchange carries, and converts it to and from a
 * byte array. A message is filled from a buffer, from another instance, or field by field, and
 * getBuffer writes the same single byte back out. DEVICEMODE names the two values devicemode can
 * hold. The byte constants have the same type as the messageID that R3XDevice's send methods take.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace R3X_Dispatcher.communication.messages
{
    public class BootloaderDeviceModeMessage
    {
        public enum DEVICEMODE
        {
            BOOTLOADER = 0,
            APPLICATION = 1
        }

        public const int SIZE = 1;
        public const byte GETDEVICEMODE = 0;
        public const byte START_BOOTLOADER = 2;
        public const byte START_APPLICATION = 2;
        public const byte RESTART_APPLICATION = 18;

        /// <summary>
        /// Kept as an int. Compare it with DEVICEMODE by casting, for example
        /// (int)DEVICEMODE.APPLICATION is 1.
        /// </summary>
        public int devicemode;

        public BootloaderDeviceModeMessage()
        {
        }

        public BootloaderDeviceModeMessage(byte[] buffer)
        {
            // The constructor needs exactly 1 byte, while fromBuffer only needs one byte at the
            // given position of a possibly longer buffer.
            if (buffer.Length != getSize())
            {
                throw new Exception("messagesize(" + getSize().ToString() + " bytes) not equal to buffersize(" + buffer.Length.ToString() + " bytes)");
            }
            fromBuffer(buffer, 0);
        }

        public BootloaderDeviceModeMessage(BootloaderDeviceModeMessage obj)
        {
            fromObject(obj);
        }

        #region IMessage Member

        public string getName()
        {
            return "BootloaderDeviceModeMessage";
        }

        public int getSize()
        {
            return SIZE;
        }

        public void fromObject(Object obj)
        {
            // Rejects any other type, and null, before the typed overload copies the field.
            if (!(obj is BootloaderDeviceModeMessage)) { throw new Exception("Wrong class type"); };
            fromObject((BootloaderDeviceModeMessage)obj);
        }

        public void fromObject(BootloaderDeviceModeMessage obj)
        {
            devicemode = obj.devicemode;
        }

        public void fromBuffer(byte[] buffer, int position)
        {
            // Example: position 2 on a 3-byte buffer passes (2 + 1 = 3), but position 3 throws.
            if ((position + getSize()) > buffer.Length)
            {
                throw new Exception("buffersize(" + buffer.Length.ToString() + " bytes) to small for message(" + getSize().ToString() + " bytes)");
            }

            devicemode = Plugin.communication.NumberConvert.getUInt8(buffer, position);
            position += 1;

        }

        public byte[] getBuffer()
        {
            List<byte> buffer = new List<byte>();

            buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt8(devicemode));

            return buffer.ToArray();
        }

        public override bool Equals(Object obj)
        {
            return obj is BootloaderDeviceModeMessage && Equals((BootloaderDeviceModeMessage)obj);
        }

        public bool Equals(BootloaderDeviceModeMessage obj)
        {
            if (
                    devicemode.Equals(obj.devicemode)
               )
            {
                return true;
            }
            return false;
        }

        public void setDefaultValues()
        {
            // Always throws, because this message has no defaults to fill in.
            throw new Exception("No default values available for this message");
        }
        #endregion
    }
}
