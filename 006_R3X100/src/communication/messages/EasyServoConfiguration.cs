/*
 * Holds one servo port's configuration as eight integer fields and converts it to and from a fixed
 * 13-byte record. fromBuffer reads the fields in declaration order from a given offset, and
 * getBuffer writes them back in that same order, so the two must change together. The byte-array
 * constructor demands a buffer of exactly SIZE bytes and then calls fromBuffer at offset 0, while
 * the copy constructor and both fromObject overloads copy field by field. Equals compares every
 * field, and setDefaultValues always throws because the message defines no defaults.
 */
using System;
using System.Collections.Generic;
using Plugin.communication;
using STHCommunication.data;

namespace R3X_1_0_0.communication.messages
{
public class EasyServoConfiguration : IMessageData, IDataSerialize
{
	/// <summary>
	/// Lists servo function codes from 0 to 5; the function field below is a plain int, and nothing
	/// in this class converts between the two.
	/// </summary>
	public enum INPUT_EASY_SERVOFUNCTION
	{
		DISABLED = 0
		,AILERON = 1
		,ELEVATOR = 2
		,RUDDER = 3
		,AILERON_ELEVATOR = 4
		,ELEVATOR_RUDDER = 5
	}

	/// <summary>
	/// Equals the sum of the wire widths, 1+2+2+1+2+2+1+2 = 13 bytes; fromBuffer, getSize and the
	/// constructor's length check all depend on it.
	/// </summary>
	public const int SIZE = 13;
	public const uint CHECKSUM = 1973748858;

	// `function` Function Assignment to servoport
	public const string TYPE_function = "uint8";
	/// <summary>
	/// The MIN_ and MAX_ constants give each field's allowed range; no code in this class enforces
	/// them when reading, writing or copying.
	/// </summary>
	public const long MIN_function = 0;
	public const long MAX_function = 0xff;
	public int function;

	// `minimum` Length of lowest pulsetime. Value +-700 for the `100%`  range
	public const string TYPE_minimum = "uint16";
	public const long MIN_minimum = 900;
	public const long MAX_minimum = 1500;
	public int minimum;

	// `maximum` Length of highest pulsetime. Value +-700 for the `100%`  range
	public const string TYPE_maximum = "uint16";
	public const long MIN_maximum = 1500;
	public const long MAX_maximum = 2100;
	public int maximum;

	// `reverse` Signal invert if needed
	public const string TYPE_reverse = "uint8";
	public const long MIN_reverse = 0;
	public const long MAX_reverse = 0xff;
	public int reverse;

	// `mixfunction_minimum` Length of lowest pulsetime. Value +-700 for the `100%`  range. Values are relevant for multi wing models.
	public const string TYPE_mixfunction_minimum = "uint16";
	public const long MIN_mixfunction_minimum = 900;
	public const long MAX_mixfunction_minimum = 1500;
	public int mixfunction_minimum;

	// `mixfunction_maximum` Length of highest pulsetime. Value +-700 for the `100%`  range. Values are relevant for multi wing models.
	public const string TYPE_mixfunction_maximum = "uint16";
	public const long MIN_mixfunction_maximum = 1500;
	public const long MAX_mixfunction_maximum = 2100;
	public int mixfunction_maximum;

	// `mixfunction_reverse` Signal invert if needed
	public const string TYPE_mixfunction_reverse = "uint8";
	public const long MIN_mixfunction_reverse = 0;
	public const long MAX_mixfunction_reverse = 0xff;
	public int mixfunction_reverse;

	// `failsafe_position` Position of servo if no RC is receivd (time value in ms). Value of 65535 keep the servo at last recevied position.
	public const string TYPE_failsafe_position = "uint16";
	public const long MIN_failsafe_position = 0;
	public const long MAX_failsafe_position = 0xffff;
	public int failsafe_position;


	 public EasyServoConfiguration()
	{
	}

	 public EasyServoConfiguration(byte[] buffer)
	{
		// Requires an exact match, unlike fromBuffer, so a 14-byte buffer is rejected here even
		// though fromBuffer would accept it at offset 0.
		if (buffer.Length != this.getSize ())
		{
			throw new Exception ("messagesize("+this.getSize().ToString()+" bytes) not equal to buffersize("+buffer.Length.ToString()+" bytes)");
		}
		this.fromBuffer(buffer, 0);
	}

