/*
 * Holds one mode's settings, made of three per-axis blocks plus two one-byte values, and converts
 * them to and from a fixed 53-byte layout. fromBuffer walks the layout in order: it hands 17-byte
 * slices to each axis object's fromBuffer, then reads the last two bytes as unsigned 8-bit values.
 * getBuffer writes the same fields in the same order. Three preset methods overwrite fields in
 * place. setDefaultValues and setDampeningValues assign identical values, while setHeadingValues
 * differs only in the integrator gain and limit.
 */
using System;
using System.Collections.Generic;
using Plugin.communication;
using STHCommunication.data;

namespace R3X_1_0_0.communication.messages
{
    public class EasyModeConfiguration : IMessageData, IDataSerialize
    {
        /// <summary>
        /// Three 17-byte axis blocks, then axis_coupling and i_torque_optimize at one byte each: 51
        /// + 2 = 53 bytes. The 17 is repeated as the step in fromBuffer, so a new axis block length
        /// has to be changed in both places.
        /// </summary>
        public const int SIZE = ( 17 + 17 + 17 + 1 + 1);

        public const uint CHECKSUM = 430349002;

        public const String TYPE_aileron = "EasyAxisConfiguration";

        public const String TYPE_elevator = "EasyAxisConfiguration";

        public const String TYPE_rudder = "EasyAxisConfiguration";

        /// <summary>
        /// axis_coupling is declared within 0 to 100, narrower than a byte can carry, while
        /// i_torque_optimize spans the full byte range of 0 to 255.
        /// </summary>
        public const String TYPE_axis_coupling = "uint8";
        public const Int64 MIN_axis_coupling = 0;
        public const Int64 MAX_axis_coupling = 100;

        public const String TYPE_i_torque_optimize = "uint8";
        public const Int64 MIN_i_torque_optimize = 0;
        public const Int64 MAX_i_torque_optimize = 255;

        public EasyAxisConfiguration aileron = new EasyAxisConfiguration();

        public EasyAxisConfiguration elevator = new EasyAxisConfiguration();

        public EasyAxisConfiguration rudder = new EasyAxisConfiguration();

        /// <summary>
        /// Stored as an int although the layout holds a single unsigned byte. fromBuffer reads it
        /// with getUInt8 and getBuffer writes it with toBufferUInt8.
        /// </summary>
        public int axis_coupling;

        public int i_torque_optimize;

        public EasyModeConfiguration()
        {
        }

        /// <summary>
        /// Demands exactly 53 bytes; use fromBuffer to read from an offset inside a larger buffer.
        /// </summary>
        public EasyModeConfiguration(byte[] buffer)
        {
            if (buffer.Length != getSize())
            {
                throw new Exception("messagesize("+getSize()+" bytes) not equal to buffersize("+buffer.Length+" bytes)");
            }
            fromBuffer(buffer, 0);
        }

        public EasyModeConfiguration(EasyModeConfiguration obj)
        {
            fromObject(obj);
        }

        public String getName()
        {
            return "EasyModeConfiguration";
        }
    
        public int getSize()
        {
            return SIZE;
        }

        /// <summary>
        /// Null or any other type throws before the typed overload runs.
        /// </summary>
        public void fromObject(object obj)
        {
            if (!(obj is EasyModeConfiguration))
            {
                throw new Exception("Wrong class type");
            }
            fromObject((EasyModeConfiguration)obj);
        }

        /// <summary>
        /// The axis blocks are replaced by newly constructed copies of the source's blocks, while
        /// the two int values are plain value copies.
        /// </summary>
        public void fromObject(EasyModeConfiguration obj)
        {
            //standard-fields
        
            aileron = new EasyAxisConfiguration(obj.aileron);
        
            elevator = new EasyAxisConfiguration(obj.elevator);
        
            rudder = new EasyAxisConfiguration(obj.rudder);
        
            axis_coupling = obj.axis_coupling;
        
            i_torque_optimize = obj.i_torque_optimize;
        
        }

