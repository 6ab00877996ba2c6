using System;
using System.Collections.Generic;
using Plugin.communication;

namespace R3X_1_0_0.communication.messages
{
    /// <summary>
    /// File system functions
    /// </summary>
    public class FileSystemMountResponse:IMessageData, STHCommunication.data.IDataSerialize
    {
        /// <summary>
        /// Definition of the message id
        /// </summary>
        public const byte FILESYSTEM = 240;
        /// <summary>
        /// Definition of the message size
        /// </summary>
        public const int SIZE = 130;
        /// <summary>
        /// Definition of the message checksum
        /// </summary>
        public const uint CHECKSUM = 3028271950;
        /// <summary>
        /// Definition of the type in the dictionary
        /// </summary>
        public const string TYPE_command = "uint8";
        /// <summary>
        /// Definition of the minimum value in the dictionary
        /// </summary>
        public const long MIN_command = 0;
        /// <summary>
        /// Definition of the maximum value in the dictionary
        /// </summary>
        public const long MAX_command = 255;
        /// <summary>
        /// Definition of the type in the dictionary
        /// </summary>
        public const string TYPE_result = "uint8";
        /// <summary>
        /// Definition of the minimum value in the dictionary
        /// </summary>
        public const long MIN_result = 0;
        /// <summary>
        /// Definition of the maximum value in the dictionary
        /// </summary>
        public const long MAX_result = 255;
        /// <summary>
        /// Definition of the type in the dictionary
        /// </summary>
        public const string TYPE_label = "String";
        /// <summary>
        /// Definition of the size of the array in the dictionary
        /// </summary>
        public const long SIZE_label = 128;
        /// <summary>
        /// Command that answers that message
        /// </summary>
        public int command;
        /// <summary>
        /// Result of command
        /// </summary>
        public int result;
        /// <summary>
        /// String value to store the value ( contents have to be between )
        /// </summary>
        private string _label = "";
        /// <summary>
        /// This class defines a FileSystemMountResponse message. Use it to create a FileSystemMountResponse message or to read the data from that message
        /// </summary>
        public FileSystemMountResponse() {

        }
        /// <summary>
        /// Constructor from a byte buffer, creates an instance of this class and import the message
        /// </summary>
        /// <param name="buffer">
        /// Buffer containing all data
        /// </param>
        public FileSystemMountResponse(byte[] buffer) {
            if(buffer.Length != getSize())
                throw new Exception("messagesize(" + getSize() + " bytes) not equal to buffersize(" + buffer.Length + " bytes)");

            fromBuffer(buffer, 0);
        }
        /// <summary>
        /// Copy constructor, creates a copy from given object
        /// </summary>
        /// <param name="obj">
        /// FileSystemMountResponse object to copy
        /// </param>
        public FileSystemMountResponse(FileSystemMountResponse obj) {
            fromObject(obj);
        }
        /// <summary>
        /// Function to get the name of the message as string
        /// </summary>
        /// <returns>
        /// name of the message
        /// </returns>
        public string getName() {
            return "FileSystemMountResponse";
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
            if(!(obj is FileSystemMountResponse))
                throw new Exception("Wrong class type");

            fromObject((FileSystemMountResponse)obj);
        }
        /// <summary>
        /// Function to copy from another message
        /// </summary>
        /// <param name="obj">
        /// object to copy
        /// </param>
        public void fromObject(FileSystemMountResponse obj) {
            command = obj.command;
            result = obj.result;
            label = obj.label;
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

            command = NumberConvert.getUInt8(buffer, position);
            position += 1;
            result = NumberConvert.getUInt8(buffer, position);
            position += 1;
            label = NumberConvert.getString(buffer, position, 128);
            position += 128;//130 bytes used from buffer + 0 bits
        }
        /// <summary>
        /// Function to copy to a byte buffer with size of the exact message size
        /// </summary>
        /// <returns>
        /// Buffer containing data in correct order
        /// </returns>
        public byte[] getBuffer() {
            List<byte> buffer = new List<byte>();
            buffer.AddRange(NumberConvert.toBufferUInt8(command));
            buffer.AddRange(NumberConvert.toBufferUInt8(result));
            buffer.AddRange(NumberConvert.toBufferString(label, 128));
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
            if(!(obj is FileSystemMountResponse))
                return false;
            return Equals((FileSystemMountResponse)obj);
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
        public bool Equals(FileSystemMountResponse obj) {
            if(!command.Equals(obj.command)) {
                return false;
            }
            if(!result.Equals(obj.result)) {
                return false;
            }
            if(!label.Equals(obj.label)) {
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
        public string label {
            get {
                return _label;
            }

            set {
                if(value.Length > 128) {
                    _label = value.Substring(0, 128);
                }
                else {
                    _label = value;
                }
            }
        }
    }
}
