/*
 * Holds a one-byte device mode. Its codes query the mode, start the bootloader or restart the
 * application. fromBuffer and getBuffer convert between that byte and the mode field.
 */
using Plugin.communication;
using System.Collections.Generic;

namespace DeviceManager.communication {
    public class DeviceModeMessage {
        public const int SIZE = 1;



        public static byte GETDEVICEMODE = 0x00;
        public static byte START_BOOTLOADER = 0x02;
        public static byte RESTART_APPLICATION = 0x12;
        public int mode;

        public DeviceModeMessage() {}
        /// <summary>
        /// The buffer must be exactly one byte; any other length throws before any field is set.
        /// </summary>
        public DeviceModeMessage(byte[] buffer) {
            if (buffer.Length != getSize()) throw new System.Exception("messagesize(" + getSize() + " bytes) not equal to buffersize(" + buffer.Length + " bytes)");
            fromBuffer(buffer, 0);
        }

        public DeviceModeMessage(DeviceModeMessage obj) {
                mode = obj.mode;
        }

        public int getSize() {
            return SIZE;
        }

        public string getName() {
            return "DeviceModeMessage";
        }

        public void fromBuffer(byte[] buffer, int position) {
            // Position plus one must fit in the buffer; for example, a 3-byte buffer accepts
            // positions 0 to 2.
            if(position + getSize() > buffer.Length) throw new System.Exception("buffersize(" + buffer.Length + " bytes) to small for message(" + getSize() + " bytes)");

            mode = NumberConvert.getUInt8(buffer, position);
            position += 1;
        }

        public byte[] getBuffer() {
            List<byte> buffer = new List<byte>();

            buffer.AddRange(NumberConvert.toBufferUInt8(mode));
            return buffer.ToArray();
        }

        /// <summary>
        /// Only mode is compared; a null obj throws NullReferenceException.
        /// </summary>
        public bool Equals(DeviceModeMessage obj) {
            if(mode.Equals(obj.mode))
                return true;
            return false;        }
        /// <summary>
        /// Always throws, so callers must not rely on defaults for this message.
        /// </summary>
        public void setDefaultValues() {
            throw new System.Exception("No default values available for this message");
        }
    }
}
