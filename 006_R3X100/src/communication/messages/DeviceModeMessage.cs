/*
 * Holds a one-byte message with a device mode value and converts it between a public int field and
 * its single-byte wire form. An instance is filled by parsing a byte array with fromBuffer, by
 * copying another instance with fromObject, or by setting devicemode directly. getBuffer writes
 * the value back out. The nested enum and the byte constants sit beside the raw field, which stays
 * a plain int.
 */
namespace R3X_1_0_0.communication.messages {
    #region

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Plugin.communication;
    using STHCommunication.data;
    

    #endregion

    public class DeviceModeMessage : IMessageData, IDataSerialize {
    /// <summary>
    /// The enum values line up with the raw devicemode numbers 0 to 2, so a parsed field can be
    /// compared by casting. For example, a read byte of 0 gives (DEVICEMODE)devicemode ==
    /// DEVICEMODE.BOOTLOADER.
    /// </summary>
    public enum DEVICEMODE {
                           BOOTLOADER = 0,
                           APPLICATION_EASY = 1,
                           APPLICATION_EXPERT = 2
                           }

    public const int SIZE = 1;
    public const uint CHECKSUM = 3964174959;

    public const string TYPE_devicemode = "uint8";

    public const long MIN_devicemode = 0;
    public const long MAX_devicemode = 255;

    /// <summary>
    /// Holds the raw byte as an int, and nothing checks it against MIN_devicemode or MAX_devicemode
    /// when it is assigned.
    /// </summary>
    public int devicemode;
    public const byte GETDEVICEMODE = 0;

    public const byte START_BOOTLOADER = 0x02;
    public const byte RESTART_APPLICATION = 0x12;

    public DeviceModeMessage() {
                              }

    public DeviceModeMessage(byte[] buffer) {
                                            // Requires the array to be exactly SIZE bytes. This is
                                            // stricter than fromBuffer, which accepts any array
                                            // long enough from a given offset.
                                            if(buffer.Length!=this.getSize()) throw new Exception("messagesize("+getSize()+" bytes) not equal to buffersize("+buffer.Length+" bytes)");
                                            this.fromBuffer(buffer, 0);
                                            }

    public DeviceModeMessage(DeviceModeMessage obj) {
                                                    this.fromObject(obj);
                                                    }

    public string getName() {
        return "DeviceModeMessage";
    }

    public int getSize() {
        return SIZE;
    }

    public void fromObject(object obj) {
        if (!(obj is DeviceModeMessage)) throw new Exception("Wrong class type");
        this.fromObject((DeviceModeMessage) obj);
    }

    public void fromObject(DeviceModeMessage obj) {
        this.devicemode = obj.devicemode;
                            }

    public void fromBuffer(byte[] buffer, int position) 
    {
        // Throws when the message would run past the end of the array. For example, a 4-byte array
        // with position 4 fails because 4 + 1 > 4.
        if (position+getSize() > buffer.Length)
        {
        throw new Exception("buffersize(" + buffer.Length + " bytes) to small for message(" + getSize() + " bytes)");                   
        }
        
        this.devicemode = NumberConvert.getUInt8(buffer, position);position+=1;
    }
            
    
    public byte[] getBuffer() {
    List<byte> ret = new List<byte>();
    ret.AddRange(NumberConvert.toBufferUInt8(this.devicemode));
        return ret.ToArray();
        }

    public override bool Equals(object obj) {
        return (obj is DeviceModeMessage) && this.Equals((DeviceModeMessage) obj);
    }

    public bool Equals(DeviceModeMessage obj) {
                                              if ((this.devicemode.Equals(obj.devicemode)))return true;
        return false;
    }

    public void setDefaultValues()
    {
        // Always throws, so callers must set devicemode themselves or parse it from a buffer.
        throw new Exception("No default values available for this message");
    }
}



}
