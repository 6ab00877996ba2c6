/*
 * Carries a device status snapshot (uptime, voltages, temperature, error flags, wizard state, RC
 * inputs, servo pulses, three axis blocks, orientation and four debug words) and converts it to
 * and from a fixed 154-byte record. fromBuffer walks an offset through the buffer in declaration
 * order, decoding scalars and arrays with NumberConvert and handing 8-byte slices to the nested
 * EasyStatusRCInput and EasyStatusAxis objects. getBuffer mirrors that by appending each part in
 * the same order. fromObject makes a deep copy, allocating fresh arrays and nested objects so the
 * copy shares no mutable state with its source. Equals compares every scalar, every array element
 * and each nested object.
 */
using System;
using System.Collections.Generic;
using Plugin.communication;
using STHCommunication.data;

namespace R3X_1_0_0.communication.messages
{
public class EasyStatusMessage : IMessageData, IDataSerialize
{
	/// <summary>
	/// Sum of wire widths: 18 bytes of leading values, 4 single bytes, 36 for rcinput, 16 for the
	/// two RC input ports, 32 for servo, 24 for the three axes, then 1+2+2+1+2 and 16 for the debug
	/// words, giving 154.
	/// </summary>
	public const int SIZE = 154;
	public const uint CHECKSUM = 2473839031;

	/// <summary>
	/// Starts at VERSION in every new instance, but fromBuffer and fromObject overwrite it with
	/// whatever the source holds, so a decoded message can carry another version number.
	/// </summary>
	public int version = VERSION;

	public const string TYPE_version = "uint16";
	public const byte GET_EASYSTATUS = 10;
	public const int VERSION = 1;

	// Uptime in milliseconds
	public const string TYPE_uptime = "uint32";
	public const long MIN_uptime = 0;
	public const long MAX_uptime = 0xffffffff;
	/// <summary>
	/// Held as long because a uint32 up to 0xffffffff does not fit in int; getBuffer casts it back
	/// to uint, which in the default unchecked context keeps only the low 32 bits.
	/// </summary>
	public long uptime;

	// Performance measuring
	public const string TYPE_performance = "uint16";
	public const long MIN_performance = 0;
	public const long MAX_performance = 0xffff;
	public int performance;

	// Temperature in 1/10 °C
	public const string TYPE_temperature = "int16";
	public const long MIN_temperature = -0x8000;
	public const long MAX_temperature = 0x7fff;
	/// <summary>
	/// Signed tenths of a degree, so 235 means 23.5 °C and -50 means -5.0 °C.
	/// </summary>
	public int temperature;

	// Battery voltage bec
	public const string TYPE_voltage_bec = "uint16";
	public const long MIN_voltage_bec = 0;
	public const long MAX_voltage_bec = 0xffff;
	public int voltage_bec;

	// Battery voltage flightpack
	public const string TYPE_voltage_flight = "uint16";
	public const long MIN_voltage_flight = 0;
	public const long MAX_voltage_flight = 0xffff;
	public int voltage_flight;

	// ErrorFlags
	public const string TYPE_errormode = "uint32";
	public const long MIN_errormode = 0;
	public const long MAX_errormode = 0xffffffff;
	/// <summary>
	/// The ERRORMODE_ constants run from 0 to 10 and are never combined with errormode inside this
	/// class; errormode is a long for the same uint32 reason as uptime.
	/// </summary>
	public const int ERRORMODE_BROWNOUT = 0;
	public const int ERRORMODE_WATCHDOG = 1;
	public const int ERRORMODE_SENSORERROR_FLIGHT = 2;
	public const int ERRORMODE_SENSORERROR_RESCUE = 3;
	public const int ERRORMODE_UNCONFIGURED = 4;
	public const int ERRORMODE_GYROCALIB = 5;
	public const int ERRORMODE_RCSIGNAL = 6;
	public const int ERRORMODE_RCCALIB = 7;
	public const int ERRORMODE_MSB_SENSOR_SPEED = 8;
	public const int ERRORMODE_MSB_SENSOR_RESCUE = 9;
	public const int ERRORMODE_RESCUESENSOR = 10;
	public long errormode;

