/*
 * Holds one axis's control settings as a 17-byte record and converts between its fields and those
 * bytes. The first 8 bytes are a nested EasyAxisPID, which reads and writes itself. Two uint16
 * fields and five uint8 fields follow in declaration order. fromBuffer and getBuffer walk the same
 * field order, so a buffer made by getBuffer reads back into equal fields. fromObject and the copy
 * constructor give the copy its own EasyAxisPID, and no method here checks a value against the
 * TYPE_/MIN_/MAX_ constants.
 */
using STHCommunication.data;
using System;
using System.Collections.Generic;

namespace R3X_1_0_0.communication.messages
{
    public class EasyAxisConfiguration : IMessageData, IDataSerialize
    {
        /// <summary>
        /// Wire size: 8 (pid) + 2 + 2 (two uint16) + 5 × 1 (five uint8) = 17. The offsets advanced
        /// in fromBuffer must add up to this number.
        /// </summary>
        public const int SIZE = 17;
        public const UInt32 CHECKSUM = 4207328556;
        #region const Message Elements
        public const string TYPE_pid = "EasyAxisPID";

        public const string TYPE_gain_fadeout = "uint16";
        public const long MIN_gain_fadeout = 0;
        public const long MAX_gain_fadeout = 500;

        public const string TYPE_direct_part = "uint16";
        public const long MIN_direct_part = 0;
        public const long MAX_direct_part = 100;

        public const string TYPE_i_limit_per_gain = "uint8";
        public const long MIN_i_limit_per_gain = 0;
        public const long MAX_i_limit_per_gain = 255;

        public const string TYPE_i_decay = "uint8";
        public const long MIN_i_decay = 0;
        public const long MAX_i_decay = 100;

        public const string TYPE_i_decay_speed = "uint8";
        public const long MIN_i_decay_speed = 1;
        public const long MAX_i_decay_speed = 100;

        public const string TYPE_i_decay_speed_delay = "uint8";
        public const long MIN_i_decay_speed_delay = 1;
        public const long MAX_i_decay_speed_delay = 100;

        public const string TYPE_input_smoothing = "uint8";
        public const long MIN_input_smoothing = 1;
        public const long MAX_input_smoothing = 200;


        #endregion
        #region Message Element Fields
        /// <summary>
        /// Starts as a fresh instance so fromBuffer can fill it in place; fromObject replaces it
        /// with a new copy instead of sharing the source's pid.
        /// </summary>
        public EasyAxisPID pid = new EasyAxisPID();

        /// <summary>
        /// The uint16 and uint8 wire values are held in int, which covers 0..65535 with no sign
        /// trouble.
        /// </summary>
        public int gain_fadeout;

        public int direct_part;

        public int i_limit_per_gain;

        public int i_decay;

        public int i_decay_speed;

        public int i_decay_speed_delay;

        public int input_smoothing;

