/*
 * Represents the whole easy configuration as one 268-byte block and converts between its fields
 * and those bytes. A header of version, is_default, configlevel and language comes first. The
 * receiver, telemetry and sensor blocks follow, then the servo frequency and flag, sixteen servo
 * blocks and an OSD block, each nested block read and written by its own class. fromBuffer steps
 * through that layout with fixed byte advances, and getBuffer appends the same pieces in the same
 * order. fromObject builds new nested instances from another configuration.
 */
using STHCommunication.data;
using System;
using System.Collections.Generic;

namespace R3X_1_0_0.communication.messages
{
    public class EasySystemConfiguration : IMessageData, IDataSerialize
    {
        /// <summary>
        /// Names the values 1-3 listed for configlevel. The field itself is a plain int, not this
        /// enum.
        /// </summary>
        public enum CONFIG_LEVEL
        {
            MINIMUM = 1,
            NORMAL = 2,
            MAXIMUM = 3
        };
        /// <summary>
        /// Named codes that match VALUES_language 1-2. Like configlevel, the language field stays
        /// an int.
        /// </summary>
        public enum LANG
        {
            GERMAN = 1,
            ENGLISH = 2
        };
        /// <summary>
        /// 268 = 5 header bytes + 11 rx + 1 telemetry_type + 31 telemetry_msb + 3 telemetry_hott +
        /// 5 sensor + 2 servofrequency + 1 servo_allow_flaps + 16 × 13 servo + 1 osd. Every advance
        /// in fromBuffer must keep to this sum.
        /// </summary>
        public const int SIZE = 268;
		/// <summary>
		/// Written into a fresh instance's version field. fromBuffer overwrites version with
		/// whatever the buffer holds and never compares it to this constant.
		/// </summary>
		public const int VERSION = 1;
        public const UInt32 CHECKSUM = 3250584011;
        #region const Message Elements
        public const string TYPE_version = "uint16";

        public const string TYPE_is_default = "uint8";
        public const long MIN_is_default = 0;
        public const long MAX_is_default = 255;

        public const string TYPE_configlevel = "uint8";
        /// <summary>
        /// configlevel, language and telemetry_type carry a VALUES_ string instead of a MIN_/MAX_
        /// pair, and nothing here parses it.
        /// </summary>
        public const string VALUES_configlevel = "1-3";

        public const string TYPE_language = "uint8";
        public const string VALUES_language = "1-2";

        public const string TYPE_rx = "EasyRXConfiguration";

        public const string TYPE_telemetry_type = "uint8";
        public const string VALUES_telemetry_type = "0-3";

        public const string TYPE_telemetry_msb = "EasyTelemetryMSBConfiguration";

        public const string TYPE_telemetry_hott = "EasyTelemetryHOTTConfiguration";

        public const string TYPE_sensor = "EasySensorConfiguration";

        public const string TYPE_servofrequency = "uint16";
        /// <summary>
        /// A list of allowed values, not a range. Each fits in the uint16 wire type, since the
        /// largest, 40000, is at most 65535.
        /// </summary>
        public const string VALUES_servofrequency = "40000,16666,10000,6006";

        public const string TYPE_servo_allow_flaps = "uint8";
        public const long MIN_servo_allow_flaps = 0;
        public const long MAX_servo_allow_flaps = 255;

        public const string TYPE_servo = "EasyServoConfiguration";

        public const string TYPE_osd = "EasyOSDConfiguration";
        #endregion

        #region const communication commands
        /// <summary>
        /// Command bytes 11 to 14 are kept with this message. They are not part of the 268-byte
        /// layout.
        /// </summary>
        public const byte GET_EASYCONFIG = 11;
        public const byte SET_EASYCONFIG = 12;
        public const byte SAVE_EASYCONFIG = 13;
        public const byte RESET_EASYCONFIG = 14;
        #endregion
        #region Message Element Fields
        /// <summary>
        /// A new instance starts with version = VERSION and every other scalar field at 0.
        /// </summary>
        public int version = VERSION;

        public int is_default;

        public int configlevel;

        public int language;