	// WizardRunning
	public const string TYPE_wizard_running = "uint8";
	public const long MIN_wizard_running = 0;
	public const long MAX_wizard_running = 0xff;
	public int wizard_running;

	// Wizard ID
	public enum WIZARD_ID
	{
		/// <summary>
		/// DISABLED is 0xff, the largest value a uint8 can hold.
		/// </summary>
		EASYSETUP = 22
		,DISABLED = 0xff
	}

	// EasySetup Wizard Page Id
	public enum WIZARD_PAGE_EASYSETUP
	{
		/// <summary>
		/// Page ids run from 0 to 25 without gaps, and DISABLED again takes 0xff.
		/// </summary>
		LANGUAGE = 0
		, EASYEXPERT = 1
		, RCSCAN = 2
		, RCMANUAL = 3
		, RCWAIT = 4
		, RCNOTFOUND = 5
		, RCFOUND = 6
		, GAIN_HINT = 7
		, GAIN_DETECT = 8
		, GAIN_NOT_FOUND_RXMODE = 9
		, GAIN_CALIBRATION = 10
		, AILERON_RIGHT_HINT = 11
		, AILERON_RIGHT_DETECT = 12
		, AILERON_LEFT_DETECT = 13
		, AILERON_LEFT_HINT = 14
		, AILERON_ERROR = 15
		, ELEVATOR_CLIMB_HINT = 16
		, ELEVATOR_CLIMB_DETECT = 17
		, ELEVATOR_DESCENT_DETECT = 18
		, ELEVATOR_DESCENT_HINT = 19
		, ELEVATOR_ERROR = 20
		, RUDDER_RIGHT_HINT = 21
		, RUDDER_RIGHT_DETECT = 22
		, RUDDER_LEFT_DETECT = 23
		, RUDDER_LEFT_HINT = 24
		, RUDDER_ERROR = 25
		,DISABLED = 0xff
	}

	// WizardPage
	public const string TYPE_wizard_page = "uint8";
	public const long MIN_wizard_page = 0;
	public const long MAX_wizard_page = 0xff;
	public int wizard_page;

	// Mode
	public const string TYPE_mode = "uint8";
	public const long MIN_mode = 0;
	public const long MAX_mode = 0xff;
	public int mode;

	// RC-Input active source
	public const string TYPE_rcinput_activeid = "uint8";
	public const long MIN_rcinput_activeid = 0;
	public const long MAX_rcinput_activeid = 0xff;
	public int rcinput_activeid;

	// RC-Input
	public const string TYPE_rcinput = "uint16";
	public const long MIN_rcinput = 0;
	public const long MAX_rcinput = 0xffff;
	/// <summary>
	/// Sized to 18 because fromBuffer reads and Equals compares exactly 18 entries; getBuffer
	/// passes the whole array to NumberConvert, so its length must stay 18 for the output to read
	/// back at the same offsets.
	/// </summary>
	public int[] rcinput = new int[18];

	// RC-Input Port
	public const string TYPE_rcinput_port = "EasyStatusRCInput";
	/// <summary>
	/// Both elements must exist before fromBuffer runs, because it fills them in place rather than
	/// creating them; each takes 8 bytes on the wire.
	/// </summary>
	public EasyStatusRCInput[] rcinput_port = new EasyStatusRCInput[] { new EasyStatusRCInput(), new EasyStatusRCInput() };

	// Servo Port Pulsetime
	public const string TYPE_servo = "uint16";
	public const long MIN_servo = 0;
	public const long MAX_servo = 0xffff;
	/// <summary>
	/// Sixteen pulse times, read, written and compared index by index like rcinput.
	/// </summary>
	public int[] servo = new int[16];

	// Aileron
	public const string TYPE_aileron = "EasyStatusAxis";
	/// <summary>
	/// Created up front for the same reason as rcinput_port: fromBuffer fills the axis objects in
	/// place, 8 bytes each.
	/// </summary>
	public EasyStatusAxis aileron = new EasyStatusAxis();

	// Elevator
	public const string TYPE_elevator = "EasyStatusAxis";
	public EasyStatusAxis elevator = new EasyStatusAxis();

