/*
 * Holds a mode byte plus thirty addr_ bytes: 31 one-byte fields packed into a 31-byte record.
 * Because every field is one byte wide, the k-th field sits at byte position + k. fromBuffer and
 * getBuffer walk the fields in the same declared order, and that order is the wire layout.
 * setDefaultValues sets every addr_ field to 255, except the four tuning type fields, which it
 * sets to 0 along with mode. The byte-array constructor demands exactly SIZE bytes. fromBuffer
 * accepts any buffer with SIZE bytes left after position, and fromObject and Equals cover all 31
 * fields.
 */
using Plugin.communication;
using STHCommunication.data;
using System;
using System.Collections.Generic;

namespace R3X_1_0_0.communication.messages
{
    public class EasyTelemetryMSBConfiguration : IMessageData, IDataSerialize
    {
        /// <summary>
        /// Names for the values of mode, matching VALUES_mode "0-1". The mode field stays an int,
        /// and no method here converts between it and this enum.
        /// </summary>
        public enum MSB_MODE
        {
            STANDARD = 0,
            ENHANCED = 1
        }
        /// <summary>
        /// One byte per field: mode plus 30 addr_ fields gives 31. This must equal the number of
        /// reads in fromBuffer and writes in getBuffer.
        /// </summary>
        public const int SIZE = 31;
        public const UInt32 CHECKSUM = 1257175757;
        public const string TYPE_mode = "uint8"; public const string VALUES_mode = "0-1";
        /// <summary>
        /// Every addr_ field lists 255 or 0 to 15 as its values. These strings are descriptive
        /// only: fromBuffer stores whatever byte it reads, and getBuffer writes whatever the field
        /// holds.
        /// </summary>
        public const string TYPE_addr_voltage_bec = "uint8"; public const string VALUES_addr_voltage_bec = "255,0-15";
        public const string TYPE_addr_voltage_flight = "uint8"; public const string VALUES_addr_voltage_flight = "255,0-15";
        public const string TYPE_addr_state = "uint8"; public const string VALUES_addr_state = "255,0-15";
        public const string TYPE_addr_mode = "uint8"; public const string VALUES_addr_mode = "255,0-15";
        public const string TYPE_addr_gain_aileron = "uint8"; public const string VALUES_addr_gain_aileron = "255,0-15";
        public const string TYPE_addr_gain_elevator = "uint8"; public const string VALUES_addr_gain_elevator = "255,0-15";
        public const string TYPE_addr_gain_rudder = "uint8"; public const string VALUES_addr_gain_rudder = "255,0-15";
        public const string TYPE_addr_rescue_phase = "uint8"; public const string VALUES_addr_rescue_phase = "255,0-15";
        public const string TYPE_addr_rescue_count = "uint8"; public const string VALUES_addr_rescue_count = "255,0-15";
        public const string TYPE_addr_anglepitch = "uint8"; public const string VALUES_addr_anglepitch = "255,0-15";
        public const string TYPE_addr_angleroll = "uint8"; public const string VALUES_addr_angleroll = "255,0-15";
        public const string TYPE_addr_overhead = "uint8"; public const string VALUES_addr_overhead = "255,0-15";
        public const string TYPE_addr_rcin_aileron = "uint8"; public const string VALUES_addr_rcin_aileron = "255,0-15";
        public const string TYPE_addr_rcin_elevator = "uint8"; public const string VALUES_addr_rcin_elevator = "255,0-15";
        public const string TYPE_addr_rcin_rudder = "uint8"; public const string VALUES_addr_rcin_rudder = "255,0-15";
        public const string TYPE_addr_rcout_aileron = "uint8"; public const string VALUES_addr_rcout_aileron = "255,0-15";
        public const string TYPE_addr_rcout_elevator = "uint8"; public const string VALUES_addr_rcout_elevator = "255,0-15";
        public const string TYPE_addr_rcout_rudder = "uint8"; public const string VALUES_addr_rcout_rudder = "255,0-15";
        public const string TYPE_addr_tuning1 = "uint8"; public const string VALUES_addr_tuning1 = "255,0-15";
        /// <summary>
        /// The tuning type fields share the same 255,0-15 list as the address fields, yet
        /// setDefaultValues gives them 0 rather than 255.
        /// </summary>
        public const string TYPE_addr_tuning1_type = "uint8"; public const string VALUES_addr_tuning1_type = "255,0-15";
        public const string TYPE_addr_tuning2 = "uint8"; public const string VALUES_addr_tuning2 = "255,0-15";
        public const string TYPE_addr_tuning2_type = "uint8"; public const string VALUES_addr_tuning2_type = "255,0-15";
        public const string TYPE_addr_tuning3 = "uint8"; public const string VALUES_addr_tuning3 = "255,0-15";
        public const string TYPE_addr_tuning3_type = "uint8"; public const string VALUES_addr_tuning3_type = "255,0-15";
        public const string TYPE_addr_tuning4 = "uint8"; public const string VALUES_addr_tuning4 = "255,0-15";
        public const string TYPE_addr_tuning4_type = "uint8"; public const string VALUES_addr_tuning4_type = "255,0-15";
        public const string TYPE_addr_debug1 = "uint8"; public const string VALUES_addr_debug1 = "255,0-15";
        public const string TYPE_addr_debug2 = "uint8"; public const string VALUES_addr_debug2 = "255,0-15";
        public const string TYPE_addr_debug3 = "uint8"; public const string VALUES_addr_debug3 = "255,0-15";
        public const string TYPE_addr_debug4 = "uint8"; public const string VALUES_addr_debug4 = "255,0-15";
        /// <summary>
        /// Fields are ints in memory but one byte each on the wire, as the TYPE_ constants state.
        /// </summary>
        public int mode;
        public int addr_voltage_bec;
        public int addr_voltage_flight;
        public int addr_state;
        public int addr_mode;
        public int addr_gain_aileron;
        public int addr_gain_elevator;
        public int addr_gain_rudder;
        public int addr_rescue_phase;
        public int addr_rescue_count;
        public int addr_anglepitch;
        public int addr_angleroll;
        public int addr_overhead;
        public int addr_rcin_aileron;
        public int addr_rcin_elevator;
        public int addr_rcin_rudder;
        public int addr_rcout_aileron;
        public int addr_rcout_elevator;
        public int addr_rcout_rudder;
        /// <summary>
        /// Tuning slots come in pairs, each address directly followed by its _type field. Record
        /// offsets 19 to 26 alternate address and type, and every conversion method keeps that
        /// interleaving.
        /// </summary>
        public int addr_tuning1;
        public int addr_tuning1_type;
        public int addr_tuning2;
        public int addr_tuning2_type;
        public int addr_tuning3;
        public int addr_tuning3_type;
        public int addr_tuning4;
        public int addr_tuning4_type;
        public int addr_debug1;
        public int addr_debug2;
        public int addr_debug3;
        public int addr_debug4;
        #region constructors
        public EasyTelemetryMSBConfiguration() { }
        public EasyTelemetryMSBConfiguration(byte[] buffer)
        {
            // Requires exactly 31 bytes. A 32-byte buffer throws here even though fromBuffer alone
            // would accept it and ignore the extra byte.
            if (buffer.Length != getSize()) throw (new Exception("messagesize(" + getSize() + " bytes) not equal to buffersize(" + buffer.Length + " bytes)"));
            fromBuffer(buffer, 0);
        }
        public EasyTelemetryMSBConfiguration(EasyTelemetryMSBConfiguration obj) { fromObject(obj); }
        #endregion

