using System;
using System.Collections.Generic;
using Plugin.communication;

namespace R3X_1_0_0.communication.messages
{
    /// <summary>
    /// Message for bootloader information
    /// </summary>
    public class BootloaderInfoMessage:IMessageData, STHCommunication.data.IDataSerialize
    {
        /// <summary>
        /// Definition of the message id
        /// </summary>
        public const byte GETBOOTLOADERINFO = 252;
        /// <summary>
        /// Definition of the message size
        /// </summary>
        public const int SIZE = 219;
        /// <summary>
        /// Definition of the message checksum
        /// </summary>
        public const uint CHECKSUM = 1675375170;
        /// <summary>
        /// Definition of the type in the dictionary
        /// </summary>
        public const string TYPE_chiptype = "String";
        /// <summary>
        /// Definition of the size of the array in the dictionary
        /// </summary>
        public const long SIZE_chiptype = 20;
        /// <summary>
        /// Definition of the type in the dictionary
        /// </summary>
        public const string TYPE_name = "String";
        /// <summary>
        /// Definition of the size of the array in the dictionary
        /// </summary>
        public const long SIZE_name = 64;
        /// <summary>
        /// Definition of the type in the dictionary
        /// </summary>
        public const string TYPE_description = "String";
        /// <summary>
        /// Definition of the size of the array in the dictionary
        /// </summary>
        public const long SIZE_description = 128;
        /// <summary>
        /// Definition of the type in the dictionary
        /// </summary>
        public const string TYPE_pagesize = "uint16";
        /// <summary>
        /// Definition of the minimum value in the dictionary
        /// </summary>
        public const long MIN_pagesize = 0;
        /// <summary>
        /// Definition of the maximum value in the dictionary
        /// </summary>
        public const long MAX_pagesize = 65535;
        /// <summary>
        /// Definition of the type in the dictionary
        /// </summary>
        public const string TYPE_pagecount = "uint16";
        /// <summary>
        /// Definition of the minimum value in the dictionary
        /// </summary>
        public const long MIN_pagecount = 0;
        /// <summary>
        /// Definition of the maximum value in the dictionary
        /// </summary>
        public const long MAX_pagecount = 65535;
        /// <summary>
        /// Definition of the type in the dictionary
        /// </summary>
        public const string TYPE_need_prepare = "uint8";
        /// <summary>
        /// Definition of the minimum value in the dictionary
        /// </summary>
        public const long MIN_need_prepare = 0;
        /// <summary>
        /// Definition of the maximum value in the dictionary
        /// </summary>
        public const long MAX_need_prepare = 255;
        /// <summary>
        /// Definition of the type in the dictionary
        /// </summary>
        public const string TYPE_support_uncrypted = "uint8";
        /// <summary>
        /// Definition of the minimum value in the dictionary
        /// </summary>
        public const long MIN_support_uncrypted = 0;
        /// <summary>
        /// Definition of the maximum value in the dictionary
        /// </summary>
        public const long MAX_support_uncrypted = 255;
        /// <summary>
        /// Definition of the type in the dictionary
        /// </summary>
        public const string TYPE_support_dynamic_pagesize = "uint8";
        /// <summary>
        /// Definition of the minimum value in the dictionary
        /// </summary>
        public const long MIN_support_dynamic_pagesize = 0;
        /// <summary>
        /// Definition of the maximum value in the dictionary
        /// </summary>
        public const long MAX_support_dynamic_pagesize = 255;
        /// <summary>
        /// Page size of flash entry
        /// </summary>
        public int pagesize;
        /// <summary>
        /// Page count of flash entry
        /// </summary>
        public int pagecount;
        /// <summary>
        /// Set to true if a prepare call before programming is needed
        /// </summary>
        public int need_prepare;
        /// <summary>
        /// Set to true if uncrypted transfer is supported
        /// </summary>
        public int support_uncrypted;
        /// <summary>
        /// Set to true if dynamic page size is supported ( write at start address )
        /// </summary>
        public int support_dynamic_pagesize;
        /// <summary>
        /// String value to store the value ( contents have to be between )
        /// </summary>
        private string _chiptype = "";
        /// <summary>
        /// String value to store the value ( contents have to be between )
        /// </summary>
        private string _name = "";
        /// <summary>
        /// String value to store the value ( contents have to be between )
        /// </summary>
        private string _description = "";
        /// <summary>
        /// This class defines a BootloaderInfoMessage message. Use it to create a BootloaderInfoMessage message or to read the data from that message
        /// </summary>
        public BootloaderInfoMessage() {

        }
        /// <summary>
        /// Constructor from a byte buffer, creates an instance of this class and import the message
        /// </summary>
        /// <param name="buffer">
        /// Buffer containing all data
        /// </param>
        public BootloaderInfoMessage(byte[] buffer) {
            if(buffer.Length != getSize())
                throw new Exception("messagesize(" + getSize() + " bytes) not equal to buffersize(" + buffer.Length + " bytes)");

            fromBuffer(buffer, 0);
        }
        /// <summary>
        /// Copy constructor, creates a copy from given object
        /// </summary>
        /// <param name="obj">
        /// BootloaderInfoMessage object to copy
        /// </param>
        public BootloaderInfoMessage(BootloaderInfoMessage obj) {
            fromObject(obj);
        }
        /// <summary>
        /// Function to get the name of the message as string
        /// </summary>
        /// <returns>
        /// name of the message
        /// </returns>
        public string getName() {
            return "BootloaderInfoMessage";
        }
        /// <summary>
        /// Function to get the size of the message
        /// </summary>
        /// <returns>
        /// size of the message in bytes
        /// </returns>
        public int getSize() {
            return SIZE;
        }
        /// <summary>
        /// Function to copy from another message
        /// </summary>
        /// <param name="obj">
        /// object to copy
        /// </param>
        public void fromObject(object obj) {
            if(!(obj is BootloaderInfoMessage))
                throw new Exception("Wrong class type");

            fromObject((BootloaderInfoMessage)obj);
        }
        /// <summary>
        /// Function to copy from another message
        /// </summary>
        /// <param name="obj">
        /// object to copy
        /// </param>
        public void fromObject(BootloaderInfoMessage obj) {
            chiptype = obj.chiptype;
            name = obj.name;
            description = obj.description;
            pagesize = obj.pagesize;
            pagecount = obj.pagecount;
            need_prepare = obj.need_prepare;
            support_uncrypted = obj.support_uncrypted;
            support_dynamic_pagesize = obj.support_dynamic_pagesize;
        }
        /// <summary>
        /// Function to copy from byte buffer. It reads the exact message size
        /// </summary>
        /// <param name="buffer">
        /// Buffer containing the message data
        /// </param>
        /// <param name="position">
        /// Position to start reading
        /// </param>
        public void fromBuffer(byte[] buffer, int position) {
            if(position + getSize() > buffer.Length)
                throw new Exception("buffersize(" + buffer.Length + " bytes) to small for message(" + getSize() + " bytes)");

            chiptype = NumberConvert.getString(buffer, position, 20);
            position += 20;
            name = NumberConvert.getString(buffer, position, 64);
            position += 64;
            description = NumberConvert.getString(buffer, position, 128);
            position += 128;
            pagesize = NumberConvert.getUInt16(buffer, position);
            position += 2;
            pagecount = NumberConvert.getUInt16(buffer, position);
            position += 2;
            need_prepare = NumberConvert.getUInt8(buffer, position);
            position += 1;
            support_uncrypted = NumberConvert.getUInt8(buffer, position);
            position += 1;
            support_dynamic_pagesize = NumberConvert.getUInt8(buffer, position);
            position += 1;//219 bytes used from buffer + 0 bits
        }
        /// <summary>
        /// Function to copy to a byte buffer with size of the exact message size
        /// </summary>
        /// <returns>
        /// Buffer containing data in correct order
        /// </returns>
        public byte[] getBuffer() {
            List<byte> buffer = new List<byte>();
            buffer.AddRange(NumberConvert.toBufferString(chiptype, 20));
            buffer.AddRange(NumberConvert.toBufferString(name, 64));
            buffer.AddRange(NumberConvert.toBufferString(description, 128));
            buffer.AddRange(NumberConvert.toBufferUInt16(pagesize));
            buffer.AddRange(NumberConvert.toBufferUInt16(pagecount));
            buffer.AddRange(NumberConvert.toBufferUInt8(need_prepare));
            buffer.AddRange(NumberConvert.toBufferUInt8(support_uncrypted));
            buffer.AddRange(NumberConvert.toBufferUInt8(support_dynamic_pagesize));
            return buffer.ToArray();
        }
        /// <summary>
        /// Implementation of IEquatable, to compare objects
        /// </summary>
        /// <param name="obj">
        /// Object to compare with
        /// </param>
        /// <returns>
        /// true if equal, false if different
        /// </returns>
        public override bool Equals(object obj) {
            if(!(obj is BootloaderInfoMessage))
                return false;
            return Equals((BootloaderInfoMessage)obj);
        }
        /// <summary>
        /// Implementation of IEquatable, to compare objects
        /// </summary>
        /// <param name="obj">
        /// Object to compare with
        /// </param>
        /// <returns>
        /// true if equal, false if different
        /// </returns>
        public bool Equals(BootloaderInfoMessage obj) {
            if(!chiptype.Equals(obj.chiptype)) {
                return false;
            }
            if(!name.Equals(obj.name)) {
                return false;
            }
            if(!description.Equals(obj.description)) {
                return false;
            }
            if(!pagesize.Equals(obj.pagesize)) {
                return false;
            }
            if(!pagecount.Equals(obj.pagecount)) {
                return false;
            }
            if(!need_prepare.Equals(obj.need_prepare)) {
                return false;
            }
            if(!support_uncrypted.Equals(obj.support_uncrypted)) {
                return false;
            }
            if(!support_dynamic_pagesize.Equals(obj.support_dynamic_pagesize)) {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Function to set all values to their defaults
        /// </summary>
        public void setDefaultValues() {
            throw new Exception("No default values available for this message");
        }
        /// <summary>
        /// Getter and setter function for the value. If stored chars are more than the array can store, it will be cut to fit the array
        /// </summary>
        public string chiptype {
            get {
                return _chiptype;
            }

            set {
                if(value.Length > 20) {
                    _chiptype = value.Substring(0, 20);
                }
                else {
                    _chiptype = value;
                }
            }
        }
        /// <summary>
        /// Getter and setter function for the value. If stored chars are more than the array can store, it will be cut to fit the array
        /// </summary>
        public string name {
            get {
                return _name;
            }

            set {
                if(value.Length > 64) {
                    _name = value.Substring(0, 64);
                }
                else {
                    _name = value;
                }
            }
        }
        /// <summary>
        /// Getter and setter function for the value. If stored chars are more than the array can store, it will be cut to fit the array
        /// </summary>
        public string description {
            get {
                return _description;
            }

            set {
                if(value.Length > 128) {
                    _description = value.Substring(0, 128);
                }
                else {
                    _description = value;
                }
            }
        }
    }
}