	// Rudder
	public const string TYPE_rudder = "EasyStatusAxis";
	public EasyStatusAxis rudder = new EasyStatusAxis();

	// Gain
	public const string TYPE_gain = "uint8";
	public const long MIN_gain = 0;
	public const long MAX_gain = 0xff;
	public int gain;

	// Orientation Roll
	public const string TYPE_orientation_roll = "int16";
	public const long MIN_orientation_roll = -0x8000;
	public const long MAX_orientation_roll = 0x7fff;
	public int orientation_roll;

	// Orientation Pitch
	public const string TYPE_orientation_pitch = "int16";
	public const long MIN_orientation_pitch = -0x8000;
	public const long MAX_orientation_pitch = 0x7fff;
	public int orientation_pitch;

	// Orientation Overhead
	public const string TYPE_orientation_overhead = "uint8";
	public const long MIN_orientation_overhead = 0;
	public const long MAX_orientation_overhead = 0xff;
	public int orientation_overhead;

	// Debugging
	public const string TYPE_debug_available = "uint16";
	public const long MIN_debug_available = 0;
	public const long MAX_debug_available = 0xffff;
	public int debug_available;

	public const string TYPE_debug1 = "int32";
	/// <summary>
	/// debug1 to debug4 are signed 32-bit values stored as long; getBuffer casts them to int, which
	/// in an unchecked context keeps only the low 32 bits.
	/// </summary>
	public const long MIN_debug1 = -0x80000000;
	public const long MAX_debug1 = 0x7fffffff;
	public long debug1;

	public const string TYPE_debug2 = "int32";
	public const long MIN_debug2 = -0x80000000;
	public const long MAX_debug2 = 0x7fffffff;
	public long debug2;

	public const string TYPE_debug3 = "int32";
	public const long MIN_debug3 = -0x80000000;
	public const long MAX_debug3 = 0x7fffffff;
	public long debug3;

	public const string TYPE_debug4 = "int32";
	public const long MIN_debug4 = -0x80000000;
	public const long MAX_debug4 = 0x7fffffff;
	public long debug4;


	 public EasyStatusMessage()
	{
	}

	 public EasyStatusMessage(byte[] buffer)
	{
		// Requires exactly 154 bytes, whereas fromBuffer accepts a longer buffer at an offset.
		if (buffer.Length != this.getSize ())
		{
			throw new Exception ("messagesize("+this.getSize().ToString()+" bytes) not equal to buffersize("+buffer.Length.ToString()+" bytes)");
		}
		this.fromBuffer(buffer, 0);
	}

	 public EasyStatusMessage(EasyStatusMessage obj)
	{
		this.fromObject (obj);
	}

	 public string getName()
	{
		return "EasyStatusMessage";
	}

	 public int getSize()
	{
		return SIZE;
	}

	 public void fromObject(object obj)
	{
		// A null argument fails the type test too and throws the same exception.
		if (!(obj is EasyStatusMessage))
		{
			throw new Exception ("Wrong class type");
		}
		this.fromObject ((EasyStatusMessage)obj);
	}

