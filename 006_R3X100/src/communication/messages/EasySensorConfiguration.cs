/*
 * Holds sensor settings as a 5-byte record of uint8 fields: three reverse values, a deadband and a
 * lowpass selector. fromBuffer reads them one byte each in declaration order and getBuffer writes
 * them back in the same order, so a round trip restores equal fields. EasySystemConfiguration
 * embeds one of these as a 5-byte block inside its larger record, and fromObject copies field by
 * field.
 */
using STHCommunication.data;
using System;
using System.Collections.Generic;

namespace R3X_1_0_0.communication.messages
{
    public class EasySensorConfiguration : IMessageData, IDataSerialize
    {
        /// <summary>
        /// Five uint8 fields at one byte each make 5 bytes.
        /// </summary>
        public const int SIZE = 5;
        public const UInt32 CHECKSUM = 564049494;
        #region const Message Elements
        /// <summary>
        /// The reverse fields allow the full byte range 0..255. Nothing here narrows them to two
        /// states.
        /// </summary>
        public const string TYPE_reverse_aileron = "uint8";
        public const long MIN_reverse_aileron = 0;
        public const long MAX_reverse_aileron = 255;

        public const string TYPE_reverse_elevator = "uint8";
        public const long MIN_reverse_elevator = 0;
        public const long MAX_reverse_elevator = 255;

        public const string TYPE_reverse_rudder = "uint8";
        public const long MIN_reverse_rudder = 0;
        public const long MAX_reverse_rudder = 255;

        public const string TYPE_deadband = "uint8";
        public const long MIN_deadband = 0;
        public const long MAX_deadband = 100;

        public const string TYPE_lowpass = "uint8";
        /// <summary>
        /// lowpass has no MIN_/MAX_ pair; its allowed values are given as the string 1-6, which no
        /// method here parses or checks.
        /// </summary>
        public const string VALUES_lowpass = "1-6";


        #endregion
        #region Message Element Fields
        /// <summary>
        /// Every field starts at 0 after the parameterless constructor, since setDefaultValues
        /// supplies no other values.
        /// </summary>
        public int reverse_aileron;

        public int reverse_elevator;

        public int reverse_rudder;

        public int deadband;

        public int lowpass;

        #endregion
        #region Constructors
        public EasySensorConfiguration()
        {
        }
        /// <summary>
        /// Requires exactly 5 bytes. A null array throws NullReferenceException at the length
        /// check.
        /// </summary>
        public EasySensorConfiguration(byte[] buffer)
        {
            if (buffer.Length != getSize())
                throw new Exception("messagesize(" + getSize() + " bytes) not equal to buffersize(" + buffer.Length + " bytes)");
            fromBuffer(buffer, 0);
        }
        public EasySensorConfiguration(EasySensorConfiguration obj)
        {
            fromObject(obj);
        }
        #endregion
        #region Core message functions
        public string getName()
        {
            return "EasySensorConfiguration";
        }
        public int getSize()
        {
            return SIZE;
        }
        public void fromObject(Object obj)
        {
            if (!(obj is EasySensorConfiguration))
                throw new Exception("Wrong class type");
            fromObject((EasySensorConfiguration)obj);
        }
        /// <summary>
        /// Every field is an int, so this plain copy leaves no state shared with the source.
        /// </summary>
        public void fromObject(EasySensorConfiguration obj)
        {
            this.reverse_aileron = obj.reverse_aileron;
            this.reverse_elevator = obj.reverse_elevator;
            this.reverse_rudder = obj.reverse_rudder;
            this.deadband = obj.deadband;
            this.lowpass = obj.lowpass;
        }
        /// <summary>
        /// Offsets from position: reverse_aileron 0, reverse_elevator 1, reverse_rudder 2, deadband
        /// 3, lowpass 4. For a 5-byte buffer, position 0 passes and position 1 throws (1 + 5 = 6
        /// &gt; 5).
        /// </summary>
        public void fromBuffer(byte[] buffer, int position)
        {
            if ((position + getSize()) > buffer.Length)
                throw new Exception("buffersize(" + buffer.Length + " bytes) to small for message(" + getSize() + " bytes)");
            this.reverse_aileron = Plugin.communication.NumberConvert.getUInt8(buffer, position);
            position += 1;
            this.reverse_elevator = Plugin.communication.NumberConvert.getUInt8(buffer, position);
            position += 1;
            this.reverse_rudder = Plugin.communication.NumberConvert.getUInt8(buffer, position);
            position += 1;
            this.deadband = Plugin.communication.NumberConvert.getUInt8(buffer, position);
            position += 1;
            this.lowpass = Plugin.communication.NumberConvert.getUInt8(buffer, position);
            position += 1;
        }
        /// <summary>
        /// Writes one byte per field in the same order fromBuffer reads, with no range check on any
        /// value.
        /// </summary>
        public byte[] getBuffer()
        {
            List<byte> buffer = new List<byte>();

            buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt8(this.reverse_aileron));
            buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt8(this.reverse_elevator));
            buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt8(this.reverse_rudder));
            buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt8(this.deadband));
            buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt8(this.lowpass));

            return buffer.ToArray();
        }
        public override bool Equals(Object obj)
        {
            if (!(obj is EasySensorConfiguration))
                return false;
            return Equals((EasySensorConfiguration)obj);
        }

        /// <summary>
        /// Compares all five fields, stopping at the first mismatch. Passing null straight to this
        /// overload throws.
        /// </summary>
        public bool Equals(EasySensorConfiguration obj)
        {
            if (this.reverse_aileron.Equals(obj.reverse_aileron) &&
                this.reverse_elevator.Equals(obj.reverse_elevator) &&
                this.reverse_rudder.Equals(obj.reverse_rudder) &&
                this.deadband.Equals(obj.deadband) &&
                this.lowpass.Equals(obj.lowpass))
                return true;
            return false;
        }

        /// <summary>
        /// Always throws, so callers must set each field themselves.
        /// </summary>
        public void setDefaultValues()
        {
            throw new Exception("No default values available for this message");
        }
        #endregion
    }
}
