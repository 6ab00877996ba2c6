/*
 * Represents a fixed 32-byte version record. It holds a device id, hardware and bootloader
 * versions, a serial number, eight option bytes, a firmware major, minor and patch, and a build
 * timestamp. fromBuffer reads the fields in a fixed order at a running offset, and getBuffer
 * writes them in the same order, so any change to the layout must be made in both. DeviceDetection
 * builds one from the data of a GETVERSION reply.
 */
using Plugin.communication;
using System.Collections.Generic;

namespace DeviceManager.communication {
    public class VersionMessage {
        public const int SIZE = 32;



        public static byte GETVERSION = 0x01;
        /// <summary>
        /// Read from 4 bytes at offset 0 and used as the key for the device-type lookup in
        /// DeviceDetection.
        /// </summary>
        public long device;
        public int hardware_major;
        public int hardware_minor;
        public int bootloader_major;
        public int bootloader_minor;
        public long serialnumber;
        /// <summary>
        /// Preallocated with 8 entries so that the copy constructor and Equals can index 0 to 7 on
        /// a default-constructed message; fromBuffer replaces this array.
        /// </summary>
        public int[] options = new int[8];
        public int major;
        public int minor;
        public int patch;
        public int timestamp_year;
        public int timestamp_month;
        public int timestamp_day;
        public int timestamp_hour;
        public int timestamp_minute;

        public VersionMessage() {}
        /// <summary>
        /// The buffer must be exactly 32 bytes; a shorter or longer reply throws instead of being
        /// partly decoded.
        /// </summary>
        public VersionMessage(byte[] buffer) {
            if (buffer.Length != getSize()) throw new System.Exception("messagesize(" + getSize() + " bytes) not equal to buffersize(" + buffer.Length + " bytes)");
            fromBuffer(buffer, 0);
        }

        public VersionMessage(VersionMessage obj) {
                device = obj.device;
                hardware_major = obj.hardware_major;
                hardware_minor = obj.hardware_minor;
                bootloader_major = obj.bootloader_major;
                bootloader_minor = obj.bootloader_minor;
                serialnumber = obj.serialnumber;
                // A new array keeps the copy from sharing its options with the source, so changing
                // one does not change the other.
                options = new int[8];
                options[0] = obj.options[0];
                options[1] = obj.options[1];
                options[2] = obj.options[2];
                options[3] = obj.options[3];
                options[4] = obj.options[4];
                options[5] = obj.options[5];
                options[6] = obj.options[6];
                options[7] = obj.options[7];
                major = obj.major;
                minor = obj.minor;
                patch = obj.patch;
                timestamp_year = obj.timestamp_year;
                timestamp_month = obj.timestamp_month;
                timestamp_day = obj.timestamp_day;
                timestamp_hour = obj.timestamp_hour;
                timestamp_minute = obj.timestamp_minute;
        }

        public int getSize() {
            return SIZE;
        }

        public string getName() {
            return "VersionMessage";
        }

        public void fromBuffer(byte[] buffer, int position) {
            // Requires 32 bytes from position onward; for example, a 40-byte buffer accepts
            // positions 0 to 8.
            if(position + getSize() > buffer.Length) throw new System.Exception("buffersize(" + buffer.Length + " bytes) to small for message(" + getSize() + " bytes)");

            device = NumberConvert.getUInt32(buffer, position);
            position += 4;
            // The four one-byte version fields occupy offsets 4 to 7.
            hardware_major = NumberConvert.getUInt8(buffer, position);
            position += 1;
            hardware_minor = NumberConvert.getUInt8(buffer, position);
            position += 1;
            bootloader_major = NumberConvert.getUInt8(buffer, position);
            position += 1;
            bootloader_minor = NumberConvert.getUInt8(buffer, position);
            position += 1;
            // The serial number occupies offsets 8 to 11.
            serialnumber = NumberConvert.getUInt32(buffer, position);
            position += 4;
            // The options occupy offsets 12 to 19; the array returned here replaces the
            // preallocated one.
            options = NumberConvert.getUInt8Array(buffer, position, 8);
            position += 8;
            // Firmware major, minor and patch take 2 bytes each, at offsets 20, 22 and 24.
            major = NumberConvert.getUInt16(buffer, position);
            position += 2;
            minor = NumberConvert.getUInt16(buffer, position);
            position += 2;
            patch = NumberConvert.getUInt16(buffer, position);
            position += 2;
            // The year takes 2 bytes at offset 26; month, day, hour and minute take one byte each
            // at offsets 28 to 31, which uses up all 32 bytes.
            timestamp_year = NumberConvert.getUInt16(buffer, position);
            position += 2;
            timestamp_month = NumberConvert.getUInt8(buffer, position);
            position += 1;
            timestamp_day = NumberConvert.getUInt8(buffer, position);
            position += 1;
            timestamp_hour = NumberConvert.getUInt8(buffer, position);
            position += 1;
            timestamp_minute = NumberConvert.getUInt8(buffer, position);
            position += 1;
        }

