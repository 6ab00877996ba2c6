/*
 * Holds three one-byte telemetry settings, type, delay_paket and delay_data, packed in that order
 * into a 3-byte record. Conversion follows the same pattern as the other messages here. The
 * byte-array constructor needs exactly SIZE bytes, and fromBuffer reads from a given offset.
 * getBuffer writes in the matching order, while fromObject and Equals go field by field. Unlike
 * EasyOSDConfiguration and EasyRXConfiguration, setDefaultValues fills in real values instead of
 * throwing.
 */
using Plugin.communication;
using STHCommunication.data;
using System;
using System.Collections.Generic;

namespace R3X_1_0_0.communication.messages
{
    public class EasyTelemetryHOTTConfiguration : IMessageData, IDataSerialize
    {
        /// <summary>
        /// Names for the values of the type field, matching VALUES_type "1-2". The field itself
        /// stays an int, and no method here converts between it and the enum.
        /// </summary>
        public enum HOTT_TYPE
        {
            GAM = 1,
            EAM = 2
        }

        public const int SIZE = 3;
        public const UInt32 CHECKSUM = 347684492;
        public const string TYPE_type = "uint8"; public const string VALUES_type = "1-2";
        /// <summary>
        /// The delay ranges cover the full uint8 span of 0 to 255. Like the other descriptive
        /// constants, they are not checked by any method here.
        /// </summary>
        public const string TYPE_delay_paket = "uint8"; public const long MIN_delay_paket = 0; public const long MAX_delay_paket = 255;
        public const string TYPE_delay_data = "uint8"; public const long MIN_delay_data = 0; public const long MAX_delay_data = 255;
        public int type;
        public int delay_paket;
        public int delay_data;

        #region constructors
        public EasyTelemetryHOTTConfiguration() { }
        public EasyTelemetryHOTTConfiguration(byte[] buffer)
        {
            // Only a buffer of exactly 3 bytes is accepted; reading then starts at offset 0.
            if (buffer.Length != getSize()) throw (new Exception("messagesize(" + getSize() + " bytes) not equal to buffersize(" + buffer.Length + " bytes)"));
            fromBuffer(buffer, 0);
        }
        public EasyTelemetryHOTTConfiguration(EasyTelemetryHOTTConfiguration obj) { fromObject(obj); }
        #endregion

        #region get properties
        public string getName()
        {
            return "EasyTelemetryHOTTConfiguration";
        }
        public int getSize()
        {
            return SIZE;
        }

        #endregion

        #region converting
        public void fromObject(object obj)
        {
            // Any object that is not this type, null included, throws before any field changes.
            if (!(obj is EasyTelemetryHOTTConfiguration)) throw (new Exception("Wrong class type"));
            fromObject((EasyTelemetryHOTTConfiguration)obj);
        }
        public void fromObject(EasyTelemetryHOTTConfiguration obj)
        {
            this.type = obj.type;
            this.delay_paket = obj.delay_paket;
            this.delay_data = obj.delay_data;
        }
        /// <summary>
        /// Example: with position 0 and a 3-byte buffer, type comes from byte 0, delay_paket from
        /// byte 1 and delay_data from byte 2.
        /// </summary>
        public void fromBuffer(byte[] buffer, int position)
        {
            // Nothing is written before this check, so a buffer that is too short leaves the
            // fields as they were.
            if (position + getSize() > buffer.Length) throw (new Exception("buffersize(" + buffer.Length + " bytes) to small for message(" + getSize() + " bytes)"));
            this.type = NumberConvert.getUInt8(buffer, position++);
            this.delay_paket = NumberConvert.getUInt8(buffer, position++);
            this.delay_data = NumberConvert.getUInt8(buffer, position++);
        }
        public byte[] getBuffer()
        {
            // Writes the fields in the same order fromBuffer reads them, so the output
            // round-trips.
            List<byte> buffer = new List<byte>();
            buffer.AddRange(NumberConvert.toBufferUInt8(this.type));
            buffer.AddRange(NumberConvert.toBufferUInt8(this.delay_paket));
            buffer.AddRange(NumberConvert.toBufferUInt8(this.delay_data));
            return buffer.ToArray();
        }
        public override bool Equals(object obj)
        {
            return (obj is EasyTelemetryHOTTConfiguration && Equals((EasyTelemetryHOTTConfiguration)obj));
        }
        public bool Equals(EasyTelemetryHOTTConfiguration obj)
        {
            // All three fields must be equal; the comparison stops at the first field that
            // differs.
            if (this.type.Equals(obj.type) && this.delay_paket.Equals(obj.delay_paket) && this.delay_data.Equals(obj.delay_data)) return true;
            return false;
        }

        public void setDefaultValues()
        {
            // Type 1 corresponds to HOTT_TYPE.GAM.
            this.type = 1;
            // Both delay defaults, 4 and 1, lie inside their 0 to 255 ranges.
            this.delay_paket = 4;
            this.delay_data = 1;
        }
        #endregion
    }
}