	 public EasyServoConfiguration(EasyServoConfiguration obj)
	{
		this.fromObject (obj);
	}

	 public string getName()
	{
		return "EasyServoConfiguration";
	}

	 public int getSize()
	{
		return SIZE;
	}

	 public void fromObject(object obj)
	{
		// A null argument also fails the type test, so it throws here before the typed overload is
		// reached.
		if (!(obj is EasyServoConfiguration))
		{
			throw new Exception ("Wrong class type");
		}
		this.fromObject ((EasyServoConfiguration)obj);
	}

	 public void fromObject(EasyServoConfiguration obj)
	{
		this.function = obj.function;
		this.minimum = obj.minimum;
		this.maximum = obj.maximum;
		this.reverse = obj.reverse;
		this.mixfunction_minimum = obj.mixfunction_minimum;
		this.mixfunction_maximum = obj.mixfunction_maximum;
		this.mixfunction_reverse = obj.mixfunction_reverse;
		this.failsafe_position = obj.failsafe_position;
	}

	 public void fromBuffer(byte[] buffer, int position)
	{
		// Checks that the whole record fits from position onward: with a 20-byte buffer, position
		// 7 passes (7+13=20) and position 8 throws (21 > 20).
		if ((position+this.getSize()) > buffer.Length)
		{
			throw new Exception("buffersize("+buffer.Length.ToString()+" bytes) to small for message("+this.getSize().ToString()+" bytes)");
		}
		this.function = NumberConvert.getUInt8(buffer, position);
		position += 1;
		this.minimum = NumberConvert.getUInt16(buffer, position);
		position += 2;
		this.maximum = NumberConvert.getUInt16(buffer, position);
		position += 2;
		this.reverse = NumberConvert.getUInt8(buffer, position);
		position += 1;
		this.mixfunction_minimum = NumberConvert.getUInt16(buffer, position);
		position += 2;
		this.mixfunction_maximum = NumberConvert.getUInt16(buffer, position);
		position += 2;
		this.mixfunction_reverse = NumberConvert.getUInt8(buffer, position);
		position += 1;
		this.failsafe_position = NumberConvert.getUInt16(buffer, position);
		// The last advance leaves position at the record's end, but position is a by-value
		// parameter, so the caller must add SIZE itself to reach a following record.
		position += 2;
	}

	 public byte[] getBuffer()
	{
		List<byte> buffer = new List<byte> ();
		// Emits fields in exactly the order fromBuffer reads them; the uint8 and uint16 widths
		// here must match those reads for a round trip to give the same values.
		buffer.AddRange(NumberConvert.toBufferUInt8(this.function));
		buffer.AddRange(NumberConvert.toBufferUInt16(this.minimum));
		buffer.AddRange(NumberConvert.toBufferUInt16(this.maximum));
		buffer.AddRange(NumberConvert.toBufferUInt8(this.reverse));
		buffer.AddRange(NumberConvert.toBufferUInt16(this.mixfunction_minimum));
		buffer.AddRange(NumberConvert.toBufferUInt16(this.mixfunction_maximum));
		buffer.AddRange(NumberConvert.toBufferUInt8(this.mixfunction_reverse));
		buffer.AddRange(NumberConvert.toBufferUInt16(this.failsafe_position));
		return buffer.ToArray ();

	}

	public override bool Equals (object obj)
	{
		// A null or differently typed argument yields false without calling the typed overload.
		return obj is EasyServoConfiguration && Equals((EasyServoConfiguration)obj);
	}

	 public bool Equals(EasyServoConfiguration obj)
	{
		if (true
		&& this.function.Equals(obj.function)
		&& this.minimum.Equals(obj.minimum)
		&& this.maximum.Equals(obj.maximum)
		&& this.reverse.Equals(obj.reverse)
		&& this.mixfunction_minimum.Equals(obj.mixfunction_minimum)
		&& this.mixfunction_maximum.Equals(obj.mixfunction_maximum)
		&& this.mixfunction_reverse.Equals(obj.mixfunction_reverse)
		&& this.failsafe_position.Equals(obj.failsafe_position)
		 )
		{
			return true;
		}
		return false;
	}

	public void setDefaultValues()
	{
		// Callers must fill every field themselves, from a buffer or through fromObject, because
		// this always throws.
		throw new Exception ("No default values available for this message");
	}

}
}