        /// <summary>
        /// The bounds check runs first, so a short buffer throws before any field changes. Offsets
        /// relative to position: aileron 0 to 16, elevator 17 to 33, rudder 34 to 50, axis_coupling
        /// 51, i_torque_optimize 52. Example: when EasyConfiguration reads mode[1] at 321, its
        /// axis_coupling byte sits at 372.
        /// </summary>
        public void fromBuffer(byte[] buffer, int position)
        {
            if (position + getSize() > buffer.Length)
            {
                throw new Exception("buffersize("+buffer.Length+" bytes) to small for message("+getSize()+" bytes)");
            }

            //standard-fields
            
            aileron.fromBuffer(buffer, position);
            position += 17;
        
            elevator.fromBuffer(buffer, position);
            position += 17;
        
            rudder.fromBuffer(buffer, position);
            position += 17;
        
            axis_coupling = NumberConvert.getUInt8(buffer, position);
            position += 1;
        
            i_torque_optimize = NumberConvert.getUInt8(buffer, position);
            position += 1;
        
        }

        /// <summary>
        /// Appends in the same order that fromBuffer reads. The two ints go through toBufferUInt8
        /// to match their one-byte slots in the layout.
        /// </summary>
        public byte[] getBuffer()
        {
            List<byte> buffer = new List<byte>();

        
            //standard-fields
        
            buffer.AddRange(aileron.getBuffer());
        
            buffer.AddRange(elevator.getBuffer());
        
            buffer.AddRange(rudder.getBuffer());
        
            buffer.AddRange(NumberConvert.toBufferUInt8(axis_coupling));
        
            buffer.AddRange(NumberConvert.toBufferUInt8(i_torque_optimize));
        

            return buffer.ToArray();
        }

        public override bool Equals(object obj)
        {
            return (obj is EasyModeConfiguration ) ? Equals((EasyModeConfiguration)obj) : false;
        }

        /// <summary>
        /// All five parts must match; the axis blocks use their own Equals and the two ints compare
        /// by value.
        /// </summary>
        public new bool Equals(EasyModeConfiguration obj)
        {
            if(aileron.Equals(obj.aileron) && elevator.Equals(obj.elevator) && rudder.Equals(obj.rudder) && axis_coupling.Equals(obj.axis_coupling) && i_torque_optimize.Equals(obj.i_torque_optimize))
            {
                return true;
            }
            return false;
        }