	 public void fromObject(EasyStatusMessage obj)
	{
		this.version = obj.version;
		this.uptime = obj.uptime;
		this.performance = obj.performance;
		this.temperature = obj.temperature;
		this.voltage_bec = obj.voltage_bec;
		this.voltage_flight = obj.voltage_flight;
		this.errormode = obj.errormode;
		this.wizard_running = obj.wizard_running;
		this.wizard_page = obj.wizard_page;
		this.mode = obj.mode;
		this.rcinput_activeid = obj.rcinput_activeid;
		// Allocates a new array instead of reusing obj.rcinput, so later changes to either message
		// do not show up in the other.
		this.rcinput = new int[18];
		this.rcinput[0] = obj.rcinput[0];
		this.rcinput[1] = obj.rcinput[1];
		this.rcinput[2] = obj.rcinput[2];
		this.rcinput[3] = obj.rcinput[3];
		this.rcinput[4] = obj.rcinput[4];
		this.rcinput[5] = obj.rcinput[5];
		this.rcinput[6] = obj.rcinput[6];
		this.rcinput[7] = obj.rcinput[7];
		this.rcinput[8] = obj.rcinput[8];
		this.rcinput[9] = obj.rcinput[9];
		this.rcinput[10] = obj.rcinput[10];
		this.rcinput[11] = obj.rcinput[11];
		this.rcinput[12] = obj.rcinput[12];
		this.rcinput[13] = obj.rcinput[13];
		this.rcinput[14] = obj.rcinput[14];
		this.rcinput[15] = obj.rcinput[15];
		this.rcinput[16] = obj.rcinput[16];
		this.rcinput[17] = obj.rcinput[17];
		// Builds new nested objects through their copy constructors, so no port or axis object is
		// shared with obj.
		this.rcinput_port = new EasyStatusRCInput[2];
		this.rcinput_port[0] = new EasyStatusRCInput(obj.rcinput_port[0]);
		this.rcinput_port[1] = new EasyStatusRCInput(obj.rcinput_port[1]);
		this.servo = new int[16];
		this.servo[0] = obj.servo[0];
		this.servo[1] = obj.servo[1];
		this.servo[2] = obj.servo[2];
		this.servo[3] = obj.servo[3];
		this.servo[4] = obj.servo[4];
		this.servo[5] = obj.servo[5];
		this.servo[6] = obj.servo[6];
		this.servo[7] = obj.servo[7];
		this.servo[8] = obj.servo[8];
		this.servo[9] = obj.servo[9];
		this.servo[10] = obj.servo[10];
		this.servo[11] = obj.servo[11];
		this.servo[12] = obj.servo[12];
		this.servo[13] = obj.servo[13];
		this.servo[14] = obj.servo[14];
		this.servo[15] = obj.servo[15];
		this.aileron = new EasyStatusAxis(obj.aileron);
		this.elevator = new EasyStatusAxis(obj.elevator);
		this.rudder = new EasyStatusAxis(obj.rudder);
		this.gain = obj.gain;
		this.orientation_roll = obj.orientation_roll;
		this.orientation_pitch = obj.orientation_pitch;
		this.orientation_overhead = obj.orientation_overhead;
		this.debug_available = obj.debug_available;
		this.debug1 = obj.debug1;
		this.debug2 = obj.debug2;
		this.debug3 = obj.debug3;
		this.debug4 = obj.debug4;
	}

	 public void fromBuffer(byte[] buffer, int position)
	{
		// Checks there is room for all 154 bytes from position: with a 200-byte buffer, position
		// 46 passes (46+154=200) and position 47 throws.
		if ((position+this.getSize()) > buffer.Length)
		{
			throw new Exception("buffersize("+buffer.Length.ToString()+" bytes) to small for message("+this.getSize().ToString()+" bytes)");
		}
		this.version = NumberConvert.getUInt16(buffer, position);
		position += 2;
		this.uptime = NumberConvert.getUInt32(buffer, position);
		position += 4;
		this.performance = NumberConvert.getUInt16(buffer, position);
		position += 2;
		this.temperature = NumberConvert.getInt16(buffer, position);
		position += 2;
		this.voltage_bec = NumberConvert.getUInt16(buffer, position);
		position += 2;
		this.voltage_flight = NumberConvert.getUInt16(buffer, position);
		position += 2;
		this.errormode = NumberConvert.getUInt32(buffer, position);
		position += 4;
		this.wizard_running = NumberConvert.getUInt8(buffer, position);
		position += 1;
		this.wizard_page = NumberConvert.getUInt8(buffer, position);
		position += 1;
		this.mode = NumberConvert.getUInt8(buffer, position);
		position += 1;
		this.rcinput_activeid = NumberConvert.getUInt8(buffer, position);
		position += 1;
		// The array returned by NumberConvert replaces the field, so its length now comes from the
		// 18 passed here.
		this.rcinput = NumberConvert.getUInt16Array(buffer, position, 18);
		position += 2*18;
		// Nested parts decode themselves at the current offset. The fixed advance of 8 assumes
		// each part's record is 8 bytes, so a change to those types needs matching changes here,
		// in SIZE and in getBuffer.
		this.rcinput_port[0].fromBuffer(buffer, position);
		position += 8;
		this.rcinput_port[1].fromBuffer(buffer, position);
		position += 8;
		this.servo = NumberConvert.getUInt16Array(buffer, position, 16);
		position += 2*16;
		this.aileron.fromBuffer(buffer, position);
		position += 8;
		this.elevator.fromBuffer(buffer, position);
		position += 8;
		this.rudder.fromBuffer(buffer, position);
		position += 8;
		this.gain = NumberConvert.getUInt8(buffer, position);
		position += 1;
		this.orientation_roll = NumberConvert.getInt16(buffer, position);
		position += 2;
		this.orientation_pitch = NumberConvert.getInt16(buffer, position);
		position += 2;
		this.orientation_overhead = NumberConvert.getUInt8(buffer, position);
		position += 1;
		this.debug_available = NumberConvert.getUInt16(buffer, position);
		position += 2;
		this.debug1 = NumberConvert.getInt32(buffer, position);
		position += 4;
		this.debug2 = NumberConvert.getInt32(buffer, position);
		position += 4;
		this.debug3 = NumberConvert.getInt32(buffer, position);
		position += 4;
		this.debug4 = NumberConvert.getInt32(buffer, position);
		// The final advance brings position to its start plus 154, but position is a by-value
		// parameter, so the caller must advance its own offset.
		position += 4;
	}

