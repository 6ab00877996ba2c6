/*
 * Holds a 32-byte record of uint32, uint8 and uint16 fields plus a seven-byte options array, and
 * converts it to and from a byte array. fromBuffer walks the fields in declaration order from a
 * start offset, advancing by each field's width, and getBuffer appends them in the same order, so
 * the two together define one fixed layout. fromObject copies every field and gives the options
 * array its own storage. Equals compares every field, including each option byte. Instances come
 * from the default constructor, an exact 32-byte array, or another instance.
 */
namespace R3X_1_0_0.communication.messages {
    #region

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Plugin.communication;
    using STHCommunication.data;
    

    #endregion

    public class VersionMessage : IMessageData, IDataSerialize {
    /// <summary>
    /// SIZE is the total of the field widths: 4+1+1+1+1+4+7+1+2+2+2+2+1+1+1+1 = 32. Adding or
    /// resizing a field means updating this value, fromBuffer and getBuffer together.
    /// </summary>
    public const int SIZE = 32;
    public const uint CHECKSUM = 619303742;

    public const string TYPE_device = "uint32";

    public const long MIN_device = 0;
    public const long MAX_device = 4294967295;

    /// <summary>
    /// The 32-bit unsigned fields use long because int cannot hold values above 2147483647, while
    /// MAX_device is 4294967295.
    /// </summary>
    public long device;

    public const string TYPE_hardware_major = "uint8";

    public const long MIN_hardware_major = 0;
    public const long MAX_hardware_major = 255;

    public int hardware_major;

    public const string TYPE_hardware_minor = "uint8";

    public const long MIN_hardware_minor = 0;
    public const long MAX_hardware_minor = 255;

    public int hardware_minor;

    public const string TYPE_bootloader_major = "uint8";

    public const long MIN_bootloader_major = 0;
    public const long MAX_bootloader_major = 255;

    public int bootloader_major;

    public const string TYPE_bootloader_minor = "uint8";

    public const long MIN_bootloader_minor = 0;
    public const long MAX_bootloader_minor = 255;

    public int bootloader_minor;

    public const string TYPE_serialnumber = "uint32";

    public const long MIN_serialnumber = 0;
    public const long MAX_serialnumber = 4294967295;

    public long serialnumber;

    public const string TYPE_options = "uint8";

    public const long MIN_options = 0;
    public const long MAX_options = 255;

    /// <summary>
    /// Starts as seven zeros, so a default-constructed instance can be copied, compared or
    /// serialized. fromObject and Equals index elements 0 to 6 directly and throw if the array is
    /// ever shorter.
    /// </summary>
    public int[] options = new int[7];

    public const string TYPE_firmware_type = "uint8";

    public const long MIN_firmware_type = 0;
    public const long MAX_firmware_type = 255;

    public int firmware_type;

    public const string TYPE_major = "uint16";

    public const long MIN_major = 0;
    public const long MAX_major = 65535;

    public int major;

    public const string TYPE_minor = "uint16";

    public const long MIN_minor = 0;
    public const long MAX_minor = 65535;

    public int minor;

    public const string TYPE_patch = "uint16";

    public const long MIN_patch = 0;
    public const long MAX_patch = 65535;

    public int patch;

    public const string TYPE_timestamp_year = "uint16";

    public const long MIN_timestamp_year = 0;
    public const long MAX_timestamp_year = 65535;

    public int timestamp_year;

    public const string TYPE_timestamp_month = "uint8";

    public const long MIN_timestamp_month = 0;
    public const long MAX_timestamp_month = 255;

    public int timestamp_month;

    public const string TYPE_timestamp_day = "uint8";

    public const long MIN_timestamp_day = 0;
    public const long MAX_timestamp_day = 255;

    public int timestamp_day;

    public const string TYPE_timestamp_hour = "uint8";

    public const long MIN_timestamp_hour = 0;
    public const long MAX_timestamp_hour = 255;

    public int timestamp_hour;

    public const string TYPE_timestamp_minute = "uint8";

    public const long MIN_timestamp_minute = 0;
    public const long MAX_timestamp_minute = 255;