        #endregion
        #region Constructors
        public EasyAxisConfiguration()
        {
        }
        /// <summary>
        /// Demands a buffer of exactly SIZE bytes, which is stricter than fromBuffer, where
        /// trailing data is allowed. A null buffer throws NullReferenceException at the length
        /// check.
        /// </summary>
        public EasyAxisConfiguration(byte[] buffer)
        {
            if (buffer.Length != getSize())
                throw new Exception("messagesize(" + getSize() + " bytes) not equal to buffersize(" + buffer.Length + " bytes)");
            fromBuffer(buffer, 0);
        }
        public EasyAxisConfiguration(EasyAxisConfiguration obj)
        {
            fromObject(obj);
        }
        #endregion
        #region Core message functions
        public string getName()
        {
            return "EasyAxisConfiguration";
        }
        public int getSize()
        {
            return SIZE;
        }
        public void fromObject(Object obj)
        {
            if (!(obj is EasyAxisConfiguration))
                throw new Exception("Wrong class type");
            fromObject((EasyAxisConfiguration)obj);
        }
        /// <summary>
        /// pid is rebuilt through the EasyAxisPID copy constructor, so the two configurations never
        /// share a pid object; the other fields are plain value copies.
        /// </summary>
        public void fromObject(EasyAxisConfiguration obj)
        {
            this.pid = new EasyAxisPID(obj.pid);
            this.gain_fadeout = obj.gain_fadeout;
            this.direct_part = obj.direct_part;
            this.i_limit_per_gain = obj.i_limit_per_gain;
            this.i_decay = obj.i_decay;
            this.i_decay_speed = obj.i_decay_speed;
            this.i_decay_speed_delay = obj.i_decay_speed_delay;
            this.input_smoothing = obj.input_smoothing;
        }
        /// <summary>
        /// Accepts any buffer with at least SIZE bytes from position. For a 20-byte buffer,
        /// position 3 passes (3 + 17 = 20) and position 4 throws (21 &gt; 20). position is a local
        /// copy, so a caller reading several records must advance its own offset by SIZE.
        /// </summary>
        public void fromBuffer(byte[] buffer, int position)
        {
            if ((position + getSize()) > buffer.Length)
                throw new Exception("buffersize(" + buffer.Length + " bytes) to small for message(" + getSize() + " bytes)");
            this.pid.fromBuffer(buffer, position);
            // The PID block takes EasyAxisPID.SIZE = 8 bytes (offsets 0-7), so gain_fadeout starts
            // at offset 8 and direct_part at 10.
            position += 8;

            this.gain_fadeout = Plugin.communication.NumberConvert.getUInt16(buffer, position);
            position += 2;

            this.direct_part = Plugin.communication.NumberConvert.getUInt16(buffer, position);
            position += 2;

            this.i_limit_per_gain = Plugin.communication.NumberConvert.getUInt8(buffer, position);
            position += 1;

            this.i_decay = Plugin.communication.NumberConvert.getUInt8(buffer, position);
            position += 1;

            this.i_decay_speed = Plugin.communication.NumberConvert.getUInt8(buffer, position);
            position += 1;

            this.i_decay_speed_delay = Plugin.communication.NumberConvert.getUInt8(buffer, position);
            position += 1;

            this.input_smoothing = Plugin.communication.NumberConvert.getUInt8(buffer, position);
            position += 1;
        }
        /// <summary>
        /// Appends in exactly the order fromBuffer reads, which keeps the two methods inverse to
        /// each other. Values are handed to the converters with no range check.
        /// </summary>
        public byte[] getBuffer()
        {
            List<byte> buffer = new List<byte>();

            buffer.AddRange(pid.getBuffer());
            buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt16(this.gain_fadeout));
            buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt16(this.direct_part));
            buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt8(this.i_limit_per_gain));
            buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt8(this.i_decay));
            buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt8(this.i_decay_speed));
            buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt8(this.i_decay_speed_delay));
            buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt8(this.input_smoothing));

            return buffer.ToArray();
        }
        public override bool Equals(Object obj)
        {
            if (!(obj is EasyAxisConfiguration))
                return false;
            return Equals((EasyAxisConfiguration)obj);
        }

        /// <summary>
        /// Compares pid through EasyAxisPID.Equals and then every scalar field, stopping at the
        /// first mismatch. Passing null straight to this overload throws at obj.pid, while
        /// Equals(Object) returns false for null.
        /// </summary>
        public bool Equals(EasyAxisConfiguration obj)
        {
            if (this.pid.Equals(obj.pid) &&
                this.gain_fadeout.Equals(obj.gain_fadeout) &&
                this.direct_part.Equals(obj.direct_part) &&
                this.i_limit_per_gain.Equals(obj.i_limit_per_gain) &&
                this.i_decay.Equals(obj.i_decay) &&
                this.i_decay_speed.Equals(obj.i_decay_speed) &&
                this.i_decay_speed_delay.Equals(obj.i_decay_speed_delay) &&
                this.input_smoothing.Equals(obj.input_smoothing))
                return true;
            return false;
        }

        /// <summary>
        /// Always throws. After the parameterless constructor, every numeric field is simply 0.
        /// </summary>
        public void setDefaultValues()
        {
            throw new Exception("No default values available for this message");
        }
        #endregion
    }
}