        /* PID-Dampening-Values */
        public void setDampeningValues()
        {
            // Integrator gain and limit are zero on every axis. EasyConfiguration.setDefaultValues
            // writes this same set into mode[0].
            axis_coupling = 0;
            i_torque_optimize = 0;

            aileron.direct_part = 100;
            aileron.gain_fadeout = 200;
            aileron.input_smoothing = 5;
            aileron.pid.gain = 0;
            aileron.pid.p_gain = 30;
            aileron.pid.i_gain = 0;
            aileron.pid.i_max = 0;
            aileron.pid.d_gain = 15;
            aileron.i_limit_per_gain = 0;
            aileron.i_decay = 0;
            aileron.i_decay_speed = 10;
            aileron.i_decay_speed_delay = 1;

            elevator.direct_part = 100;
            elevator.gain_fadeout = 200;
            elevator.input_smoothing = 5;
            elevator.pid.gain = 6;
            elevator.pid.p_gain = 30;
            elevator.pid.i_gain = 0;
            elevator.pid.i_max = 0;
            elevator.pid.d_gain = 15;
            elevator.i_limit_per_gain = 0;
            elevator.i_decay = 0;
            elevator.i_decay_speed = 10;
            elevator.i_decay_speed_delay = 1;

            rudder.direct_part = 100;
            rudder.gain_fadeout = 200;
            rudder.input_smoothing = 5;
            rudder.pid.gain = 18;
            rudder.pid.p_gain = 30;
            rudder.pid.i_gain = 0;
            rudder.pid.i_max = 0;
            rudder.pid.d_gain = 15;
            rudder.i_limit_per_gain = 0;
            rudder.i_decay = 0;
            rudder.i_decay_speed = 10;
            rudder.i_decay_speed_delay = 1;
        
        }
        /* PID-Heading-Values */
        public void setHeadingValues()
        {
            // Same as setDampeningValues except for i_gain 30 and i_max 1000 on each axis.
            // EasyConfiguration.setDefaultValues writes this set into mode[1].
            axis_coupling = 0;
            i_torque_optimize = 0;

            aileron.direct_part = 100;
            aileron.gain_fadeout = 200;
            aileron.input_smoothing = 5;
            aileron.pid.gain = 0;
            aileron.pid.p_gain = 30;
            aileron.pid.i_gain = 30;
            aileron.pid.i_max = 1000;
            aileron.pid.d_gain = 15;
            aileron.i_limit_per_gain = 0;
            aileron.i_decay = 0;
            aileron.i_decay_speed = 10;
            aileron.i_decay_speed_delay = 1;

            elevator.direct_part = 100;
            elevator.gain_fadeout = 200;
            elevator.input_smoothing = 5;
            elevator.pid.gain = 6;
            elevator.pid.p_gain = 30;
            elevator.pid.i_gain = 30;
            elevator.pid.i_max = 1000;
            elevator.pid.d_gain = 15;
            elevator.i_limit_per_gain = 0;
            elevator.i_decay = 0;
            elevator.i_decay_speed = 10;
            elevator.i_decay_speed_delay = 1;

            rudder.direct_part = 100;
            rudder.gain_fadeout = 200;
            rudder.input_smoothing = 5;
            rudder.pid.gain = 18;
            rudder.pid.p_gain = 30;
            rudder.pid.i_gain = 30;
            rudder.pid.i_max = 1000;
            rudder.pid.d_gain = 15;
            rudder.i_limit_per_gain = 0;
            rudder.i_decay = 0;
            rudder.i_decay_speed = 10;
            rudder.i_decay_speed_delay = 1;
        
        }
        /* PID-Default-Values */
        public void setDefaultValues()
        {
            // Assigns the same values as setDampeningValues field for field, so calling either
            // gives the same result. A change to one has to be copied to the other by hand.
            axis_coupling = 0;
            i_torque_optimize = 0;

            aileron.direct_part = 100;
            aileron.gain_fadeout = 200;
            aileron.input_smoothing = 5;
            aileron.pid.gain = 0;
            aileron.pid.p_gain = 30;
            aileron.pid.i_gain = 0;
            aileron.pid.i_max = 0;
            aileron.pid.d_gain = 15;
            aileron.i_limit_per_gain = 0;
            aileron.i_decay = 0;
            aileron.i_decay_speed = 10;
            aileron.i_decay_speed_delay = 1;

            elevator.direct_part = 100;
            elevator.gain_fadeout = 200;
            elevator.input_smoothing = 5;
            elevator.pid.gain = 6;
            elevator.pid.p_gain = 30;
            elevator.pid.i_gain = 0;
            elevator.pid.i_max = 0;
            elevator.pid.d_gain = 15;
            elevator.i_limit_per_gain = 0;
            elevator.i_decay = 0;
            elevator.i_decay_speed = 10;
            elevator.i_decay_speed_delay = 1;

            rudder.direct_part = 100;
            rudder.gain_fadeout = 200;
            rudder.input_smoothing = 5;
            rudder.pid.gain = 18;
            rudder.pid.p_gain = 30;
            rudder.pid.i_gain = 0;
            rudder.pid.i_max = 0;
            rudder.pid.d_gain = 15;
            rudder.i_limit_per_gain = 0;
            rudder.i_decay = 0;
            rudder.i_decay_speed = 10;
            rudder.i_decay_speed_delay = 1;
        
        }

    }
}