        /// <summary>
        /// Writes the fields in the same order and widths that fromBuffer reads them, so its output
        /// decodes back into an equal message.
        /// </summary>
        public byte[] getBuffer() {
            List<byte> buffer = new List<byte>();

            buffer.AddRange(NumberConvert.toBufferUInt32(device));
            buffer.AddRange(NumberConvert.toBufferUInt8(hardware_major));
            buffer.AddRange(NumberConvert.toBufferUInt8(hardware_minor));
            buffer.AddRange(NumberConvert.toBufferUInt8(bootloader_major));
            buffer.AddRange(NumberConvert.toBufferUInt8(bootloader_minor));
            buffer.AddRange(NumberConvert.toBufferUInt32(serialnumber));
            buffer.AddRange(NumberConvert.toBufferUInt8(options));
            buffer.AddRange(NumberConvert.toBufferUInt16(major));
            buffer.AddRange(NumberConvert.toBufferUInt16(minor));
            buffer.AddRange(NumberConvert.toBufferUInt16(patch));
            buffer.AddRange(NumberConvert.toBufferUInt16(timestamp_year));
            buffer.AddRange(NumberConvert.toBufferUInt8(timestamp_month));
            buffer.AddRange(NumberConvert.toBufferUInt8(timestamp_day));
            buffer.AddRange(NumberConvert.toBufferUInt8(timestamp_hour));
            buffer.AddRange(NumberConvert.toBufferUInt8(timestamp_minute));
            return buffer.ToArray();
        }

        /// <summary>
        /// Compares every field, including each of the 8 options. A null obj throws
        /// NullReferenceException. This method does not override object.Equals, so code that calls
        /// Equals through object compares references instead.
        /// </summary>
        public bool Equals(VersionMessage obj) {
            if(device.Equals(obj.device)
                && hardware_major.Equals(obj.hardware_major)
                && hardware_minor.Equals(obj.hardware_minor)
                && bootloader_major.Equals(obj.bootloader_major)
                && bootloader_minor.Equals(obj.bootloader_minor)
                && serialnumber.Equals(obj.serialnumber)
                && options[0].Equals(obj.options[0])
                && options[1].Equals(obj.options[1])
                && options[2].Equals(obj.options[2])
                && options[3].Equals(obj.options[3])
                && options[4].Equals(obj.options[4])
                && options[5].Equals(obj.options[5])
                && options[6].Equals(obj.options[6])
                && options[7].Equals(obj.options[7])
                && major.Equals(obj.major)
                && minor.Equals(obj.minor)
                && patch.Equals(obj.patch)
                && timestamp_year.Equals(obj.timestamp_year)
                && timestamp_month.Equals(obj.timestamp_month)
                && timestamp_day.Equals(obj.timestamp_day)
                && timestamp_hour.Equals(obj.timestamp_hour)
                && timestamp_minute.Equals(obj.timestamp_minute))
                return true;
            return false;        }
        /// <summary>
        /// Always throws, so a VersionMessage gets its values only from a buffer or from a copy.
        /// </summary>
        public void setDefaultValues() {
            throw new System.Exception("No default values available for this message");
        }
    }
}
