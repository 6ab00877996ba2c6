/*
 * Holds one complete easy-mode configuration, made of a system block and two mode blocks, and
 * converts it to and from a fixed-size byte layout. fromBuffer hands consecutive slices of a
 * buffer to each nested object's own fromBuffer at fixed offsets. getBuffer concatenates the
 * nested getBuffer results in the same order. The copy constructor and fromObject build fresh
 * nested objects from another instance, whereas fromBuffer and setDefaultValues change the
 * existing nested objects in place. setDefaultValues writes presets into every field it names,
 * giving mode[0] and mode[1] different integrator settings.
 */
using System;
using System.Collections.Generic;
using Plugin.communication;
using STHCommunication.data;

namespace R3X_1_0_0.communication.messages
{
    public class EasyConfiguration : IMessageData, IDataSerialize
    {
        /// <summary>
        /// Total length is 268 bytes for the system block followed by two mode blocks; with
        /// EasyModeConfiguration.SIZE at 53 this gives 268 + 2 × 53 = 374 bytes. The literal 268 is
        /// repeated as the offset step in fromBuffer, so both places must change together if the
        /// system block's length changes.
        /// </summary>
        public const int SIZE = ( 268 + (2 * EasyModeConfiguration.SIZE));

        public const uint CHECKSUM = 1570548744;

        public const String TYPE_system = "EasySystemConfiguration";
        /// <summary>
        /// Created eagerly so that fromBuffer and setDefaultValues can write into it straight after
        /// the parameterless constructor.
        /// </summary>
        public EasySystemConfiguration system = new EasySystemConfiguration();

        public const String TYPE_mode = "EasyModeConfiguration";
        /// <summary>
        /// Exactly two mode slots. fromObject, fromBuffer, getBuffer and Equals all index 0 and 1
        /// explicitly, so a different count means changing SIZE and each of those methods as well.
        /// </summary>
        public EasyModeConfiguration[] mode = new EasyModeConfiguration[2]{new EasyModeConfiguration(), new EasyModeConfiguration()};

        public EasyConfiguration()
        {
        }

        /// <summary>
        /// Requires the array to be exactly SIZE bytes long, although fromBuffer on its own accepts
        /// longer buffers. For example, a 375-byte array throws here, while fromBuffer(array, 0) on
        /// the same array would read its first 374 bytes.
        /// </summary>
        public EasyConfiguration(byte[] buffer)
        {
            if (buffer.Length != getSize())
            {
                throw new Exception("messagesize("+getSize()+" bytes) not equal to buffersize("+buffer.Length+" bytes)");
            }
            fromBuffer(buffer, 0);
        }

        /// <summary>
        /// Copies by rebuilding the nested objects through their copy constructors; see fromObject.
        /// </summary>
        public EasyConfiguration(EasyConfiguration obj)
        {
            fromObject(obj);
        }

        public String getName()
        {
            return "EasyConfiguration";
        }
    
        public int getSize()
        {
            return SIZE;
        }

        /// <summary>
        /// Null or any other type fails the is-check and throws, so the typed overload below only
        /// ever runs on a real EasyConfiguration.
        /// </summary>
        public void fromObject(object obj)
        {
            if (!(obj is EasyConfiguration))
            {
                throw new Exception("Wrong class type");
            }
            fromObject((EasyConfiguration)obj);
        }

        /// <summary>
        /// Replaces system and the mode array with newly constructed objects built from the
        /// source's members rather than sharing the source's references. Code still holding the
        /// previous system or mode objects no longer sees this instance's contents afterwards.
        /// </summary>
        public void fromObject(EasyConfiguration obj)
        {
            //standard-fields
        
            system = new EasySystemConfiguration(obj.system);
        
            // A new array is allocated instead of writing into the existing one, so the old array
            // and its elements are left untouched.
            mode = new EasyModeConfiguration[2];
        
            mode[0] = new EasyModeConfiguration(obj.mode[0]);
        
            mode[1] = new EasyModeConfiguration(obj.mode[1]);
        
        }

