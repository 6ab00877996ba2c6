/*
 * Decodes the 32-byte version block a bootloader reports. It holds a device id, hardware and
 * bootloader versions, a serial number, eight option bytes, a major.minor.patch version and a
 * timestamp down to the minute. fromBuffer reads the fields at fixed offsets and getBuffer writes
 * them back in the same order, so both must stay in step with the sum in getSize. The copy
 * constructor gives the copy its own options array, so changing one leaves the other untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace R3X_Dispatcher.communication.messages
{
    public class BootloaderVersionMessage
    {
        public static byte GETVERSION = 1;

        /// <summary>
        /// Declared long so the full range of a 4-byte unsigned value fits; an int cannot hold
        /// values above 2147483647.
        /// </summary>
        public long device;
        public int hardware_major;
        public int hardware_minor;
        public int bootloader_major;
        public int bootloader_minor;
        /// <summary>
        /// Also 4 bytes, and kept as a long for the same reason as device.
        /// </summary>
        public long serialnumber;
        /// <summary>
        /// Eight option bytes. fromBuffer replaces this array with the one NumberConvert returns
        /// rather than filling it.
        /// </summary>
        public int[] options = new int[8];
        public int major;
        public int minor;
        public int patch;
        /// <summary>
        /// The year takes 2 bytes; month, day, hour and minute take 1 byte each.
        /// </summary>
        public int timestamp_year;
        public int timestamp_month;
        public int timestamp_day;
        public int timestamp_hour;
        public int timestamp_minute;

        public BootloaderVersionMessage()
        {
        }

        public BootloaderVersionMessage(byte[] buffer)
        {
            // Needs exactly 32 bytes.
            if (buffer.Length != getSize())
            {
                throw new Exception("messagesize(" + getSize().ToString() + " bytes) not equal to buffersize(" + buffer.Length.ToString() + " bytes)");
            }
            fromBuffer(buffer, 0);
        }

        public BootloaderVersionMessage(BootloaderVersionMessage obj)
        {
            device = obj.device;
            hardware_major = obj.hardware_major;
            hardware_minor = obj.hardware_minor;
            bootloader_major = obj.bootloader_major;
            bootloader_minor = obj.bootloader_minor;
            serialnumber = obj.serialnumber;

            // A fresh array, so the copy and its source never share options. obj.options must have
            // at least eight entries.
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

        public static int getSize()
        {
            // Example: 4 + 4×1 + 4 + 8 + 3×2 + 2 + 4×1 = 32 bytes.
            return 4 + 1 + 1 + 1 + 1 + 4 + (1 * 8) + 2 + 2 + 2 + 2 + 1 + 1 + 1 + 1;
        }

        public void fromBuffer(byte[] buffer, int position)
        {
            if ((position + getSize()) > buffer.Length)
            {
                throw new Exception("buffersize(" + buffer.Length.ToString() + " bytes) to small for message(" + getSize().ToString() + " bytes)");
            }

            // Offsets relative to position: device 0–3, hardware major and minor 4–5, bootloader
            // major and minor 6–7, serialnumber 8–11.
            device = Plugin.communication.NumberConvert.getUInt32(buffer, position);
            position += 4;

            hardware_major = Plugin.communication.NumberConvert.getUInt8(buffer, position);
            position += 1;
            hardware_minor = Plugin.communication.NumberConvert.getUInt8(buffer, position);
            position += 1;
            bootloader_major = Plugin.communication.NumberConvert.getUInt8(buffer, position);
            position += 1;
            bootloader_minor = Plugin.communication.NumberConvert.getUInt8(buffer, position);
            position += 1;

            serialnumber = Plugin.communication.NumberConvert.getUInt32(buffer, position);
            position += 4;

            // Options occupy offsets 12–19.
            options = Plugin.communication.NumberConvert.getUInt8Array(buffer, position, 8);
            position += 1 * 8;

            // major is at 20–21, minor at 22–23, patch at 24–25.
            major = Plugin.communication.NumberConvert.getUInt16(buffer, position);
            position += 2;

            minor = Plugin.communication.NumberConvert.getUInt16(buffer, position);
            position += 2;

            patch = Plugin.communication.NumberConvert.getUInt16(buffer, position);
            position += 2;

            // The year is at 26–27, followed by month 28, day 29, hour 30 and minute 31.
            timestamp_year = Plugin.communication.NumberConvert.getUInt16(buffer, position);
            position += 2;
            timestamp_month = Plugin.communication.NumberConvert.getUInt8(buffer, position);
            position += 1;
            timestamp_day = Plugin.communication.NumberConvert.getUInt8(buffer, position);
            position += 1;
            timestamp_hour = Plugin.communication.NumberConvert.getUInt8(buffer, position);
            position += 1;
            timestamp_minute = Plugin.communication.NumberConvert.getUInt8(buffer, position);
            position += 1;
        }

        public byte[] getBuffer()
        {
            List<byte> buffer = new List<byte>();

            // device and serialnumber are each written as 4-byte values, matching the 4 bytes
            // getSize counts for them.
            buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt32(device));

            buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt8(hardware_major));
            buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt8(hardware_minor));
            buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt8(bootloader_major));
            buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt8(bootloader_minor));

            buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt32(serialnumber));

            // The whole options array goes in one call, after serialnumber and before major.
            buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt8(options));

            buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt16(major));
            buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt16(minor));
            buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt16(patch));

            buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt16(timestamp_year));
            buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt8(timestamp_month));
            buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt8(timestamp_day));
            buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt8(timestamp_hour));
            buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt8(timestamp_minute));

            return buffer.ToArray();
        }

        /// <summary>
        /// Options are compared element by element at indexes 0–7, so both arrays need at least
        /// eight entries or an index exception is thrown. Every other field is compared by value.
        /// </summary>
        public bool Equals(BootloaderVersionMessage obj)
        {
            if (
                    device.Equals(obj.device) &&

                    hardware_major.Equals(obj.hardware_major) &&
                    hardware_minor.Equals(obj.hardware_minor) &&
                    bootloader_major.Equals(obj.bootloader_major) &&
                    bootloader_minor.Equals(obj.bootloader_minor) &&

                    serialnumber.Equals(obj.serialnumber) &&

                    options[0].Equals(obj.options[0]) &&
                    options[1].Equals(obj.options[1]) &&
                    options[2].Equals(obj.options[2]) &&
                    options[3].Equals(obj.options[3]) &&
                    options[4].Equals(obj.options[4]) &&
                    options[5].Equals(obj.options[5]) &&
                    options[6].Equals(obj.options[6]) &&
                    options[7].Equals(obj.options[7]) &&

                    major.Equals(obj.major) &&
                    minor.Equals(obj.minor) &&
                    patch.Equals(obj.patch) &&

                    timestamp_year.Equals(obj.timestamp_year) &&
                    timestamp_month.Equals(obj.timestamp_month) &&
                    timestamp_day.Equals(obj.timestamp_day) &&
                    timestamp_hour.Equals(obj.timestamp_hour) &&
                    timestamp_minute.Equals(obj.timestamp_minute)

               )
            {
                return true;
            }
            return false;
        }
    }
}