	 public byte[] getBuffer()
	{
		List<byte> buffer = new List<byte> ();
		// Writes in the same order and widths that fromBuffer reads, so any added or moved field
		// must be changed in both places and in SIZE.
		buffer.AddRange(NumberConvert.toBufferUInt16(this.version));
		buffer.AddRange(NumberConvert.toBufferUInt32((uint)this.uptime));
		buffer.AddRange(NumberConvert.toBufferUInt16(this.performance));
		buffer.AddRange(NumberConvert.toBufferInt16(this.temperature));
		buffer.AddRange(NumberConvert.toBufferUInt16(this.voltage_bec));
		buffer.AddRange(NumberConvert.toBufferUInt16(this.voltage_flight));
		buffer.AddRange(NumberConvert.toBufferUInt32((uint)this.errormode));
		buffer.AddRange(NumberConvert.toBufferUInt8(this.wizard_running));
		buffer.AddRange(NumberConvert.toBufferUInt8(this.wizard_page));
		buffer.AddRange(NumberConvert.toBufferUInt8(this.mode));
		buffer.AddRange(NumberConvert.toBufferUInt8(this.rcinput_activeid));
		buffer.AddRange(NumberConvert.toBufferUInt16( this.rcinput));
		// Nested parts serialize themselves, and their bytes land exactly where fromBuffer expects
		// the 8-byte slices.
		buffer.AddRange((this.rcinput_port[0]).getBuffer());
		buffer.AddRange((this.rcinput_port[1]).getBuffer());
		buffer.AddRange(NumberConvert.toBufferUInt16( this.servo));
		buffer.AddRange((this.aileron).getBuffer());
		buffer.AddRange((this.elevator).getBuffer());
		buffer.AddRange((this.rudder).getBuffer());
		buffer.AddRange(NumberConvert.toBufferUInt8(this.gain));
		buffer.AddRange(NumberConvert.toBufferInt16(this.orientation_roll));
		buffer.AddRange(NumberConvert.toBufferInt16(this.orientation_pitch));
		buffer.AddRange(NumberConvert.toBufferUInt8(this.orientation_overhead));
		buffer.AddRange(NumberConvert.toBufferUInt16(this.debug_available));
		buffer.AddRange(NumberConvert.toBufferInt32((int)this.debug1));
		buffer.AddRange(NumberConvert.toBufferInt32((int)this.debug2));
		buffer.AddRange(NumberConvert.toBufferInt32((int)this.debug3));
		buffer.AddRange(NumberConvert.toBufferInt32((int)this.debug4));
		return buffer.ToArray ();

	}

	/// <summary>
	/// Returns false for null or another type without reaching the typed overload.
	/// </summary>
	public override bool Equals (object obj)
	{
		return obj is EasyStatusMessage && Equals((EasyStatusMessage)obj);
	}