        /// <summary>
        /// Reads starting at position, so the block can sit inside a larger buffer. The bounds
        /// check runs before any field is touched, so a short buffer throws and leaves the object
        /// unchanged. Example: a 400-byte buffer accepts positions 0 through 26, since 26 + 374 =
        /// 400, and position 27 throws.
        /// </summary>
        public void fromBuffer(byte[] buffer, int position)
        {
            if (position + getSize() > buffer.Length)
            {
                throw new Exception("buffersize("+buffer.Length+" bytes) to small for message("+getSize()+" bytes)");
            }

            //standard-fields
            
            system.fromBuffer(buffer, position);
            // The system block's length is taken as a fixed 268 bytes rather than asked of the
            // nested object, matching the constant in SIZE. So mode[0] starts at position + 268
            // and mode[1] at position + 321.
            position += 268;
        
            mode[0].fromBuffer(buffer, position);
            // Relative to the start, mode[0] covers bytes 268 to 320 and mode[1] covers bytes 321
            // to 373.
            position += EasyModeConfiguration.SIZE;
        
            mode[1].fromBuffer(buffer, position);
            position += EasyModeConfiguration.SIZE;
        
        }

        /// <summary>
        /// Appends the nested blocks in the same order that fromBuffer reads them: system, mode[0],
        /// mode[1]. Reordering either method alone would make written and read data disagree. The
        /// result's length is the sum of the nested getBuffer lengths.
        /// </summary>
        public byte[] getBuffer()
        {
            List<byte> buffer = new List<byte>();

        
            //standard-fields
        
            buffer.AddRange(system.getBuffer());
        
            buffer.AddRange(mode[0].getBuffer());
        
            buffer.AddRange(mode[1].getBuffer());
        

            return buffer.ToArray();
        }

        /// <summary>
        /// Any object that is not an EasyConfiguration, including null, compares unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return (obj is EasyConfiguration ) ? Equals((EasyConfiguration)obj) : false;
        }

        /// <summary>
        /// Equal only when the system block and both mode blocks are equal under their own Equals.
        /// The &amp;&amp; chain stops at the first mismatch.
        /// </summary>
        public new bool Equals(EasyConfiguration obj)
        {
            if(system.Equals(obj.system) && mode[0].Equals(obj.mode[0]) && mode[1].Equals(obj.mode[1]))
            {
                return true;
            }
            return false;
        }

