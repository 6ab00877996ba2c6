/*
 * Carries ten receiver settings as an 11-byte record: nine one-byte fields, plus deadband, which
 * takes two bytes as the third field. fromBuffer and getBuffer visit the fields in one fixed
 * order, and that order is the wire layout. Changing the order or a field width in one direction
 * means changing the other direction and SIZE to match. The byte-array constructor takes only a
 * buffer of exactly SIZE bytes. fromObject copies every field from another instance, Equals
 * compares every field by value, and setDefaultValues throws because this message has no defaults.
 */
using STHCommunication.data;
using Plugin.communication;
using System;
using System.Collections.Generic;

namespace R3X_1_0_0.communication.messages
{
    public class EasyRXConfiguration : IMessageData, IDataSerialize
    {
        /// <summary>
        /// This is the sum of the widths that fromBuffer reads: protocol 1 + diversity 1 + deadband
        /// 2 + seven channel bytes = 11.
        /// </summary>
        public const int SIZE = 11;
        public const UInt32 CHECKSUM = 2179701855;
        /// <summary>
        /// The TYPE_, VALUES_, MIN_ and MAX_ constants describe each field for code outside this
        /// class. No method here checks a value against them.
        /// </summary>
        public const string TYPE_protocol = "uint8"; public const string VALUES_protocol = "0,3-9";
        public const string TYPE_diversity = "uint8"; public const long MIN_diversity = 0; public const long MAX_diversity = 255;
        public const string TYPE_deadband = "uint16"; public const long MIN_deadband = 10; public const long MAX_deadband = 100;
        public const string TYPE_gain_channel = "uint8"; public const string VALUES_gain_channel = "18,0-17";
        public const string TYPE_gain_channel_elevator = "uint8"; public const string VALUES_gain_channel_elevator = "18,0-17";
        public const string TYPE_gain_channel_rudder = "uint8"; public const string VALUES_gain_channel_rudder = "18,0-17";
        public const string TYPE_trim_channel_aileron = "uint8"; public const string VALUES_trim_channel_aileron = "18,0-17";
        public const string TYPE_trim_channel_elevator = "uint8"; public const string VALUES_trim_channel_elevator = "18,0-17";
        public const string TYPE_trim_channel_rudder = "uint8"; public const string VALUES_trim_channel_rudder = "18,0-17";
        public const string TYPE_rescue_channel = "uint8"; public const string VALUES_rescue_channel = "18,0-17";

        /// <summary>
        /// Fields are held as int, while the wire uses the narrower widths named by the TYPE_
        /// constants. So a value held in memory can be wider than its wire slot.
        /// </summary>
        public int protocol;
        public int diversity;
        public int deadband;
        public int gain_channel;
        public int gain_channel_elevator;
        public int gain_channel_rudder;
        public int trim_channel_aileron;
        public int trim_channel_elevator;
        public int trim_channel_rudder;
        public int rescue_channel;

        #region constructors
        public EasyRXConfiguration() { }
        public EasyRXConfiguration(byte[] buffer)
        {
            // The buffer length must be exactly 11; fromBuffer then starts at offset 0.
            if (buffer.Length != getSize()) throw (new Exception("messagesize(" + getSize() + " bytes) not equal to buffersize(" + buffer.Length + " bytes)"));
            fromBuffer(buffer, 0);
        }
        public EasyRXConfiguration(EasyRXConfiguration obj) { fromObject(obj); }
        #endregion

        #region get properties
        public string getName()
        {
            return "EasyRXConfiguration";
        }
        public int getSize()
        {
            return SIZE;
        }

        #endregion

