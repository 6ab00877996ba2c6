/*
 * Holds one configuration byte, autoclose_time, and moves it between a wire buffer, another
 * instance and an equality check. The byte-array constructor accepts only a buffer of exactly SIZE
 * bytes and reads it from offset 0. fromBuffer alone accepts a longer buffer and any start offset
 * that leaves SIZE bytes to read. getBuffer writes the field in the same order and width that
 * fromBuffer reads it, so its output can be passed straight back to the byte-array constructor.
 */
using STHCommunication.data;
using Plugin.communication;
using System;
using System.Collections.Generic;

namespace R3X_1_0_0.communication.messages
{
    public class EasyOSDConfiguration : IMessageData, IDataSerialize
    {
        public const int SIZE = 1;
        public const UInt32 CHECKSUM = 3534636049;
        /// <summary>
        /// The type string and the 10 to 240 range describe the field for code outside this class.
        /// No method here checks a value against them, so a byte of 5 read by fromBuffer is stored
        /// as it is.
        /// </summary>
        public const string TYPE_autoclose_time = "uint8"; public const long MIN_autoclose_time = 10; public const long MAX_autoclose_time = 240;
        public int autoclose_time;

        #region constructors
        public EasyOSDConfiguration() { }
        public EasyOSDConfiguration(byte[] buffer)
        {
            // An exact match is required here. A 2-byte buffer throws even though fromBuffer would
            // read its first byte.
            if (buffer.Length != getSize()) throw (new Exception("messagesize(" + getSize() + " bytes) not equal to buffersize(" + buffer.Length + " bytes)"));
            fromBuffer(buffer, 0);
        }
        public EasyOSDConfiguration(EasyOSDConfiguration obj) { fromObject(obj); }
        #endregion

        #region get properties
        public string getName()
        {
            return "EasyOSDConfiguration";
        }
        public int getSize()
        {
            return SIZE;
        }

        #endregion

        #region converting
        public void fromObject(object obj)
        {
            if (!(obj is EasyOSDConfiguration)) throw (new Exception("Wrong class type"));
            fromObject((EasyOSDConfiguration)obj);
        }
        public void fromObject(EasyOSDConfiguration obj)
        {
            this.autoclose_time = obj.autoclose_time;
        }
        public void fromBuffer(byte[] buffer, int position)
        {
            // The check runs before any field is written, so a short buffer leaves the object
            // unchanged. Example: a 4-byte buffer with position 3 passes (3 + 1 = 4), while
            // position 4 throws.
            if (position + getSize() > buffer.Length) throw (new Exception("buffersize(" + buffer.Length + " bytes) to small for message(" + getSize() + " bytes)"));
            this.autoclose_time = NumberConvert.getUInt8(buffer, position++);
        }
        public byte[] getBuffer()
        {
            List<byte> buffer = new List<byte>();
            buffer.AddRange(NumberConvert.toBufferUInt8(this.autoclose_time));
            return buffer.ToArray();
        }
        public override bool Equals(object obj)
        {
            return (obj is EasyOSDConfiguration && Equals((EasyOSDConfiguration)obj));
        }
        public bool Equals(EasyOSDConfiguration obj)
        {
            if (this.autoclose_time.Equals(obj.autoclose_time)) return true;
            return false;
        }

        public void setDefaultValues()
        {
            // Callers asking for defaults get an exception instead of values, so they must catch
            // it or not call this for this message.
            throw new Exception("No default values available for this message");
        }
        #endregion
    }
}