        public EasyRXConfiguration rx = new EasyRXConfiguration();

        /// <summary>
        /// A single byte of its own. Both telemetry blocks are read and written whatever its value
        /// is.
        /// </summary>
        public int telemetry_type;

        public EasyTelemetryMSBConfiguration telemetry_msb = new EasyTelemetryMSBConfiguration();

        public EasyTelemetryHOTTConfiguration telemetry_hott = new EasyTelemetryHOTTConfiguration();

        public EasySensorConfiguration sensor = new EasySensorConfiguration();

        public int servofrequency;

        public int servo_allow_flaps;

        /// <summary>
        /// Sixteen ready-made entries, so fromBuffer can fill each in place. The serializing and
        /// comparing methods index 0-15 directly and need at least 16 elements.
        /// </summary>
        public EasyServoConfiguration[] servo = { new EasyServoConfiguration(), new EasyServoConfiguration(), new EasyServoConfiguration(), new EasyServoConfiguration(),
                                           new EasyServoConfiguration(), new EasyServoConfiguration(), new EasyServoConfiguration(), new EasyServoConfiguration(), new EasyServoConfiguration(),
                                           new EasyServoConfiguration(), new EasyServoConfiguration(), new EasyServoConfiguration(), new EasyServoConfiguration(), new EasyServoConfiguration(),
                                           new EasyServoConfiguration(), new EasyServoConfiguration()};

        public EasyOSDConfiguration osd = new EasyOSDConfiguration();

