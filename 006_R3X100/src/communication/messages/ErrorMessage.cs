/*
 * Holds a five-byte record of one 8-bit and two 16-bit unsigned fields and converts it to and from
 * a byte array. fromBuffer reads the fields in declaration order from a given offset, and
 * getBuffer appends them in the same order. fromObject and Equals work field by field over the
 * same three values. The buffer constructor demands an exact five-byte array, while fromBuffer can
 * parse the record out of a larger array.
 */
namespace R3X_1_0_0.communication.messages {
    #region

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Plugin.communication;
    using STHCommunication.data;
    

    #endregion

    public class ErrorMessage : IMessageData, IDataSerialize {
    /// <summary>
    /// SIZE is the sum of the field widths: 1 byte for error_message_id plus 2 each for error_id
    /// and error_additional_data.
    /// </summary>
    public const int SIZE = 5;
    public const uint CHECKSUM = 251863145;

    public const string TYPE_error_message_id = "uint8";

    public const long MIN_error_message_id = 0;
    public const long MAX_error_message_id = 255;

    public int error_message_id;

    public const string TYPE_error_id = "uint16";

    public const long MIN_error_id = 0;
    public const long MAX_error_id = 65535;

    /// <summary>
    /// The 16-bit fields are kept in int, which covers the full 0 to 65535 range given by the MIN
    /// and MAX constants. Nothing enforces that range on assignment.
    /// </summary>
    public int error_id;

    public const string TYPE_error_additional_data = "uint16";

    public const long MIN_error_additional_data = 0;
    public const long MAX_error_additional_data = 65535;

    public int error_additional_data;
    public const byte ERROR = 0x9;

    public ErrorMessage() {
                           }

    public ErrorMessage(byte[] buffer) {
                                       if(buffer.Length!=this.getSize()) throw new Exception("messagesize("+getSize()+" bytes) not equal to buffersize("+buffer.Length+" bytes)");
                                       this.fromBuffer(buffer, 0);
                                       }

    public ErrorMessage(ErrorMessage obj) {
                                           this.fromObject(obj);
                                           }

    public string getName() {
        return "ErrorMessage";
    }

    public int getSize() {
        return SIZE;
    }

    public void fromObject(object obj) {
        // A null argument also fails this check, because the is test is false for null, so the
        // method throws rather than copying.
        if (!(obj is ErrorMessage)) throw new Exception("Wrong class type");
        this.fromObject((ErrorMessage) obj);
    }

    public void fromObject(ErrorMessage obj) {
        this.error_message_id = obj.error_message_id;
        this.error_id = obj.error_id;
        this.error_additional_data = obj.error_additional_data;
                            }

    public void fromBuffer(byte[] buffer, int position) 
    {
        // Example: with a 12-byte array, position 7 passes (7 + 5 = 12) and reads bytes 7 to 11,
        // while position 8 throws.
        if (position+getSize() > buffer.Length)
        {
        throw new Exception("buffersize(" + buffer.Length + " bytes) to small for message(" + getSize() + " bytes)");                   
        }
        
        // The layout relative to position is error_message_id at offset 0, error_id at offsets 1-2
        // and error_additional_data at 3-4. Each read advances position by that field's width.
        this.error_message_id = NumberConvert.getUInt8(buffer, position);position+=1;
        this.error_id = NumberConvert.getUInt16(buffer, position);position+=2;
        this.error_additional_data = NumberConvert.getUInt16(buffer, position);position+=2;
    }
            
    
    public byte[] getBuffer() {
    List<byte> ret = new List<byte>();
    // Writes in the same order and widths that fromBuffer reads, so the two methods must change
    // together to keep the layout consistent.
    ret.AddRange(NumberConvert.toBufferUInt8(this.error_message_id));
    ret.AddRange(NumberConvert.toBufferUInt16(this.error_id));
    ret.AddRange(NumberConvert.toBufferUInt16(this.error_additional_data));
        return ret.ToArray();
        }

    public override bool Equals(object obj) {
        // Returns false for null or any other type before handing off to the typed comparison of
        // all three fields.
        return (obj is ErrorMessage) && this.Equals((ErrorMessage) obj);
    }

    public bool Equals(ErrorMessage obj) {
                                       if ((this.error_message_id.Equals(obj.error_message_id) && 
                                       this.error_id.Equals(obj.error_id) && 
                                       this.error_additional_data.Equals(obj.error_additional_data) 
                                       )) return true;
        return false;
    } 

    public void setDefaultValues()
    {
        throw new Exception("No default values available for this message");
    }
}



}
