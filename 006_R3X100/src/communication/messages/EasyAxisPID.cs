/*
 * Holds the gain settings of one axis as an 8-byte record: three uint8 gains, a uint32 i_max and a
 * final uint8 d_gain. fromBuffer reads these at fixed offsets and getBuffer writes them in the
 * same order, so a round trip gives equal fields. EasyAxisConfiguration embeds one as its first 8
 * bytes and copies it with the copy constructor here.
 */
using STHCommunication.data;
using System;
using System.Collections.Generic;

namespace R3X_1_0_0.communication.messages
{
    public class EasyAxisPID : IMessageData, IDataSerialize
    {
        /// <summary>
        /// 1 + 1 + 1 + 4 + 1 = 8 bytes. i_max is the only multi-byte field and sits at offset 3.
        /// </summary>
        public const int SIZE = 8;
        public const UInt32 CHECKSUM = 2936187282;
        #region const Message Elements
        public const string TYPE_gain = "uint8";
        public const long MIN_gain = 0;
        public const long MAX_gain = 100;

        public const string TYPE_p_gain = "uint8";
        public const long MIN_p_gain = 0;
        public const long MAX_p_gain = 100;

        public const string TYPE_i_gain = "uint8";
        public const long MIN_i_gain = 0;
        public const long MAX_i_gain = 100;

        /// <summary>
        /// The limit of 90000 does not fit in 16 bits, so this field needs the uint32 wire type.
        /// None of the methods here enforces the limit.
        /// </summary>
        public const string TYPE_i_max = "uint32";
        public const long MIN_i_max = 0;
        public const long MAX_i_max = 90000;

        public const string TYPE_d_gain = "uint8";
        public const long MIN_d_gain = 0;
        public const long MAX_d_gain = 100;


        #endregion
        #region Message Element Fields
        public int gain;

        public int p_gain;

        public int i_gain;

        /// <summary>
        /// Declared long rather than int so that the full uint32 range 0..4294967295 fits without
        /// going negative.
        /// </summary>
        public long i_max;

        public int d_gain;

        #endregion
        #region Constructors
        public EasyAxisPID()
        {
        }
        /// <summary>
        /// Requires exactly 8 bytes. A shorter or longer array throws before any field is read.
        /// </summary>
        public EasyAxisPID(byte[] buffer)
        {
            if (buffer.Length != getSize())
                throw new Exception("messagesize(" + getSize() + " bytes) not equal to buffersize(" + buffer.Length + " bytes)");
            fromBuffer(buffer, 0);
        }
        public EasyAxisPID(EasyAxisPID obj)
        {
            fromObject(obj);
        }
        #endregion
        #region Core message functions
        public string getName()
        {
            return "EasyAxisPID";
        }
        public int getSize()
        {
            return SIZE;
        }
        public void fromObject(Object obj)
        {
            if (!(obj is EasyAxisPID))
                throw new Exception("Wrong class type");
            fromObject((EasyAxisPID)obj);
        }
        /// <summary>
        /// Every field is a value type, so this plain copy leaves no state shared with the source.
        /// </summary>
        public void fromObject(EasyAxisPID obj)
        {
            this.gain = obj.gain;
            this.p_gain = obj.p_gain;
            this.i_gain = obj.i_gain;
            this.i_max = obj.i_max;
            this.d_gain = obj.d_gain;
        }
        /// <summary>
        /// Offsets from position: gain 0, p_gain 1, i_gain 2, i_max 3-6, d_gain 7. Throws when
        /// fewer than 8 bytes remain. position is local, so the caller advances its own offset.
        /// </summary>
        public void fromBuffer(byte[] buffer, int position)
        {
            if ((position + getSize()) > buffer.Length)
                throw new Exception("buffersize(" + buffer.Length + " bytes) to small for message(" + getSize() + " bytes)");
            this.gain = Plugin.communication.NumberConvert.getUInt8(buffer, position);
            position += 1;
            this.p_gain = Plugin.communication.NumberConvert.getUInt8(buffer, position);
            position += 1;
            this.i_gain = Plugin.communication.NumberConvert.getUInt8(buffer, position);
            position += 1;
            this.i_max = Plugin.communication.NumberConvert.getUInt32(buffer, position);
            position += 4;
            this.d_gain = Plugin.communication.NumberConvert.getUInt8(buffer, position);
            position += 1;
        }
        /// <summary>
        /// The write order mirrors fromBuffer. Changing one without the other shifts every later
        /// field.
        /// </summary>
        public byte[] getBuffer()
        {
            List<byte> buffer = new List<byte>();

            buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt8(this.gain));
            buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt8(this.p_gain));
            buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt8(this.i_gain));
            buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt32(this.i_max));
            buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt8(this.d_gain));

            return buffer.ToArray();
        }
        public override bool Equals(Object obj)
        {
            if (!(obj is EasyAxisPID))
                return false;
            return Equals((EasyAxisPID)obj);
        }

        /// <summary>
        /// Field-by-field comparison that stops at the first mismatch. Passing null straight to
        /// this overload throws NullReferenceException.
        /// </summary>
        public bool Equals(EasyAxisPID obj)
        {
            if (this.gain.Equals(obj.gain) &&
                this.p_gain.Equals(obj.p_gain) &&
                this.i_gain.Equals(obj.i_gain) &&
                this.i_max.Equals(obj.i_max) &&
                this.d_gain.Equals(obj.d_gain))
                return true;
            return false;
        }

        /// <summary>
        /// Always throws. A new instance otherwise has every gain and i_max at 0.
        /// </summary>
        public void setDefaultValues()
        {
            throw new Exception("No default values available for this message");
        }
        #endregion
    }
}