        #endregion
        #region Constructors
        public EasySystemConfiguration()
        {
        }
        /// <summary>
        /// Requires exactly SIZE bytes, so a record shorter or longer than 268 bytes throws before
        /// anything is read.
        /// </summary>
        public EasySystemConfiguration(byte[] buffer)
        {
            if (buffer.Length != getSize())
                throw new Exception("messagesize(" + getSize() + " bytes) not equal to buffersize(" + buffer.Length + " bytes)");
            fromBuffer(buffer, 0);
        }
        public EasySystemConfiguration(EasySystemConfiguration obj)
        {
            fromObject(obj);
        }
        #endregion
        #region Core message functions
        public string getName()
        {
            return "EasySystemConfiguration";
        }
        public int getSize()
        {
            return SIZE;
        }
        public void fromObject(Object obj)
        {
            if (!(obj is EasySystemConfiguration))
                throw new Exception("Wrong class type");
            fromObject((EasySystemConfiguration)obj);
        }
        /// <summary>
        /// Every nested block is a new instance built from the source's block instead of a shared
        /// reference. servo becomes a new 16-slot array filled entry by entry. A source whose servo
        /// array has fewer than 16 entries throws IndexOutOfRangeException.
        /// </summary>
        public void fromObject(EasySystemConfiguration obj)
        {
            this.version = obj.version;
            this.is_default = obj.is_default;
            this.configlevel = obj.configlevel;
            this.language = obj.language;
            this.rx = new EasyRXConfiguration(obj.rx);
            this.telemetry_type = obj.telemetry_type;
            this.telemetry_msb = new EasyTelemetryMSBConfiguration(obj.telemetry_msb);
            this.telemetry_hott = new EasyTelemetryHOTTConfiguration(obj.telemetry_hott);
            this.sensor = new EasySensorConfiguration(obj.sensor);
            this.servofrequency = obj.servofrequency;
            this.servo_allow_flaps = obj.servo_allow_flaps;
            this.servo = new EasyServoConfiguration[16];
            this.servo[0] = new EasyServoConfiguration(obj.servo[0]);
            this.servo[1] = new EasyServoConfiguration(obj.servo[1]);
            this.servo[2] = new EasyServoConfiguration(obj.servo[2]);
            this.servo[3] = new EasyServoConfiguration(obj.servo[3]);
            this.servo[4] = new EasyServoConfiguration(obj.servo[4]);
            this.servo[5] = new EasyServoConfiguration(obj.servo[5]);
            this.servo[6] = new EasyServoConfiguration(obj.servo[6]);
            this.servo[7] = new EasyServoConfiguration(obj.servo[7]);
            this.servo[8] = new EasyServoConfiguration(obj.servo[8]);
            this.servo[9] = new EasyServoConfiguration(obj.servo[9]);
            this.servo[10] = new EasyServoConfiguration(obj.servo[10]);
            this.servo[11] = new EasyServoConfiguration(obj.servo[11]);
            this.servo[12] = new EasyServoConfiguration(obj.servo[12]);
            this.servo[13] = new EasyServoConfiguration(obj.servo[13]);
            this.servo[14] = new EasyServoConfiguration(obj.servo[14]);
            this.servo[15] = new EasyServoConfiguration(obj.servo[15]);
            this.osd = new EasyOSDConfiguration(obj.osd);
        }
        /// <summary>
        /// Checks once that SIZE bytes are available, then reads each piece at a running offset,
        /// and the nested fromBuffer calls check again themselves. The advances for the nested
        /// blocks (11, 31, 3, 5, 13, 1) are fixed here rather than taken from those classes, so
        /// they must equal the byte counts those classes read.
        /// </summary>
        public void fromBuffer(byte[] buffer, int position)
        {
            if ((position + getSize()) > buffer.Length)
                throw new Exception("buffersize(" + buffer.Length + " bytes) to small for message(" + getSize() + " bytes)");

            this.version = Plugin.communication.NumberConvert.getUInt16(buffer, position);
            position += 2;
            this.is_default = Plugin.communication.NumberConvert.getUInt8(buffer, position);
            position += 1;

            this.configlevel = Plugin.communication.NumberConvert.getUInt8(buffer, position);
            position += 1;

            this.language = Plugin.communication.NumberConvert.getUInt8(buffer, position);
            position += 1;

            // rx starts at offset 5 and spans 11 bytes, which puts telemetry_type at offset 16.
            this.rx.fromBuffer(buffer, position);
            position += 11;

            this.telemetry_type = Plugin.communication.NumberConvert.getUInt8(buffer, position);
            position += 1;

            // telemetry_msb covers offsets 17-47 and telemetry_hott covers 48-50.
            this.telemetry_msb.fromBuffer(buffer, position);
            position += 31;

            this.telemetry_hott.fromBuffer(buffer, position);
            position += 3;

            // sensor sits at offsets 51-55, matching EasySensorConfiguration.SIZE of 5.
            this.sensor.fromBuffer(buffer, position);
            position += 5;

            // servofrequency is at offsets 56-57 and servo_allow_flaps at 58.
            this.servofrequency = Plugin.communication.NumberConvert.getUInt16(buffer, position);
            position += 2;

            this.servo_allow_flaps = Plugin.communication.NumberConvert.getUInt8(buffer, position);
            position += 1;

            // Servo block n starts at 59 + 13 × n. For example, servo[15] starts at 59 + 195 = 254
            // and ends at 266.
            this.servo[0].fromBuffer(buffer, position);
            position += 13;
            this.servo[1].fromBuffer(buffer, position);
            position += 13;
            this.servo[2].fromBuffer(buffer, position);
            position += 13;
            this.servo[3].fromBuffer(buffer, position);
            position += 13;
            this.servo[4].fromBuffer(buffer, position);
            position += 13;
            this.servo[5].fromBuffer(buffer, position);
            position += 13;
            this.servo[6].fromBuffer(buffer, position);
            position += 13;
            this.servo[7].fromBuffer(buffer, position);
            position += 13;
            this.servo[8].fromBuffer(buffer, position);
            position += 13;
            this.servo[9].fromBuffer(buffer, position);
            position += 13;
            this.servo[10].fromBuffer(buffer, position);
            position += 13;
            this.servo[11].fromBuffer(buffer, position);
            position += 13;
            this.servo[12].fromBuffer(buffer, position);
            position += 13;
            this.servo[13].fromBuffer(buffer, position);
            position += 13;
            this.servo[14].fromBuffer(buffer, position);
            position += 13;
            this.servo[15].fromBuffer(buffer, position);
            position += 13;
            // The OSD block is read at offset 267, the last byte of the 268-byte record.
            this.osd.fromBuffer(buffer, position);
            position += 1;
        }
        /// <summary>
        /// Appends the pieces in fromBuffer's order. The result is SIZE bytes long only when each
        /// nested getBuffer and converter returns the width fromBuffer assumes for it.
        /// </summary>
        public byte[] getBuffer()
        {
            List<byte> buffer = new List<byte>();

            buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt16(version));
            buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt8(is_default));
            buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt8(configlevel));
            buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt8(language));
            buffer.AddRange(rx.getBuffer());
            buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt8(telemetry_type));
            buffer.AddRange(telemetry_msb.getBuffer());
            buffer.AddRange(telemetry_hott.getBuffer());
            buffer.AddRange(sensor.getBuffer());
            buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt16(servofrequency));
            buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt8(servo_allow_flaps));
            buffer.AddRange(servo[0].getBuffer());
            buffer.AddRange(servo[1].getBuffer());
            buffer.AddRange(servo[2].getBuffer());
            buffer.AddRange(servo[3].getBuffer());
            buffer.AddRange(servo[4].getBuffer());
            buffer.AddRange(servo[5].getBuffer());
            buffer.AddRange(servo[6].getBuffer());
            buffer.AddRange(servo[7].getBuffer());
            buffer.AddRange(servo[8].getBuffer());
            buffer.AddRange(servo[9].getBuffer());
            buffer.AddRange(servo[10].getBuffer());
            buffer.AddRange(servo[11].getBuffer());
            buffer.AddRange(servo[12].getBuffer());
            buffer.AddRange(servo[13].getBuffer());
            buffer.AddRange(servo[14].getBuffer());
            buffer.AddRange(servo[15].getBuffer());
            buffer.AddRange(osd.getBuffer());

            return buffer.ToArray();
        }
        public override bool Equals(Object obj)
        {
            if (!(obj is EasySystemConfiguration))
                return false;
            return Equals((EasySystemConfiguration)obj);
        }

        /// <summary>
        /// Compares each header field, each nested block and all sixteen servo entries through
        /// their own Equals, stopping at the first mismatch. Passing null straight to this overload
        /// throws.
        /// </summary>
        public bool Equals(EasySystemConfiguration obj)
        {
            if (this.version.Equals(obj.version) &&
                this.is_default.Equals(obj.is_default) &&
                this.configlevel.Equals(obj.configlevel) &&
                this.language.Equals(obj.language) &&
                this.rx.Equals(obj.rx) &&
                this.telemetry_type.Equals(obj.telemetry_type) &&
                this.telemetry_msb.Equals(obj.telemetry_msb) &&
                this.telemetry_hott.Equals(obj.telemetry_hott) &&
                this.sensor.Equals(obj.sensor) &&
                this.servofrequency.Equals(obj.servofrequency) &&
                this.servo_allow_flaps.Equals(obj.servo_allow_flaps) &&
                this.servo[0].Equals(obj.servo[0]) &&
                this.servo[1].Equals(obj.servo[1]) &&
                this.servo[2].Equals(obj.servo[2]) &&
                this.servo[3].Equals(obj.servo[3]) &&
                this.servo[4].Equals(obj.servo[4]) &&
                this.servo[5].Equals(obj.servo[5]) &&
                this.servo[6].Equals(obj.servo[6]) &&
                this.servo[7].Equals(obj.servo[7]) &&
                this.servo[8].Equals(obj.servo[8]) &&
                this.servo[9].Equals(obj.servo[9]) &&
                this.servo[10].Equals(obj.servo[10]) &&
                this.servo[11].Equals(obj.servo[11]) &&
                this.servo[12].Equals(obj.servo[12]) &&
                this.servo[13].Equals(obj.servo[13]) &&
                this.servo[14].Equals(obj.servo[14]) &&
                this.servo[15].Equals(obj.servo[15]) &&
                this.osd.Equals(obj.osd))
                return true;
            return false;
        }

        /// <summary>
        /// Always throws. A new instance has only version preset, to VERSION.
        /// </summary>
        public void setDefaultValues()
        {
            throw new Exception("No default values available for this message");
        }
        #endregion
    }
}