    public int timestamp_minute;
    public const byte GETVERSION = 0x1;

    public VersionMessage() {
                            }

    public VersionMessage(byte[] buffer) {
                                          // Requires the exact length, so a 33-byte array is
                                          // rejected here even though fromBuffer on its own would
                                          // parse the first 32 bytes.
                                          if(buffer.Length!=this.getSize()) throw new Exception("messagesize("+getSize()+" bytes) not equal to buffersize("+buffer.Length+" bytes)");
                                          this.fromBuffer(buffer, 0);
                                          }

    public VersionMessage(VersionMessage obj) {
                                              this.fromObject(obj);
                                              }

    public string getName() {
        return "VersionMessage";
    }

    public int getSize() {
        return SIZE;
    }

    public void fromObject(object obj) {
        if (!(obj is VersionMessage)) throw new Exception("Wrong class type");
        this.fromObject((VersionMessage) obj);
    }

    public void fromObject(VersionMessage obj) {
        this.device = obj.device;
        this.hardware_major = obj.hardware_major;
        this.hardware_minor = obj.hardware_minor;
        this.bootloader_major = obj.bootloader_major;
        this.bootloader_minor = obj.bootloader_minor;
        this.serialnumber = obj.serialnumber;
        // A fresh array is allocated so this instance does not share the source's options array.
        // Later writes to one instance's options do not show in the other.
        this.options = new int[7];
        this.options[0] = obj.options[0];
        this.options[1] = obj.options[1];
        this.options[2] = obj.options[2];
        this.options[3] = obj.options[3];
        this.options[4] = obj.options[4];
        this.options[5] = obj.options[5];
        this.options[6] = obj.options[6];
        this.firmware_type = obj.firmware_type;
        this.major = obj.major;
        this.minor = obj.minor;
        this.patch = obj.patch;
        this.timestamp_year = obj.timestamp_year;
        this.timestamp_month = obj.timestamp_month;
        this.timestamp_day = obj.timestamp_day;
        this.timestamp_hour = obj.timestamp_hour;
        this.timestamp_minute = obj.timestamp_minute;
                            }