        #region converting
        /// <summary>
        /// Entry point for callers holding an untyped reference. Any object that is not an
        /// EasyRXConfiguration, null included, throws before any field is changed.
        /// </summary>
        public void fromObject(object obj)
        {
            if (!(obj is EasyRXConfiguration)) throw (new Exception("Wrong class type"));
            fromObject((EasyRXConfiguration)obj);
        }
        /// <summary>
        /// Copies all ten fields. A new field has to be added here and in fromBuffer, getBuffer and
        /// Equals.
        /// </summary>
        public void fromObject(EasyRXConfiguration obj)
        {
            this.protocol = obj.protocol;
            this.diversity = obj.diversity;
            this.deadband = obj.deadband;
            this.gain_channel = obj.gain_channel;
            this.gain_channel_elevator = obj.gain_channel_elevator;
            this.gain_channel_rudder = obj.gain_channel_rudder;
            this.trim_channel_aileron = obj.trim_channel_aileron;
            this.trim_channel_elevator = obj.trim_channel_elevator;
            this.trim_channel_rudder = obj.trim_channel_rudder;
            this.rescue_channel = obj.rescue_channel;
        }
        /// <summary>
        /// Reads fields starting at position. The buffer may be longer than SIZE, so a record can
        /// be taken from the middle of a larger frame.
        /// </summary>
        public void fromBuffer(byte[] buffer, int position)
        {
            // Example: a 20-byte frame with position 9 passes because 9 + 11 = 20, while position
            // 10 throws. Nothing is written before this check.
            if (position + getSize() > buffer.Length) throw (new Exception("buffersize(" + buffer.Length + " bytes) to small for message(" + getSize() + " bytes)"));
            this.protocol = NumberConvert.getUInt8(buffer, position++);
            this.diversity = NumberConvert.getUInt8(buffer, position++);
            // deadband spans two bytes, so position moves by 2 here instead of the single
            // post-increment. The next field, gain_channel, therefore starts at record offset 4.
            this.deadband = NumberConvert.getUInt16(buffer, position); position += 2;
            this.gain_channel = NumberConvert.getUInt8(buffer, position++);
            this.gain_channel_elevator = NumberConvert.getUInt8(buffer, position++);
            this.gain_channel_rudder = NumberConvert.getUInt8(buffer, position++);
            this.trim_channel_aileron = NumberConvert.getUInt8(buffer, position++);
            this.trim_channel_elevator = NumberConvert.getUInt8(buffer, position++);
            this.trim_channel_rudder = NumberConvert.getUInt8(buffer, position++);
            this.rescue_channel = NumberConvert.getUInt8(buffer, position++);
        }
        public byte[] getBuffer()
        {
            // Appends the fields in the same order and widths that fromBuffer reads. The result
            // round-trips through the byte-array constructor.
            List<byte> buffer = new List<byte>();
            buffer.AddRange(NumberConvert.toBufferUInt8(this.protocol));
            buffer.AddRange(NumberConvert.toBufferUInt8(this.diversity));
            // Two bytes here keep the layout in step with the getUInt16 read in fromBuffer.
            buffer.AddRange(NumberConvert.toBufferUInt16(this.deadband));
            buffer.AddRange(NumberConvert.toBufferUInt8(this.gain_channel));
            buffer.AddRange(NumberConvert.toBufferUInt8(this.gain_channel_elevator));
            buffer.AddRange(NumberConvert.toBufferUInt8(this.gain_channel_rudder));
            buffer.AddRange(NumberConvert.toBufferUInt8(this.trim_channel_aileron));
            buffer.AddRange(NumberConvert.toBufferUInt8(this.trim_channel_elevator));
            buffer.AddRange(NumberConvert.toBufferUInt8(this.trim_channel_rudder));
            buffer.AddRange(NumberConvert.toBufferUInt8(this.rescue_channel));
            return buffer.ToArray();
        }
        public override bool Equals(object obj)
        {
            // Objects of another type and null give false. Objects of the same type go on to the
            // field-by-field comparison.
            return (obj is EasyRXConfiguration && Equals((EasyRXConfiguration)obj));
        }
        public bool Equals(EasyRXConfiguration obj)
        {
            // All ten fields must match. The && chain stops at the first field that differs.
            if (
                this.protocol.Equals(obj.protocol) &&
                this.diversity.Equals(obj.diversity) &&
                this.deadband.Equals(obj.deadband) &&
                this.gain_channel.Equals(obj.gain_channel) &&
                this.gain_channel_elevator.Equals(obj.gain_channel_elevator) &&
                this.gain_channel_rudder.Equals(obj.gain_channel_rudder) &&
                this.trim_channel_aileron.Equals(obj.trim_channel_aileron) &&
                this.trim_channel_elevator.Equals(obj.trim_channel_elevator) &&
                this.trim_channel_rudder.Equals(obj.trim_channel_rudder) &&
                this.rescue_channel.Equals(obj.rescue_channel)
              ) return true;
            return false;
        }

        public void setDefaultValues()
        {
            // No defaults exist for this message, so any caller of this method gets an exception.
            throw new Exception("No default values available for this message");
        }
        #endregion
    }
}