        #region get properties
        public string getName()
        {
            return "EasyTelemetryMSBConfiguration";
        }
        public int getSize()
        {
            return SIZE;
        }
        #endregion

        #region converting
        public void fromObject(object obj)
        {
            // Any object that is not an EasyTelemetryMSBConfiguration, null included, throws
            // before any field changes.
            if (!(obj is EasyTelemetryMSBConfiguration)) throw (new Exception("Wrong class type"));
            fromObject((EasyTelemetryMSBConfiguration)obj);
        }
        /// <summary>
        /// Copies all 31 fields one by one. A new field has to be added here and in fromBuffer,
        /// getBuffer, Equals and setDefaultValues, with SIZE raised to match.
        /// </summary>
        public void fromObject(EasyTelemetryMSBConfiguration obj)
        {
            this.mode = obj.mode;
            this.addr_voltage_bec = obj.addr_voltage_bec;
            this.addr_voltage_flight = obj.addr_voltage_flight;
            this.addr_state = obj.addr_state;
            this.addr_mode = obj.addr_mode;
            this.addr_gain_aileron = obj.addr_gain_aileron;
            this.addr_gain_elevator = obj.addr_gain_elevator;
            this.addr_gain_rudder = obj.addr_gain_rudder;
            this.addr_rescue_phase = obj.addr_rescue_phase;
            this.addr_rescue_count = obj.addr_rescue_count;
            this.addr_anglepitch = obj.addr_anglepitch;
            this.addr_angleroll = obj.addr_angleroll;
            this.addr_overhead = obj.addr_overhead;
            this.addr_rcin_aileron = obj.addr_rcin_aileron;
            this.addr_rcin_elevator = obj.addr_rcin_elevator;
            this.addr_rcin_rudder = obj.addr_rcin_rudder;
            this.addr_rcout_aileron = obj.addr_rcout_aileron;
            this.addr_rcout_elevator = obj.addr_rcout_elevator;
            this.addr_rcout_rudder = obj.addr_rcout_rudder;
            this.addr_tuning1 = obj.addr_tuning1;
            this.addr_tuning1_type = obj.addr_tuning1_type;
            this.addr_tuning2 = obj.addr_tuning2;
            this.addr_tuning2_type = obj.addr_tuning2_type;
            this.addr_tuning3 = obj.addr_tuning3;
            this.addr_tuning3_type = obj.addr_tuning3_type;
            this.addr_tuning4 = obj.addr_tuning4;
            this.addr_tuning4_type = obj.addr_tuning4_type;
            this.addr_debug1 = obj.addr_debug1;
            this.addr_debug2 = obj.addr_debug2;
            this.addr_debug3 = obj.addr_debug3;
            this.addr_debug4 = obj.addr_debug4;
        }
        /// <summary>
        /// Reads the record starting at position, so it can be taken from inside a larger frame.
        /// </summary>
        public void fromBuffer(byte[] buffer, int position)
        {
            // The check runs before any field is written, so a short buffer leaves the object
            // unchanged. Example: with position 5, a buffer needs at least 5 + 31 = 36 bytes, and
            // a 35-byte buffer throws.
            if (position + getSize() > buffer.Length) throw (new Exception("buffersize(" + buffer.Length + " bytes) to small for message(" + getSize() + " bytes)"));
            // mode is at record offset 0. Each read below advances position by one, so the addr_
            // fields occupy offsets 1 to 30.
            this.mode = NumberConvert.getUInt8(buffer, position++);
            this.addr_voltage_bec = NumberConvert.getUInt8(buffer, position++);
            this.addr_voltage_flight = NumberConvert.getUInt8(buffer, position++);
            this.addr_state = NumberConvert.getUInt8(buffer, position++);
            this.addr_mode = NumberConvert.getUInt8(buffer, position++);
            // The three gain addresses sit at offsets 5, 6 and 7.
            this.addr_gain_aileron = NumberConvert.getUInt8(buffer, position++);
            this.addr_gain_elevator = NumberConvert.getUInt8(buffer, position++);
            this.addr_gain_rudder = NumberConvert.getUInt8(buffer, position++);
            this.addr_rescue_phase = NumberConvert.getUInt8(buffer, position++);
            this.addr_rescue_count = NumberConvert.getUInt8(buffer, position++);
            this.addr_anglepitch = NumberConvert.getUInt8(buffer, position++);
            this.addr_angleroll = NumberConvert.getUInt8(buffer, position++);
            this.addr_overhead = NumberConvert.getUInt8(buffer, position++);
            // The rcin addresses take offsets 13 to 15, and the rcout addresses follow at 16 to
            // 18.
            this.addr_rcin_aileron = NumberConvert.getUInt8(buffer, position++);
            this.addr_rcin_elevator = NumberConvert.getUInt8(buffer, position++);
            this.addr_rcin_rudder = NumberConvert.getUInt8(buffer, position++);
            this.addr_rcout_aileron = NumberConvert.getUInt8(buffer, position++);
            this.addr_rcout_elevator = NumberConvert.getUInt8(buffer, position++);
            this.addr_rcout_rudder = NumberConvert.getUInt8(buffer, position++);
            // The first tuning pair begins at offset 19. The others start at 21, 23 and 25, each
            // with its type byte right after the address.
            this.addr_tuning1 = NumberConvert.getUInt8(buffer, position++);
            this.addr_tuning1_type = NumberConvert.getUInt8(buffer, position++);
            this.addr_tuning2 = NumberConvert.getUInt8(buffer, position++);
            this.addr_tuning2_type = NumberConvert.getUInt8(buffer, position++);
            this.addr_tuning3 = NumberConvert.getUInt8(buffer, position++);
            this.addr_tuning3_type = NumberConvert.getUInt8(buffer, position++);
            this.addr_tuning4 = NumberConvert.getUInt8(buffer, position++);
            this.addr_tuning4_type = NumberConvert.getUInt8(buffer, position++);
            // Offsets 27 to 30 hold the four debug addresses. The last read leaves position at
            // start + 31, and that value is not returned.
            this.addr_debug1 = NumberConvert.getUInt8(buffer, position++);
            this.addr_debug2 = NumberConvert.getUInt8(buffer, position++);
            this.addr_debug3 = NumberConvert.getUInt8(buffer, position++);
            this.addr_debug4 = NumberConvert.getUInt8(buffer, position++);
        }
        public byte[] getBuffer()
        {
            // Appends the fields in exactly the order fromBuffer reads them. A 31-field output
            // therefore round-trips through the byte-array constructor.
            List<byte> buffer = new List<byte>();
            buffer.AddRange(NumberConvert.toBufferUInt8(this.mode));
            buffer.AddRange(NumberConvert.toBufferUInt8(this.addr_voltage_bec));
            buffer.AddRange(NumberConvert.toBufferUInt8(this.addr_voltage_flight));
            buffer.AddRange(NumberConvert.toBufferUInt8(this.addr_state));
            buffer.AddRange(NumberConvert.toBufferUInt8(this.addr_mode));
            buffer.AddRange(NumberConvert.toBufferUInt8(this.addr_gain_aileron));
            buffer.AddRange(NumberConvert.toBufferUInt8(this.addr_gain_elevator));
            buffer.AddRange(NumberConvert.toBufferUInt8(this.addr_gain_rudder));
            buffer.AddRange(NumberConvert.toBufferUInt8(this.addr_rescue_phase));
            buffer.AddRange(NumberConvert.toBufferUInt8(this.addr_rescue_count));
            buffer.AddRange(NumberConvert.toBufferUInt8(this.addr_anglepitch));
            buffer.AddRange(NumberConvert.toBufferUInt8(this.addr_angleroll));
            buffer.AddRange(NumberConvert.toBufferUInt8(this.addr_overhead));
            buffer.AddRange(NumberConvert.toBufferUInt8(this.addr_rcin_aileron));
            buffer.AddRange(NumberConvert.toBufferUInt8(this.addr_rcin_elevator));
            buffer.AddRange(NumberConvert.toBufferUInt8(this.addr_rcin_rudder));
            buffer.AddRange(NumberConvert.toBufferUInt8(this.addr_rcout_aileron));
            buffer.AddRange(NumberConvert.toBufferUInt8(this.addr_rcout_elevator));
            buffer.AddRange(NumberConvert.toBufferUInt8(this.addr_rcout_rudder));
            // Same address-then-type interleaving as fromBuffer. Swapping these writes would shift
            // tuning values into type slots on the receiving side.
            buffer.AddRange(NumberConvert.toBufferUInt8(this.addr_tuning1));
            buffer.AddRange(NumberConvert.toBufferUInt8(this.addr_tuning1_type));
            buffer.AddRange(NumberConvert.toBufferUInt8(this.addr_tuning2));
            buffer.AddRange(NumberConvert.toBufferUInt8(this.addr_tuning2_type));
            buffer.AddRange(NumberConvert.toBufferUInt8(this.addr_tuning3));
            buffer.AddRange(NumberConvert.toBufferUInt8(this.addr_tuning3_type));
            buffer.AddRange(NumberConvert.toBufferUInt8(this.addr_tuning4));
            buffer.AddRange(NumberConvert.toBufferUInt8(this.addr_tuning4_type));
            buffer.AddRange(NumberConvert.toBufferUInt8(this.addr_debug1));
            buffer.AddRange(NumberConvert.toBufferUInt8(this.addr_debug2));
            buffer.AddRange(NumberConvert.toBufferUInt8(this.addr_debug3));
            buffer.AddRange(NumberConvert.toBufferUInt8(this.addr_debug4));
            return buffer.ToArray();
        }
        public override bool Equals(object obj)
        {
            // Objects of another type and null give false; objects of the same type go on to the
            // field-by-field comparison.
            return (obj is EasyTelemetryMSBConfiguration && Equals((EasyTelemetryMSBConfiguration)obj));
        }
        public bool Equals(EasyTelemetryMSBConfiguration obj)
        {
            // All 31 fields must match. The && chain stops at the first difference, so two objects
            // differing only in addr_debug4 compare all 30 earlier fields first.
            if (this.mode.Equals(obj.mode) && this.addr_voltage_bec.Equals(obj.addr_voltage_bec) && this.addr_voltage_flight.Equals(obj.addr_voltage_flight) && this.addr_state.Equals(obj.addr_state) && this.addr_mode.Equals(obj.addr_mode) && this.addr_gain_aileron.Equals(obj.addr_gain_aileron) && this.addr_gain_elevator.Equals(obj.addr_gain_elevator) && this.addr_gain_rudder.Equals(obj.addr_gain_rudder) && this.addr_rescue_phase.Equals(obj.addr_rescue_phase) && this.addr_rescue_count.Equals(obj.addr_rescue_count) && this.addr_anglepitch.Equals(obj.addr_anglepitch) && this.addr_angleroll.Equals(obj.addr_angleroll) && this.addr_overhead.Equals(obj.addr_overhead) && this.addr_rcin_aileron.Equals(obj.addr_rcin_aileron) && this.addr_rcin_elevator.Equals(obj.addr_rcin_elevator) && this.addr_rcin_rudder.Equals(obj.addr_rcin_rudder) && this.addr_rcout_aileron.Equals(obj.addr_rcout_aileron) && this.addr_rcout_elevator.Equals(obj.addr_rcout_elevator) && this.addr_rcout_rudder.Equals(obj.addr_rcout_rudder) && this.addr_tuning1.Equals(obj.addr_tuning1) && this.addr_tuning1_type.Equals(obj.addr_tuning1_type) && this.addr_tuning2.Equals(obj.addr_tuning2) && this.addr_tuning2_type.Equals(obj.addr_tuning2_type) && this.addr_tuning3.Equals(obj.addr_tuning3) && this.addr_tuning3_type.Equals(obj.addr_tuning3_type) && this.addr_tuning4.Equals(obj.addr_tuning4) && this.addr_tuning4_type.Equals(obj.addr_tuning4_type) && this.addr_debug1.Equals(obj.addr_debug1) && this.addr_debug2.Equals(obj.addr_debug2) && this.addr_debug3.Equals(obj.addr_debug3) && this.addr_debug4.Equals(obj.addr_debug4)) return true;
            return false;
        }