    public void fromBuffer(byte[] buffer, int position) 
    {
        // Example: a 40-byte array allows positions 0 to 8, and position 9 throws because 9 + 32 =
        // 41 > 40.
        if (position+getSize() > buffer.Length)
        {
        throw new Exception("buffersize(" + buffer.Length + " bytes) to small for message(" + getSize() + " bytes)");                   
        }
        
        // Offsets relative to position: device at 0-3, the hardware bytes at 4-5, the bootloader
        // bytes at 6-7 and serialnumber at 8-11.
        this.device = NumberConvert.getUInt32(buffer, position);position+=4;
        this.hardware_major = NumberConvert.getUInt8(buffer, position);position+=1;
        this.hardware_minor = NumberConvert.getUInt8(buffer, position);position+=1;
        this.bootloader_major = NumberConvert.getUInt8(buffer, position);position+=1;
        this.bootloader_minor = NumberConvert.getUInt8(buffer, position);position+=1;
        this.serialnumber = NumberConvert.getUInt32(buffer, position);position+=4;
        // options covers offsets 12 to 18. The assignment replaces the array reference with
        // whatever getUInt8Array returns rather than filling the existing array.
        this.options = NumberConvert.getUInt8Array(buffer, position, 7);position+=7;
        // firmware_type sits at offset 19 and the three 16-bit version fields at 20-21, 22-23 and
        // 24-25. The timestamp fills 26-31: year in two bytes, then month, day, hour and minute in
        // one byte each.
        this.firmware_type = NumberConvert.getUInt8(buffer, position);position+=1;
        this.major = NumberConvert.getUInt16(buffer, position);position+=2;
        this.minor = NumberConvert.getUInt16(buffer, position);position+=2;
        this.patch = NumberConvert.getUInt16(buffer, position);position+=2;
        this.timestamp_year = NumberConvert.getUInt16(buffer, position);position+=2;
        this.timestamp_month = NumberConvert.getUInt8(buffer, position);position+=1;
        this.timestamp_day = NumberConvert.getUInt8(buffer, position);position+=1;
        this.timestamp_hour = NumberConvert.getUInt8(buffer, position);position+=1;
        this.timestamp_minute = NumberConvert.getUInt8(buffer, position);position+=1;
    }
            
    
    public byte[] getBuffer() {
    List<byte> ret = new List<byte>();
    // Must mirror fromBuffer's order and widths exactly. Swapping two appends would shift every
    // later field for a reader that uses fromBuffer.
    ret.AddRange(NumberConvert.toBufferUInt32(this.device));
    ret.AddRange(NumberConvert.toBufferUInt8(this.hardware_major));
    ret.AddRange(NumberConvert.toBufferUInt8(this.hardware_minor));
    ret.AddRange(NumberConvert.toBufferUInt8(this.bootloader_major));
    ret.AddRange(NumberConvert.toBufferUInt8(this.bootloader_minor));
    ret.AddRange(NumberConvert.toBufferUInt32(this.serialnumber));
    // The whole options array goes through the array overload, so the layout depends on it holding
    // seven entries to fill offsets 12 to 18.
    ret.AddRange(NumberConvert.toBufferUInt8(this.options));
    ret.AddRange(NumberConvert.toBufferUInt8(this.firmware_type));
    ret.AddRange(NumberConvert.toBufferUInt16(this.major));
    ret.AddRange(NumberConvert.toBufferUInt16(this.minor));
    ret.AddRange(NumberConvert.toBufferUInt16(this.patch));
    ret.AddRange(NumberConvert.toBufferUInt16(this.timestamp_year));
    ret.AddRange(NumberConvert.toBufferUInt8(this.timestamp_month));
    ret.AddRange(NumberConvert.toBufferUInt8(this.timestamp_day));
    ret.AddRange(NumberConvert.toBufferUInt8(this.timestamp_hour));
    ret.AddRange(NumberConvert.toBufferUInt8(this.timestamp_minute));
        return ret.ToArray();
        }

    public override bool Equals(object obj) {
        // Returns false for null or a different type, then falls through to the field-by-field
        // comparison.
        return (obj is VersionMessage) && this.Equals((VersionMessage) obj);
    }

    public bool Equals(VersionMessage obj) {
                                          // Short-circuit && stops the comparison at the first
                                          // differing field. Option bytes are compared index by
                                          // index, not by array reference.
                                          if ((this.device.Equals(obj.device) && 
                                          this.hardware_major.Equals(obj.hardware_major) && 
                                          this.hardware_minor.Equals(obj.hardware_minor) && 
                                          this.bootloader_major.Equals(obj.bootloader_major) && 
                                          this.bootloader_minor.Equals(obj.bootloader_minor) && 
                                          this.serialnumber.Equals(obj.serialnumber) && 
                                          this.options[0].Equals(obj.options[0]) && 
                                          this.options[1].Equals(obj.options[1]) && 
                                          this.options[2].Equals(obj.options[2]) && 
                                          this.options[3].Equals(obj.options[3]) && 
                                          this.options[4].Equals(obj.options[4]) && 
                                          this.options[5].Equals(obj.options[5]) && 
                                          this.options[6].Equals(obj.options[6]) && 
                                          this.firmware_type.Equals(obj.firmware_type) && 
                                          this.major.Equals(obj.major) && 
                                          this.minor.Equals(obj.minor) && 
                                          this.patch.Equals(obj.patch) && 
                                          this.timestamp_year.Equals(obj.timestamp_year) && 
                                          this.timestamp_month.Equals(obj.timestamp_month) && 
                                          this.timestamp_day.Equals(obj.timestamp_day) && 
                                          this.timestamp_hour.Equals(obj.timestamp_hour) && 
                                          this.timestamp_minute.Equals(obj.timestamp_minute) 
                                          )) return true;
        return false;
    } 

    public void setDefaultValues()
    {
        // Always throws, so a caller needing a populated instance must parse one from a buffer or
        // set the fields directly.
        throw new Exception("No default values available for this message");
    }
}



}