	 public bool Equals(EasyStatusMessage obj)
	{
		// Compares arrays element by element and nested parts through their own Equals;
		// short-circuiting stops at the first differing field.
		if (true
		&& this.version.Equals(obj.version)
		&& this.uptime.Equals(obj.uptime)
		&& this.performance.Equals(obj.performance)
		&& this.temperature.Equals(obj.temperature)
		&& this.voltage_bec.Equals(obj.voltage_bec)
		&& this.voltage_flight.Equals(obj.voltage_flight)
		&& this.errormode.Equals(obj.errormode)
		&& this.wizard_running.Equals(obj.wizard_running)
		&& this.wizard_page.Equals(obj.wizard_page)
		&& this.mode.Equals(obj.mode)
		&& this.rcinput_activeid.Equals(obj.rcinput_activeid)
		&& this.rcinput[0].Equals(obj.rcinput[0])
		&& this.rcinput[1].Equals(obj.rcinput[1])
		&& this.rcinput[2].Equals(obj.rcinput[2])
		&& this.rcinput[3].Equals(obj.rcinput[3])
		&& this.rcinput[4].Equals(obj.rcinput[4])
		&& this.rcinput[5].Equals(obj.rcinput[5])
		&& this.rcinput[6].Equals(obj.rcinput[6])
		&& this.rcinput[7].Equals(obj.rcinput[7])
		&& this.rcinput[8].Equals(obj.rcinput[8])
		&& this.rcinput[9].Equals(obj.rcinput[9])
		&& this.rcinput[10].Equals(obj.rcinput[10])
		&& this.rcinput[11].Equals(obj.rcinput[11])
		&& this.rcinput[12].Equals(obj.rcinput[12])
		&& this.rcinput[13].Equals(obj.rcinput[13])
		&& this.rcinput[14].Equals(obj.rcinput[14])
		&& this.rcinput[15].Equals(obj.rcinput[15])
		&& this.rcinput[16].Equals(obj.rcinput[16])
		&& this.rcinput[17].Equals(obj.rcinput[17])
		&& this.rcinput_port[0].Equals(obj.rcinput_port[0])
		&& this.rcinput_port[1].Equals(obj.rcinput_port[1])
		&& this.servo[0].Equals(obj.servo[0])
		&& this.servo[1].Equals(obj.servo[1])
		&& this.servo[2].Equals(obj.servo[2])
		&& this.servo[3].Equals(obj.servo[3])
		&& this.servo[4].Equals(obj.servo[4])
		&& this.servo[5].Equals(obj.servo[5])
		&& this.servo[6].Equals(obj.servo[6])
		&& this.servo[7].Equals(obj.servo[7])
		&& this.servo[8].Equals(obj.servo[8])
		&& this.servo[9].Equals(obj.servo[9])
		&& this.servo[10].Equals(obj.servo[10])
		&& this.servo[11].Equals(obj.servo[11])
		&& this.servo[12].Equals(obj.servo[12])
		&& this.servo[13].Equals(obj.servo[13])
		&& this.servo[14].Equals(obj.servo[14])
		&& this.servo[15].Equals(obj.servo[15])
		&& this.aileron.Equals(obj.aileron)
		&& this.elevator.Equals(obj.elevator)
		&& this.rudder.Equals(obj.rudder)
		&& this.gain.Equals(obj.gain)
		&& this.orientation_roll.Equals(obj.orientation_roll)
		&& this.orientation_pitch.Equals(obj.orientation_pitch)
		&& this.orientation_overhead.Equals(obj.orientation_overhead)
		&& this.debug_available.Equals(obj.debug_available)
		&& this.debug1.Equals(obj.debug1)
		&& this.debug2.Equals(obj.debug2)
		&& this.debug3.Equals(obj.debug3)
		&& this.debug4.Equals(obj.debug4)
		 )
		{
			return true;
		}
		return false;
	}

	public void setDefaultValues()
	{
		// Always throws, so callers must populate a message from a buffer, through fromObject or
		// by assigning fields directly.
		throw new Exception ("No default values available for this message");
	}

}
}