        /* PID-Default-Values */
        public void setDefaultValues()
        {
            // Overwrites only the fields it names, in place, so any field not listed keeps its
            // current value. It relies on the nested objects already existing and on system.servo
            // having at least 16 entries, since indices 0 to 15 are written. Every servo gets the
            // same set: function 0, range 1000 to 2000, no reverse, mix range 1000 to 2000 and
            // failsafe 1000.
            system.servo[0].function = 0;
            system.servo[0].minimum = 1000;
            system.servo[0].maximum = 2000;
            system.servo[0].reverse = 0;
            system.servo[0].mixfunction_minimum = 1000;
            system.servo[0].mixfunction_maximum = 2000;
            system.servo[0].mixfunction_reverse = 0;
            system.servo[0].failsafe_position = 1000;
            system.servo[1].function = 0;
            system.servo[1].minimum = 1000;
            system.servo[1].maximum = 2000;
            system.servo[1].reverse = 0;
            system.servo[1].mixfunction_minimum = 1000;
            system.servo[1].mixfunction_maximum = 2000;
            system.servo[1].mixfunction_reverse = 0;
            system.servo[1].failsafe_position = 1000;
            system.servo[2].function = 0;
            system.servo[2].minimum = 1000;
            system.servo[2].maximum = 2000;
            system.servo[2].reverse = 0;
            system.servo[2].mixfunction_minimum = 1000;
            system.servo[2].mixfunction_maximum = 2000;
            system.servo[2].mixfunction_reverse = 0;
            system.servo[2].failsafe_position = 1000;
            system.servo[3].function = 0;
            system.servo[3].minimum = 1000;
            system.servo[3].maximum = 2000;
            system.servo[3].reverse = 0;
            system.servo[3].mixfunction_minimum = 1000;
            system.servo[3].mixfunction_maximum = 2000;
            system.servo[3].mixfunction_reverse = 0;
            system.servo[3].failsafe_position = 1000;
            system.servo[4].function = 0;
            system.servo[4].minimum = 1000;
            system.servo[4].maximum = 2000;
            system.servo[4].reverse = 0;
            system.servo[4].mixfunction_minimum = 1000;
            system.servo[4].mixfunction_maximum = 2000;
            system.servo[4].mixfunction_reverse = 0;
            system.servo[4].failsafe_position = 1000;
            system.servo[5].function = 0;
            system.servo[5].minimum = 1000;
            system.servo[5].maximum = 2000;
            system.servo[5].reverse = 0;
            system.servo[5].mixfunction_minimum = 1000;
            system.servo[5].mixfunction_maximum = 2000;
            system.servo[5].mixfunction_reverse = 0;
            system.servo[5].failsafe_position = 1000;
            system.servo[6].function = 0;
            system.servo[6].minimum = 1000;
            system.servo[6].maximum = 2000;
            system.servo[6].reverse = 0;
            system.servo[6].mixfunction_minimum = 1000;
            system.servo[6].mixfunction_maximum = 2000;
            system.servo[6].mixfunction_reverse = 0;
            system.servo[6].failsafe_position = 1000;
            system.servo[7].function = 0;
            system.servo[7].minimum = 1000;
            system.servo[7].maximum = 2000;
            system.servo[7].reverse = 0;
            system.servo[7].mixfunction_minimum = 1000;
            system.servo[7].mixfunction_maximum = 2000;
            system.servo[7].mixfunction_reverse = 0;
            system.servo[7].failsafe_position = 1000;
            system.servo[8].function = 0;
            system.servo[8].minimum = 1000;
            system.servo[8].maximum = 2000;
            system.servo[8].reverse = 0;
            system.servo[8].mixfunction_minimum = 1000;
            system.servo[8].mixfunction_maximum = 2000;
            system.servo[8].mixfunction_reverse = 0;
            system.servo[8].failsafe_position = 1000;
            system.servo[9].function = 0;
            system.servo[9].minimum = 1000;
            system.servo[9].maximum = 2000;
            system.servo[9].reverse = 0;
            system.servo[9].mixfunction_minimum = 1000;
            system.servo[9].mixfunction_maximum = 2000;
            system.servo[9].mixfunction_reverse = 0;
            system.servo[9].failsafe_position = 1000;
            system.servo[10].function = 0;
            system.servo[10].minimum = 1000;
            system.servo[10].maximum = 2000;
            system.servo[10].reverse = 0;
            system.servo[10].mixfunction_minimum = 1000;
            system.servo[10].mixfunction_maximum = 2000;
            system.servo[10].mixfunction_reverse = 0;
            system.servo[10].failsafe_position = 1000;
            system.servo[11].function = 0;
            system.servo[11].minimum = 1000;
            system.servo[11].maximum = 2000;
            system.servo[11].reverse = 0;
            system.servo[11].mixfunction_minimum = 1000;
            system.servo[11].mixfunction_maximum = 2000;
            system.servo[11].mixfunction_reverse = 0;
            system.servo[11].failsafe_position = 1000;
            system.servo[12].function = 0;
            system.servo[12].minimum = 1000;
            system.servo[12].maximum = 2000;
            system.servo[12].reverse = 0;
            system.servo[12].mixfunction_minimum = 1000;
            system.servo[12].mixfunction_maximum = 2000;
            system.servo[12].mixfunction_reverse = 0;
            system.servo[12].failsafe_position = 1000;
            system.servo[13].function = 0;
            system.servo[13].minimum = 1000;
            system.servo[13].maximum = 2000;
            system.servo[13].reverse = 0;
            system.servo[13].mixfunction_minimum = 1000;
            system.servo[13].mixfunction_maximum = 2000;
            system.servo[13].mixfunction_reverse = 0;
            system.servo[13].failsafe_position = 1000;
            system.servo[14].function = 0;
            system.servo[14].minimum = 1000;
            system.servo[14].maximum = 2000;
            system.servo[14].reverse = 0;
            system.servo[14].mixfunction_minimum = 1000;
            system.servo[14].mixfunction_maximum = 2000;
            system.servo[14].mixfunction_reverse = 0;
            system.servo[14].failsafe_position = 1000;
            system.servo[15].function = 0;
            system.servo[15].minimum = 1000;
            system.servo[15].maximum = 2000;
            system.servo[15].reverse = 0;
            system.servo[15].mixfunction_minimum = 1000;
            system.servo[15].mixfunction_maximum = 2000;
            system.servo[15].mixfunction_reverse = 0;
            system.servo[15].failsafe_position = 1000;
            system.is_default = 1;
            system.configlevel = 1;
            system.language = 1;
            system.osd.autoclose_time = 30;
            system.rx.protocol = 0;
            system.rx.diversity = 0;
            system.rx.deadband = 10;
            // All seven rx channel assignments share the same value, 18.
            system.rx.gain_channel = 18;
            system.rx.gain_channel_elevator = 18;
            system.rx.gain_channel_rudder = 18;
            system.rx.trim_channel_aileron = 18;
            system.rx.trim_channel_elevator = 18;
            system.rx.trim_channel_rudder = 18;
            system.rx.rescue_channel = 18;
            system.sensor.reverse_aileron = 0;
            system.sensor.reverse_elevator = 0;
            system.sensor.reverse_rudder = 0;
            system.sensor.deadband = 0;
            system.sensor.lowpass = 4;
            system.servofrequency = 40000;
            system.servo_allow_flaps = 0;
            system.telemetry_type = 0;
            system.telemetry_msb.mode = 0;
            // Every telemetry_msb address field is set to 255 and every tuning type field to 0.
            system.telemetry_msb.addr_voltage_bec = 255;
            system.telemetry_msb.addr_voltage_flight = 255;
            system.telemetry_msb.addr_state = 255;
            system.telemetry_msb.addr_mode = 255;
            system.telemetry_msb.addr_gain_aileron = 255;
            system.telemetry_msb.addr_gain_elevator = 255;
            system.telemetry_msb.addr_gain_rudder = 255;
            system.telemetry_msb.addr_rescue_phase = 255;
            system.telemetry_msb.addr_rescue_count = 255;
            system.telemetry_msb.addr_anglepitch = 255;
            system.telemetry_msb.addr_angleroll = 255;
            system.telemetry_msb.addr_overhead = 255;
            system.telemetry_msb.addr_rcin_aileron = 255;
            system.telemetry_msb.addr_rcin_elevator = 255;
            system.telemetry_msb.addr_rcin_rudder = 255;
            system.telemetry_msb.addr_rcout_aileron = 255;
            system.telemetry_msb.addr_rcout_elevator = 255;
            system.telemetry_msb.addr_rcout_rudder = 255;
            system.telemetry_msb.addr_tuning1 = 255;
            system.telemetry_msb.addr_tuning1_type = 0;
            system.telemetry_msb.addr_tuning2 = 255;
            system.telemetry_msb.addr_tuning2_type = 0;
            system.telemetry_msb.addr_tuning3 = 255;
            system.telemetry_msb.addr_tuning3_type = 0;
            system.telemetry_msb.addr_tuning4 = 255;
            system.telemetry_msb.addr_tuning4_type = 0;
            system.telemetry_msb.addr_debug1 = 255;
            system.telemetry_msb.addr_debug2 = 255;
            system.telemetry_msb.addr_debug3 = 255;
            system.telemetry_msb.addr_debug4 = 255;
            system.telemetry_hott.type = 1;
            system.telemetry_hott.delay_paket = 4;
            system.telemetry_hott.delay_data = 1;
            // mode[0] gets exactly the values that EasyModeConfiguration.setDampeningValues and
            // setDefaultValues assign, with integrator gain and limit at zero on all three axes.
            // Editing one of these presets without the others makes them drift apart.
            mode[0].axis_coupling = 0;
            mode[0].i_torque_optimize = 0;
            mode[0].aileron.direct_part = 100;
            mode[0].aileron.gain_fadeout = 200;
            mode[0].aileron.input_smoothing = 5;
            mode[0].aileron.pid.gain = 0;
            mode[0].aileron.pid.p_gain = 30;
            mode[0].aileron.pid.i_gain = 0;
            mode[0].aileron.pid.i_max = 0;
            mode[0].aileron.pid.d_gain = 15;
            mode[0].aileron.i_limit_per_gain = 0;
            mode[0].aileron.i_decay = 0;
            mode[0].aileron.i_decay_speed = 10;
            mode[0].aileron.i_decay_speed_delay = 1;
            mode[0].elevator.direct_part = 100;
            mode[0].elevator.gain_fadeout = 200;
            mode[0].elevator.input_smoothing = 5;
            mode[0].elevator.pid.gain = 6;
            mode[0].elevator.pid.p_gain = 30;
            mode[0].elevator.pid.i_gain = 0;
            mode[0].elevator.pid.i_max = 0;
            mode[0].elevator.pid.d_gain = 15;
            mode[0].elevator.i_limit_per_gain = 0;
            mode[0].elevator.i_decay = 0;
            mode[0].elevator.i_decay_speed = 10;
            mode[0].elevator.i_decay_speed_delay = 1;
            mode[0].rudder.direct_part = 100;
            mode[0].rudder.gain_fadeout = 200;
            mode[0].rudder.input_smoothing = 5;
            mode[0].rudder.pid.gain = 18;
            mode[0].rudder.pid.p_gain = 30;
            mode[0].rudder.pid.i_gain = 0;
            mode[0].rudder.pid.i_max = 0;
            mode[0].rudder.pid.d_gain = 15;
            mode[0].rudder.i_limit_per_gain = 0;
            mode[0].rudder.i_decay = 0;
            mode[0].rudder.i_decay_speed = 10;
            mode[0].rudder.i_decay_speed_delay = 1;
            // mode[1] matches EasyModeConfiguration.setHeadingValues: identical to mode[0] except
            // for i_gain 30 and i_max 1000 on each axis. In both modes the per-axis gain differs
            // by axis: 0 for aileron, 6 for elevator and 18 for rudder.
            mode[1].axis_coupling = 0;
            mode[1].i_torque_optimize = 0;
            mode[1].aileron.direct_part = 100;
            mode[1].aileron.gain_fadeout = 200;
            mode[1].aileron.input_smoothing = 5;
            mode[1].aileron.pid.gain = 0;
            mode[1].aileron.pid.p_gain = 30;
            mode[1].aileron.pid.i_gain = 30;
            mode[1].aileron.pid.i_max = 1000;
            mode[1].aileron.pid.d_gain = 15;
            mode[1].aileron.i_limit_per_gain = 0;
            mode[1].aileron.i_decay = 0;
            mode[1].aileron.i_decay_speed = 10;
            mode[1].aileron.i_decay_speed_delay = 1;
            mode[1].elevator.direct_part = 100;
            mode[1].elevator.gain_fadeout = 200;
            mode[1].elevator.input_smoothing = 5;
            mode[1].elevator.pid.gain = 6;
            mode[1].elevator.pid.p_gain = 30;
            mode[1].elevator.pid.i_gain = 30;
            mode[1].elevator.pid.i_max = 1000;
            mode[1].elevator.pid.d_gain = 15;
            mode[1].elevator.i_limit_per_gain = 0;
            mode[1].elevator.i_decay = 0;
            mode[1].elevator.i_decay_speed = 10;
            mode[1].elevator.i_decay_speed_delay = 1;
            mode[1].rudder.direct_part = 100;
            mode[1].rudder.gain_fadeout = 200;
            mode[1].rudder.input_smoothing = 5;
            mode[1].rudder.pid.gain = 18;
            mode[1].rudder.pid.p_gain = 30;
            mode[1].rudder.pid.i_gain = 30;
            mode[1].rudder.pid.i_max = 1000;
            mode[1].rudder.pid.d_gain = 15;
            mode[1].rudder.i_limit_per_gain = 0;
            mode[1].rudder.i_decay = 0;
            mode[1].rudder.i_decay_speed = 10;
            mode[1].rudder.i_decay_speed_delay = 1;
        
        }

    }
}