        /// <summary>
        /// Fills every field, so the object's state after this call does not depend on its earlier
        /// contents.
        /// </summary>
        public void setDefaultValues()
        {
            // Mode 0 is MSB_MODE.STANDARD.
            this.mode = 0;
            // Every plain addr_ field defaults to 255, the first value in its VALUES_ list.
            this.addr_voltage_bec = 255;
            this.addr_voltage_flight = 255;
            this.addr_state = 255;
            this.addr_mode = 255;
            this.addr_gain_aileron = 255;
            this.addr_gain_elevator = 255;
            this.addr_gain_rudder = 255;
            this.addr_rescue_phase = 255;
            this.addr_rescue_count = 255;
            this.addr_anglepitch = 255;
            this.addr_angleroll = 255;
            this.addr_overhead = 255;
            this.addr_rcin_aileron = 255;
            this.addr_rcin_elevator = 255;
            this.addr_rcin_rudder = 255;
            this.addr_rcout_aileron = 255;
            this.addr_rcout_elevator = 255;
            this.addr_rcout_rudder = 255;
            this.addr_tuning1 = 255;
            // Each tuning type defaults to 0, inside the 0 to 15 part of its list, while its
            // paired address takes 255.
            this.addr_tuning1_type = 0;
            this.addr_tuning2 = 255;
            this.addr_tuning2_type = 0;
            this.addr_tuning3 = 255;
            this.addr_tuning3_type = 0;
            this.addr_tuning4 = 255;
            this.addr_tuning4_type = 0;
            // The debug addresses also default to 255, the same value as the other plain addr_
            // fields.
            this.addr_debug1 = 255;
            this.addr_debug2 = 255;
            this.addr_debug3 = 255;
            this.addr_debug4 = 255;
        }
        #endregion
    }
}
